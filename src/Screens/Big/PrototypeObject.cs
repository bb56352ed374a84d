/*
 * Describes a prototype screen as data: an image path, the top margin it is drawn at, and tap
 * rectangles that each lead to another screen and may run an action first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace RalreNor.Screens.Big
{
    public class PrototypeRectangle
    {
        public Rectangle BaseRectagle;

        public Container.Type NextScreenType = Container.Type.SmallDefault;

        public System.Action ClickMethod;

        /// <summary>
        /// The constructor always overwrites NextScreenType, so the SmallDefault initializer
        /// matters only when the field is set some other way.
        /// </summary>
        public PrototypeRectangle(Rectangle baseRectagle, Container.Type nextScreenType, System.Action clickMethod = null)
        {
            BaseRectagle = baseRectagle;
            NextScreenType = nextScreenType;
            ClickMethod = clickMethod;
        }
    }

    public class PrototypeObject
    {
        public Screen.TopButtonType TopButton;

        public Screen.TopButtonType TopButton2;

        public Screen.TopButtonType TopButtonLeft;

       public string ImagePath = "";

        public List<PrototypeRectangle> Rectangles = new List<PrototypeRectangle>();

        public int ImageTopMargin;

        /// <summary>
        /// The caller's list is stored as is, not copied; ImageTopMargin defaults to 56.
        /// </summary>
        public PrototypeObject(string imagePath, List<PrototypeRectangle> rectangles, int imageTopMargin = 56)
        {
            ImagePath = imagePath;
            Rectangles = rectangles;

            ImageTopMargin = imageTopMargin;
        }
    }
}
