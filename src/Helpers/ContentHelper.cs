using System.Collections.Concurrent;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Helpers
{
    /// <summary>
    /// Loads raw PNG/JPG content (e.g. Content/150/dark/back.png) once per path and keeps every texture it
    /// handed out, so that they can be filled again after the graphics context was lost.
    /// </summary>
    public class ContentHelper
    {
        private GraphicsDevice device;
        private ConcurrentDictionary<string, Texture2D> textures = new ConcurrentDictionary<string, Texture2D>();

        public ContentHelper(GraphicsDevice device)
        {
            this.device = device;
        }

        public Texture2D Load(string path)
        {
            // Backslashes become slashes, so "a\b" and "a/b" share one cached texture.
            return textures.GetOrAdd(path.Replace('\\', '/'), LoadFromFile);
        }

        /// <summary>
        /// Refills the existing Texture2D objects in place, so references already handed out stay
        /// valid. Each file must still match the size of its texture.
        /// </summary>
        public void ReloadMyGraphicsContent()
        {
            foreach (var pair in textures)
            {
                using (Texture2D loaded = LoadFromFile(pair.Key))
                {
                    Color[] data = new Color[loaded.Width * loaded.Height];
                    loaded.GetData(data);
                    pair.Value.SetData(data);
                }
            }
        }

        private Texture2D LoadFromFile(string path)
        {
            using (Stream stream = TitleContainer.OpenStream(path))
                return Texture2D.FromStream(device, stream, DefaultColorProcessors.PremultiplyAlpha);
        }
    }
}
