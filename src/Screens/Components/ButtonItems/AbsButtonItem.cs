/*
 * Base for list rows that pair a tappable icon square with a title strip (the "shadow" textures).
 * Subclasses lay out both parts in ActualizePosition, load and draw textures, and define the
 * visible band in ItemIsOnScreen. This class routes taps and runs the press highlight.
 * TouchPressed and Collides hit-test the icon at position first, then the strip at shadowPos, or
 * only the wide strip when DrawExtraWideShadow is set. HoverTouchStart, HoverTouchDeselect and
 * ResetHoverAnimation set the shared hoverAnim and hoverActive state, which Update advances and
 * subclasses read while drawing.
 */
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Components.ButtonItems
{
    public abstract class AbsButtonItem : System.IComparable<AbsButtonItem>
    {
        #region Fields

        protected Texture2D txIcon;
        protected Texture2D txBackIcon;
        protected Texture2D txBackShadow;
        protected Texture2D txBackShadowWide;
        protected Texture2D txExtraBackShadow;
        protected Texture2D txExtraBackShadowWide;
        /// <summary>
        /// Crop limit passed to the font renderer for the title; each subclass recomputes it in
        /// ActualizePosition.
        /// </summary>
        protected float baseCropWidth;

        /// <summary>
        /// Top-left of the icon square; shadowPos is the top-left of the title strip. Subclasses
        /// place the strip right of the icon in left-to-right layouts and left of it in
        /// right-to-left ones.
        /// </summary>
        protected Vector2 position = Vector2.Zero;
        protected Vector2 shadowPos = Vector2.Zero;

        protected FontParam param = new FontParam(FontHelper.Type.SmallItem, false, false, 0f);
        /// <summary>
        /// Plays the release animation after a press; Draw feeds its State and AnimCoef to
        /// Operations.GetItemAlphaCoef.
        /// </summary>
        protected Animator hoverAnim = new Animator(500f);
        protected bool hoverActive = false;

        public string Title = "";
        public string SmallTitle = "";
        public float ItemHeight = 0;
        public Container.Type NextScreenType = Container.Type.MainMenu;
        public Container.Type NextIconScreenType = Container.Type.MainMenu;
        public bool Visible = true;
        public bool Active = true;
        public bool WrapText = false;
        public object Tag;
        public Texture2D CustomIconTexture;

        /// <summary>
        /// When set, hit-testing ignores the icon and treats the whole wide strip as content.
        /// </summary>
        public bool DrawExtraWideShadow;

        protected bool contentLoaded;

        #endregion

        #region Events

        public ButtonItemMethodHandler ContentPressedEvent;
        public ButtonItemMethodHandler IconPressedEvent;

        #endregion

        #region Constructors

        protected AbsButtonItem()
        {
        }

        #endregion

        #region Methods

        public abstract void ActualizePosition(Vector2 newPosition, bool isScrollbar, bool isWideItem = false);
        public abstract void LoadContent();
        public abstract void LoadCachedTextures();
        public abstract void Draw(SpriteBatch spriteBatch, bool isScrollbar, float alpha, float xMoveCoef);
        public abstract Vector2 GetPosition();
        public abstract bool ItemIsOnScreen(Vector2 position);

        /// <summary>
        /// While the release animation runs, asks the engine to keep updating and redrawing so the
        /// fade plays to the end instead of freezing on one frame.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            hoverAnim.Update(gameTime);
            if (hoverAnim.State == Animator.StateType.Animating)
            {
                Engine.RefreshUpdate = true;
                Engine.RefreshDraw = true;
            }
        }

        public void TouchPressed(Vector2 screenTouchPos)
        {
            // Off-screen or hidden items never react, even when the touch lies over where their
            // textures would be.
            if (!ItemIsOnScreen(position))
                return;

            if (!Visible)
                return;

            if (!DrawExtraWideShadow)
            {
                // The icon is tested first, so a touch where icon and strip overlap counts as an
                // icon press. A null handler makes the tap a no-op.
                if (Engine.Sprites.Collides(screenTouchPos, ref txBackIcon, position))
                {
                    if (IconPressedEvent != null)
                    {
                        IconPressedEvent(this);
                    }
                }
                else if (Engine.Sprites.Collides(screenTouchPos, ref txBackShadow, shadowPos))
                {

                    if (ContentPressedEvent != null)
                    {
                        ContentPressedEvent(this);
                    }
                }
            }
            else
            {
                // In wide mode the whole row is content, so IconPressedEvent is never raised from
                // this branch.
                if (Engine.Sprites.Collides(screenTouchPos, ref txBackShadowWide, shadowPos))
                {

                    if (ContentPressedEvent != null)
                    {
                        ContentPressedEvent(this);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same hit regions and visibility checks as TouchPressed, but only reports a hit
        /// and raises no event.
        /// </summary>
        public bool Collides(Vector2 screenTouchPos)
        {
            if (!ItemIsOnScreen(position))
                return false;

            if (!Visible)
                return false;

            if (!DrawExtraWideShadow)
            {
                if (Engine.Sprites.Collides(screenTouchPos, ref txBackIcon, position))
                    return true;
                if (Engine.Sprites.Collides(screenTouchPos, ref txBackShadow, shadowPos))
                    return true;
            }
            else if (Engine.Sprites.Collides(screenTouchPos, ref txBackShadowWide, shadowPos))
                return true;

            return false;
        }

        public void HoverTouchStart()
        {
            if (!Visible)
                return;

            // Parks the animator in SmallScreen without animating. Together with hoverActive, this
            // makes Draw show the pressed look until the item is deselected or reset.
            hoverActive = true;
            hoverAnim.Reset();
            hoverAnim.AnimationType = Animator.AnimType.None;
            hoverAnim.State = Animator.StateType.SmallScreen;
        }

        public void HoverTouchDeselect()
        {
            if (!Visible)
                return;

            // The Showing animation starts only for an item that was actually pressed. Deselecting
            // an untouched item just clears the flag.
            if (hoverActive)
            {
                hoverAnim.Reset();
                hoverAnim.AnimationType = Animator.AnimType.Showing;
                hoverAnim.State = Animator.StateType.Animating;
            }
            hoverActive = false;
        }

        /// <summary>
        /// Jumps straight to BigScreen with no animation and drops any pressed state, unlike
        /// HoverTouchDeselect, which animates.
        /// </summary>
        public void ResetHoverAnimation()
        {
            hoverAnim.Reset();
            hoverAnim.AnimationType = Animator.AnimType.None;
            hoverAnim.State = Animator.StateType.BigScreen;
            hoverActive = false;
        }

        /// <summary>
        /// Case-insensitive ordering by Title, so sorting items alphabetizes them and "apple" and
        /// "Apple" compare equal.
        /// </summary>
        public int CompareTo(AbsButtonItem other)
        {
            return string.Compare(Title, other.Title, true);
        }

        #endregion
    }
}
