using System;
using System.ComponentModel;
using Android.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using Color = Microsoft.Xna.Framework.Color;
using Container = RalreNor.Screens.Container;

namespace RalreNor.Screens.Big.Parts
{
    /// <summary>
    /// One photo of the photo viewer: the gallery's thumbnail while the full photo loads in the background.
    /// </summary>
    public class PhotoItem
    {
        public GalleryItem GalItem;

        private GraphicsDevice device;
        private Texture2D texture;

        // the loaded photo, turned into a texture on the next Draw (graphics thread)
        private int[] loadedValues;
        private int loadedWidth, loadedHeight;
        private object loadLock = new object();

        public PhotoItem(GraphicsDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The area of the screen for the photo, in base coordinates (above the delete button).
        /// </summary>
        public Rectangle GetBaseDrawableRectangle()
        {
            // The bottom edge ends 12 base units above the delete button's top set in
            // PhotoDetailScreen.Initialize: 6 + (height - 140) = height - 134, against a button
            // top of height - 122.
            return new Rectangle(6, 6, 308, Engine.GetBaseHeight() - 76 - 46 - 12 - 6);
        }

        public void StartAsyncLoadingPhoto(GalleryItem galleryItem)
        {
            // Reloading the same item keeps its current texture on screen until the new load
            // replaces it.
            if (galleryItem != GalItem)
                DisposeTexture();
            GalItem = galleryItem;
            AsyncLoadPhoto();
        }

        public void StartAsyncLoadingThumbnail(GalleryItem galleryItem)
        {
            GalItem = galleryItem;
            Rectangle rect = GetBaseDrawableRectangle();
            Container.GalAdapter.GetThumbnailImageFromItem(galleryItem, rect.Width, rect.Height);
        }

        /// <summary>
        /// Loads the full photo (turned by its EXIF orientation) in the background.
        /// </summary>
        public void AsyncLoadPhoto()
        {
            GalleryItem galleryItem = GalItem;
            // The same bound, the photo area's height in screen pixels, is passed for both width
            // and height.
            int size = (int)(GetBaseDrawableRectangle().Height * Engine.Scale);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                Bitmap bitmap = Container.GalAdapter.LoadFullImageFromGallery(galleryItem.ImageURI, size, size);
                if (bitmap == null)
                    return;
                Container.GalAdapter.RotateImageByEXIF(galleryItem.ImageURI, ref bitmap);
                int[] values = GraphicsOperations.GetIntArrayValuesFromBitmap(bitmap);
                int width = bitmap.Width, height = bitmap.Height;
                bitmap.Recycle();

                lock (loadLock)
                {
                    // If another photo was assigned while this one loaded, the result is dropped,
                    // so a slow load cannot overwrite a newer item.
                    if (galleryItem != GalItem)
                        return;
                    loadedValues = values;
                    loadedWidth = width;
                    loadedHeight = height;
                }
                // Wakes the loop so Draw runs and uploads the pixels.
                Engine.Game.ResumeGameLoop();
            };
            worker.RunWorkerAsync();
        }

        public void DisposeTexture()
        {
            lock (loadLock)
            {
                // Pending pixels are cleared under the lock so Draw cannot upload a photo after
                // its texture was dropped.
                loadedValues = null;
            }
            GraphicsOperations.DisposeTexture(ref texture);
        }

        /// <summary>
        /// Draws the photo fitted into width x height (screen pixels), turned by rotation (radians) around the middle of
        /// the photo area; xMoveCoef and yMoveCoef shift it (sliding animations), alpha fades it.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef, float yMoveCoef, float rotation, float height, float width)
        {
            lock (loadLock)
            {
                if (loadedValues != null)
                {
                    GraphicsOperations.DisposeTexture(ref texture);
                    texture = GraphicsOperations.ConvertIntDataToTexture2D(device, loadedValues, loadedWidth, loadedHeight);
                    loadedValues = null;
                }
            }

            Texture2D tx = texture;
            if (tx == null && GalItem != null)
            {
                Rectangle rect = GetBaseDrawableRectangle();
                // The thumbnail is not stored in texture, so DisposeTexture never disposes it.
                tx = Container.GalAdapter.GetThumbnailImageFromItem(GalItem, rect.Width, rect.Height);
            }
            if (tx == null)
                return;

            Rectangle baseRect = GetBaseDrawableRectangle();
            // The shifts move the centre by 30 base units per unit of coefficient, before scaling
            // to screen pixels.
            Vector2 center = new Vector2(baseRect.Center.X + xMoveCoef * 30, baseRect.Center.Y + yMoveCoef * 30) * Engine.Scale;
            // The whole photo fits inside width x height: a 1000x500 photo in 300x400 gets scale
            // 0.3 and is drawn at 300x150.
            float scale = Math.Min(width / tx.Width, height / tx.Height);
            spriteBatch.Draw(tx, center, null, Color.White * alpha, rotation, new Vector2(tx.Width, tx.Height) / 2, scale, SpriteEffects.None, 0);
        }
    }
}
