/*
 * Loads emoji strings from two asset files, emoji.xml and emoji_europe.xml, into separate lists
 * that the getters return as stored. Until LoadEmojisFromXML runs, both getters return empty
 * lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace RalreNor.Screens.Components.Keyboards.Japan
{
	public class EmojiHelper
	{
        #region Members

        private int amount = 25;
	    private int startIndex;
        private List<string> emojis = new List<string>();
        private List<string> emojisEU = new List<string>();

        #endregion

        #region Public Methods

        public void LoadEmojisFromXML()
        {
            emojis = ParseEmojis("emoji.xml");
            emojisEU = ParseEmojis("emoji_europe.xml");
        }

        List<string> ParseEmojis(string emojiPath)
        {
            // Only a root element named keystring is read; each of its children gives the value of
            // its first attribute, in document order.
            return XDocument.Load(Game.Activity.Assets.Open(emojiPath))
                .Elements()
                .Where(x => x.Name == "keystring")
                .Elements()
                .Select(xElement => xElement.FirstAttribute.Value)
                .ToList();
        }

        public List<string> GetEmojis()
        {
            return emojis;
        }

        public List<string> GetEmojis_EU()
        {
            return emojisEU;
        }

        #endregion
	}
}
