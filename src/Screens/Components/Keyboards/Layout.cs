/*
 * Holds one layout's key rows for shifted (Big) and unshifted (Small) screens, their labels and
 * next labels, and the Type that lookups match.
 */
using System;
using System.Collections.Generic;

namespace RalreNor.Screens.Components.Keyboards
{
    public class Layout : ILayoutType
    {
		//OneUse = If true, reset selectedLayout(0) after used;
		public bool OneUse = false;
        public GenericKeyboard.LayoutType Type { get; set; }

        public List<string[]> BigScreen = new List<string[]>();
        public List<string[]> SmallScreen = new List<string[]>();

        public string BigLabel = "";
        public string SmallLabel = "";

        public string NextBigLabel = "";
        public string NextSmallLabel = "";

		public float XMovement = 0;
    }
}
