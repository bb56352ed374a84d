using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace RalreNor.Helpers
{
	//symbol candidates of the Japanese keyboards, read from the asset symbols.xml (<keystring><key code="..."/>...</keystring>)
	public class SymbolsHelper
	{
		private List<string> symbols = new List<string>();

		public void LoadFromXML()
		{
			symbols = XDocument.Load(Game.Activity.Assets.Open("symbols.xml"))
				.Elements()
				.Where(x => x.Name == "keystring")
				.Elements()
				.Select(xElement => xElement.FirstAttribute.Value)
				.ToList();
		}

		public List<string> GetSymbols()
		{
			return symbols;
		}

		//without 、 and 。: the landscape keyboard has comma and full stop keys of its own
		public List<string> GetSymbolsWithoutFirstTwo()
		{
			return symbols.Skip(2).ToList();
		}
	}
}
