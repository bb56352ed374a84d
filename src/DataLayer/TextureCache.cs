/*
 * Pairs a loaded texture with the URL it came from, and leaves CacheValues, Width and Height for
 * callers to fill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;


namespace RalreNor.DataLayer
{
	public class TextureCache
	{
		public string Url = "";
		public Texture2D Texture;
		public int[] CacheValues;
		public int Width, Height;
		public TextureCache(string url, Texture2D texture)
		{
			this.Url = url;
			this.Texture = texture;
		}
	}
}
