/*
 * Builds XNA rectangles from float values and scales them, rounding each component with Round.
 * Plus adds two rectangles field by field, sizes included.
 */
using Microsoft.Xna.Framework;

namespace RalreNor.Helpers
{
    public static class Rect
    {
        public static Rectangle MultiplyBy(Rectangle rect, float n)
        {
            return new Rectangle(Round(rect.X * n), Round(rect.Y * n), Round(rect.Width * n), Round(rect.Height * n));
        }

        public static Rectangle MultiplyBy(Rectangle rect, Vector2 v)
        {
            return new Rectangle(Round(rect.X * v.X), Round(rect.Y * v.Y), Round(rect.Width * v.X), Round(rect.Height * v.Y));
        }

        public static Rectangle Get(float x, float y, float width, float height)
        {
            return new Rectangle(Round(x), Round(y), Round(width), Round(height));
        }

        public static int Round(float n)
        {
            // Adding 0.5 and truncating rounds halves up for non-negative values, but truncation
            // goes toward zero for negatives: 2.5 gives 3 and −1.7 gives −1.
            return (int)(n + 0.5f);
        }

        public static Rectangle Plus(this Rectangle r1, Rectangle r2)
        {
            return new Rectangle(r1.X + r2.X, r1.Y + r2.Y, r1.Width + r2.Width, r1.Height + r2.Height);
        }
    }
}
