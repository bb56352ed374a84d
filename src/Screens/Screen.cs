/*
 * Base class for the app's screens. It holds the flags and button choices that navigation and
 * drawing code read to build the top bar, the keypad and the menu button. It also has empty
 * virtual hooks for input, touch and button presses, and the navigation and lifecycle sequence.
 * OnNavigatedTo records the last screen, runs OnNavigated with a first-visit flag, then
 * RefreshGraphics. Leaving, pausing and stopping persist state through SaveScreenState. Screens
 * with HasLandscapeVariant also start and stop the orientation sensor around these calls; on
 * resume, the Container's current selection decides whether it restarts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.AndroidHelpers.Listeners;
using System;
using System.Collections.Generic;


namespace RalreNor.Screens
{
    /// <summary>
    /// Subclasses must supply LoadContent, Update and the three-argument Draw; every other member
    /// has an empty or fixed default.
    /// </summary>
    public abstract class Screen
    {
        /// <summary>
        /// Compared with Container.GetID results to recognise a screen, for example the small
        /// default screen in OnNavigatedTo.
        /// </summary>
        public string ID = "";
        public string Title = "";
        public string SmallTopBarText = "";
        public string OKButtonLabel = "OK";
        /// <summary>
        /// The constructor overwrites this: it is true only when a non-empty title is passed.
        /// </summary>
        public bool ShowTopBanner = true;

        public bool IsInitialized = false;
        public bool IsContentLoaded = false;
        public bool HideBottomSystemPanel = false;

        private object tag = null;
        /// <summary>
        /// The setter runs TagChanged on every assignment, even when the same value is assigned
        /// again, so a subclass can react to data handed over on navigation.
        /// </summary>
        public object Tag
        {
            get
            {
                return tag;
            }

            set
            {
                tag = value;
                TagChanged();
            }
        }

        /// <summary>
        /// Hook called after each Tag assignment; empty here.
        /// </summary>
        protected virtual void TagChanged()
        {

        }

        public enum TopButtonType
        {
            NoButton, Add, EditCheckbox, EditOne, Remove, Search, Favorite, Unfavorite, Settings, OK, Save
        }

        public enum SmallTopButtonType
        {
            NoButton, Save, Mic, Contact, ExpandKeyboard
        }

        public enum GreenButtonType
        {
            Favorites, Call, OK, FavoritesInactive
        }

        public enum KeyType
        {
            NumericKeypad, TextInput
        }

        public enum MenuButtonType
        {
            Back, MenuDots, Photo, Keypad
        }

        public enum SmallTopButtonColorType
        {
            Blue, Green
        }

        public TopButtonType TopButton = TopButtonType.NoButton;
        public TopButtonType TopButton2 = TopButtonType.NoButton;

        public TopButtonType TopButtonLeft = TopButtonType.NoButton;


        public SmallTopButtonType SmallTopButton = SmallTopButtonType.NoButton;
        public SmallTopButtonType SmallTopButton2 = SmallTopButtonType.NoButton;

        public SmallTopButtonColorType SmallColor = SmallTopButtonColorType.Blue;
        public SmallTopButtonColorType SmallColor2 = SmallTopButtonColorType.Blue;

        public GreenButtonType GreenButton = GreenButtonType.Favorites;
        public MenuButtonType MenuButton = MenuButtonType.Back;

        public bool CanDeleteChars = false;

        public bool ShowHomeCancelDialog = false;

        public KeyType KeypadType = KeyType.NumericKeypad;

        /// <summary>
        /// Stays false until the first OnNavigatedTo, so OnNavigated can tell a first visit from a
        /// return.
        /// </summary>
        private bool navigated = false;

        /// <summary>
        /// When true, the next RefreshGraphics call rebuilds the screen's graphics once and then
        /// clears the flag.
        /// </summary>
        public bool GraphicsNotValid = false;

        public abstract void LoadContent(ContentManager content);

        /// <summary>
        /// The events and Remembered handler properties are virtual so a subclass can redeclare
        /// them; an overriding field-like event keeps its own delegate list, separate from this
        /// one.
        /// </summary>
        public virtual event SwitchBigHandler SwitchBigEvent;
        public virtual SwitchBigHandler RememberedSwitchBigHandler { get; set; }

        public virtual event SwitchSmallHandler SwitchSmallEvent;
        public virtual SwitchSmallHandler RememberedSwitchSmallHandler { get; set; }

        public virtual event ChangeToBigHandler ChangeToBigEvent;
        public virtual ChangeToBigHandler RememberedChangeToBigHandler { get; set; }

        public virtual event ChangeToSmallHandler ChangeToSmallEvent;
        public virtual ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        /// <summary>
        /// With no title the banner is hidden: new X("id") gives ShowTopBanner false, while a
        /// non-empty title gives true.
        /// </summary>
        protected Screen(string ID, string title = "")
        {
            this.ID = ID;
            this.Title = title;
            ShowTopBanner = title == "" ? false : true;
        }

   
        /// <summary>
        /// Called when this screen becomes current. The last-screen record and OnNavigated run
        /// before RefreshGraphics, so an override that sets GraphicsNotValid inside OnNavigated
        /// gets its graphics rebuilt in the same call.
        /// </summary>
        public void OnNavigatedTo()
        {
            // Only the small default screen's ID is excluded, so any other screen, small or big,
            // becomes LastNavigatedSmallScreen.
            if (ID != Container.GetID(Container.Type.SmallDefault))
            {
                Container.LastNavigatedSmallScreen = this;
            }


			// The flag is set after the call, so OnNavigated(true) runs once per instance and
			// every later visit gets false.
			if (!navigated)
            {
				OnNavigated(true);
				navigated = true;
            }
            else
            {
				OnNavigated(false);
            }


            RefreshGraphics();
        }


        /// <summary>
        /// An override that skips base.OnNavigated also skips starting the orientation sensor.
        /// </summary>
        protected virtual void OnNavigated(bool firstNavigation)
        {
            Landscape_OnNavigated();
        }

        
        public virtual void OnNavigated_Finished(string oldAnimID)
        {

        }

        /// <summary>
        /// Stops the sensor before saving state; overrides should call base to keep both steps.
        /// </summary>
        public virtual void OnNavigatedFrom_Started()
        {
            Landscape_OnNavigatedFrom_Started();
            SaveScreenState();
        }

        public virtual void SaveScreenState()
        {
        }



        public virtual void Initialize()
        {
        }

        public virtual void ResetScreen()
        {
        }

        public abstract void Update(GameTime gameTime);

        public virtual void HandleTouch(List<TouchLocation> tc)
        {
        }

        public virtual void TouchPressed(Vector2 screenTouchPosition)
        {
        }

        public virtual void TouchConfirmed(Vector2 screenTouchPosition)
        {
        }

        public virtual void DeactivateButtons()
        {
        }

        /// <summary>
        /// Rebuilds only when marked invalid; repeated calls without a new invalidation do nothing.
        /// </summary>
        public void RefreshGraphics()
        {
            if (GraphicsNotValid)
            {
                RefreshScreenGraphics();
                GraphicsNotValid = false;
            }
        }

        protected virtual void RefreshScreenGraphics()
        {
        }

        /// <summary>
        /// Stopping only saves state, while pausing also stops the orientation sensor first.
        /// </summary>
        public virtual void OnStop()
        {
            SaveScreenState();
        }
        public virtual void OnPause()
        {
            Landscape_OnPause();
            SaveScreenState();
        }

        /// <summary>
        /// Only restarts sensing; screen state is not reloaded here.
        /// </summary>
        public virtual void OnResume()
        {
            Landscape_OnResume();
        }

        public abstract void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef);

        /// <summary>
        /// Overload that draws with no horizontal offset and alpha 1 by default.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, float alpha = 1f)
        {
            Draw(spriteBatch, alpha, 0f);
        }


        public virtual void DrawOverBottomSystemPanel(SpriteBatch spriteBatch, float alpha, float xMoveCoef = 0)
        {
            
        }





        // Events

        // Touch menu events

        public virtual void PressedAddButton() { }
        public virtual void PressedEditButton() { }
        public virtual void PressedRemoveButton() { }
        public virtual void PressedSearchButton() { }
        public virtual void PressedFavoriteButton() { }
        public virtual void PressedUnfavoriteButton() { }
        public virtual void PressedSettingsButton() { }
        public virtual void PressedOKButton() { }
        public virtual void PressedSaveButton() { }
        public virtual void PressedMicButton() { }
        public virtual void PressedContactButton() { }
        public virtual void PressedExpandKeyboardButton() { }
        public virtual void PressedKeypadOKButton() { }

        public virtual void PressedCallButton() { }

        public virtual void PressedBackButton() { }


        public virtual void Input_PressedKeyID(int keyID)
        {

        }

        public virtual void Input_RemoveLastChar()
        {

        }

        public virtual void Input_ClearAllChars()
        {

        }

        /// <summary>
        /// These defaults describe a screen without text input: empty, never at the end of a
        /// sentence, last character length 0.
        /// </summary>
        public virtual bool Input_IsEmpty()
        {
            return true;
        }

        public virtual void Input_AddChar(string c)
        {

        }

        public virtual void Input_ChangeChar(string c)
        {
        }

        public virtual void Input_MoveIndex(int indexPosition)
        {
        }

        public virtual bool Input_IsEndOfSentence()
        {
            return false;
        }

        public virtual int Input_ReturnLastCharLength()
        {
            return 0;
        }

        public virtual void Input_ShowCursorAgain()
        {

        }

        /// <summary>
        /// The highlight style and the last-letter flag are only stored here; subclasses that draw
        /// input decide how to use them.
        /// </summary>
        protected HighlightType highlight = HighlightType.Yellow;


        public enum HighlightType
        {
            Yellow, Violet, White
        }


        protected bool isLastLetterBackgroundHighlighted = false;

        public virtual void Input_SetHighlightMode(HighlightType highlight)
        {
            this.highlight = highlight;
        }

        public void Input_SetLastLetterBackgroundHighlighted(bool isLastLetterHighlighted)
        {
            this.isLastLetterBackgroundHighlighted = isLastLetterHighlighted;
        }



        public virtual void BroadcastTextToApp(string text)
        {

        }

        public virtual void OrientationChanged(AndroidHelpers.Listeners.OrientListener.OrientType orient)
        {
        }


        public virtual void OnTouchPressedOverActivity(Vector2 touchPos)
        {
        }


        /// <summary>
        /// By default no landscape copy is made and null is returned.
        /// </summary>
        public virtual Screen MakeLandscapeCopy(bool firstInitialize = false)
        {
            return null;
        }

        public virtual void CopyScreenParametersTo(Screen newScreen, bool firstInitialize = false)
        {
        }


        /// <summary>
        /// Read by the Landscape_ helpers below, and in Landscape_OnResume on whichever screen the
        /// Container has selected.
        /// </summary>
        public bool HasLandscapeVariant = false;

        private void Landscape_OnNavigated()
        {
            // Sensing starts only when rotation is allowed globally; the stop paths below check
            // HasLandscapeVariant alone.
            if (HasLandscapeVariant && Engine.AllowScreenRotation)
            {
                Activity1.OrientListener.StartSensorReading();
            }
        }
        private void Landscape_OnNavigatedFrom_Started()
        {
            if (HasLandscapeVariant)
            {
                Activity1.OrientListener.StopReading();
            }
        }

        private void Landscape_OnPause()
        {
            if (HasLandscapeVariant)
            {
                Activity1.OrientListener.StopReading();
            }
        }

        // OnResume()
        private void Landscape_OnResume()
        {
            // Checks the screen currently selected in the Container for the active animator state,
            // not this instance, so resuming restarts sensing for the visible screen. Other
            // animator states never restart it.
            if ((Container.anim.State == Helpers.Animator.StateType.SmallScreen && Container.SelectedSmall.HasLandscapeVariant) ||
                (Container.anim.State == Helpers.Animator.StateType.BigScreen && Container.SelectedBig.HasLandscapeVariant))
            {
                if (Engine.AllowScreenRotation)
                {
                    Activity1.OrientListener.StartSensorReading();
                }
            }
        }
    }
}
