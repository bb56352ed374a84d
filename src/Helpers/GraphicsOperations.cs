/*
 * Turns Android bitmaps into MonoGame textures. The pixels are read out, repacked into the byte
 * order and premultiplied form a Texture2D takes, and uploaded. DisposeTexture releases a texture
 * and sets the caller's variable to null.
 */
using Android.Graphics;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Helpers
{
    public static class GraphicsOperations
    {
        /// <summary>
        /// Pixels of the bitmap as Texture2D colour values: Android's ARGB turned into RGBA bytes
        /// with premultiplied alpha (what SpriteBatch's AlphaBlend expects).
        /// </summary>
        public static int[] GetIntArrayValuesFromBitmap(Bitmap bitmap)
        {
            int[] values = new int[bitmap.Width * bitmap.Height];
            // The stride equals the width, so rows follow each other with no gap in values.
            bitmap.GetPixels(values, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);

            for (int i = 0; i < values.Length; i++)
            {
                uint argb = (uint)values[i];
                uint a = argb >> 24;
                // Integer maths rounds down: red 200 at alpha 128 gives 200*128/255 = 100.
                uint r = (argb >> 16 & 0xFF) * a / 255;
                uint g = (argb >> 8 & 0xFF) * a / 255;
                uint b = (argb & 0xFF) * a / 255;
                // Alpha stays in the top byte and red moves to the lowest. On a little-endian
                // device the bytes in memory then read R, G, B, A.
                values[i] = (int)(a << 24 | b << 16 | g << 8 | r);
            }
            return values;
        }

        public static Texture2D ConvertIntDataToTexture2D(GraphicsDevice device, int[] values, int width, int height)
        {
            Texture2D texture = new Texture2D(device, width, height);
            texture.SetData(values);
            return texture;
        }

        public static void DisposeTexture(ref Texture2D texture)
        {
            if (texture != null)
            {
                texture.Dispose();
                texture = null;
            }
        }
    }
}
