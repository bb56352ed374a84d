using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Big.Parts
{
    /// <summary>
    /// Drawing of photos in frames (contact photos, gallery thumbnails).
    /// </summary>
    public static class PhotoHelper
    {
        /// <summary>
        /// Draws the texture filling the rectangle (screen pixels): its middle part of the rectangle's shape.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch, ref Texture2D tx, Rectangle rect, float alpha)
        {
            Engine.Sprites.LoadCachedTexture(ref tx);

            float rectRatio = (float)rect.Width / rect.Height;
            Rectangle source;
            // A texture wider than the rectangle keeps its full height and loses equal strips at
            // both sides. Example: a 300x200 rectangle (ratio 1.5) over an 800x400 texture takes a
            // 600-wide strip from x 100.
            if ((float)tx.Width / tx.Height > rectRatio)
            {
                int width = (int)(tx.Height * rectRatio);
                source = new Rectangle((tx.Width - width) / 2, 0, width, tx.Height);
            }
            else
            {
                int height = (int)(tx.Width / rectRatio);
                source = new Rectangle(0, (tx.Height - height) / 2, tx.Width, height);
            }
            spriteBatch.Draw(tx, rect, source, Color.White * alpha);
        }

        /// <summary>
        /// Rounds the corners of the rectangle (screen pixels): covers them with the background, cornerSize is the radius.
        /// </summary>
        public static void DrawBackCorners(SpriteBatch spriteBatch, Rectangle rect, float alpha, int cornerSize)
        {
            for (int i = 0; i < cornerSize; i++)
            {
                float dy = cornerSize - i - 0.5f;
                // dy is the distance from the arc's centre to the middle of row i, and cut is how
                // many pixels of that row lie outside the arc. For radius 4, row 0 gives dy 3.5
                // and cut 2, and row 3 gives cut 0, so it is skipped.
                int cut = cornerSize - (int)Math.Round(Math.Sqrt(cornerSize * cornerSize - dy * dy));
                if (cut <= 0)
                    continue;

                // Each row is mirrored into all four corners.
                int top = rect.Y + i;
                int bottom = rect.Bottom - 1 - i;
                Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(rect.X, top, cut, 1), alpha, 0, true);
                Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(rect.Right - cut, top, cut, 1), alpha, 0, true);
                Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(rect.X, bottom, cut, 1), alpha, 0, true);
                Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(rect.Right - cut, bottom, cut, 1), alpha, 0, true);
            }
        }
    }
}
