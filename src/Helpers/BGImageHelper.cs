using System.ComponentModel;
using System.IO;
using Android.Graphics;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Helpers
{
    /// <summary>
    /// The user's own photo as the background (theme "theme_custom"). A copy of the chosen photo, scaled
    /// for the screen, is kept in the app's files, so that it is found again when the app starts.
    /// </summary>
    public class BGImageHelper
    {
        public Texture2D BackgroundImage;

        public bool IsImageLoading { get; set; }

        private static string SavedImagePath
        {
            get { return System.IO.Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "custom_background.jpg"); }
        }

        public void LoadSavedBackgroundImage()
        {
            if (File.Exists(SavedImagePath))
                StartLoading(SavedImagePath, false);
        }

        public void StartLoadingCustomImage(string path)
        {
            StartLoading(path, true);
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread, and the game loop is resumed on every exit path. If
        /// loading fails, the old BackgroundImage stays.
        /// </summary>
        private void StartLoading(string path, bool newImage)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                Bitmap bitmap;
                // A new photo is scaled to the screen, turned upright by its EXIF data and saved
                // as JPEG at quality 90. At the next start that saved copy is decoded as it is.
                if (newImage)
                {
                    bitmap = Screens.Container.GalAdapter.LoadFullImageFromGallery(path, Engine.ScreenSize.X, Engine.ScreenSize.Y);
                    if (bitmap != null)
                    {
                        Screens.Container.GalAdapter.RotateImageByEXIF(path, ref bitmap);
                        using (Stream stream = File.Create(SavedImagePath))
                            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                    }
                }
                else
                    bitmap = BitmapFactory.DecodeFile(path);

                if (bitmap == null)
                {
                    IsImageLoading = false;
                    Engine.Game.ResumeGameLoop();
                    return;
                }

                // The new texture is assigned before the old one is disposed, so
                // LoadBackgroundTexture already sees the new image.
                Texture2D oldImage = BackgroundImage;
                BackgroundImage = GraphicsOperations.ConvertIntDataToTexture2D(Engine.Game.GraphicsDevice,
                    GraphicsOperations.GetIntArrayValuesFromBitmap(bitmap), bitmap.Width, bitmap.Height);
                // The pixels are now in the texture, so the native bitmap is freed here.
                bitmap.Recycle();
                IsImageLoading = false;

                Screens.Container.LoadBackgroundTexture();
                GraphicsOperations.DisposeTexture(ref oldImage);

                //the theme changed to the custom one: the assets in its colours
                if (newImage)
                    Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(Engine.Game.LoadAllAssetsAgain);
                Engine.Game.ResumeGameLoop();
            };
            worker.RunWorkerAsync();
        }
    }
}
