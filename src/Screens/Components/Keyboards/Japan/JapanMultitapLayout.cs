using System.Collections.Generic;

namespace RalreNor.Screens.Components.Keyboards.Japan
{
	//keys of one layout of the Japanese multitap keyboard (SmallScreen = lowercase, null when it has none), Width keys a row
	public class JapanMultitapLayout : ILayoutType
	{
		public GenericKeyboard.LayoutType Type { get; set; }

		public List<ABCLetterGroup> BigScreen;
		public List<ABCLetterGroup> SmallScreen;

		public int Width = 3;
	}
}
