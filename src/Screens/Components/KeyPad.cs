/*
 * Draws and drives the bottom control strip: a panel with a green, a middle menu and a red button,
 * above either a 3-by-4 numeric grid or the active text keyboard. Update slides the strip between
 * keyStart and keyEnd, picks each top button's mode from the selected small and big screens and
 * the container animation, and runs the hold-to-delete timer. Draw renders from that state.
 * TouchPressed marks the button under the finger and speaks its label through TTS, and
 * TouchConfirmed fires the matching event only if the release lands on that same button. Textures,
 * positions and press flags are static, so every instance shares them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Linq;
using Microsoft.Xna.Framework.Media;
using RalreNor.Helpers;
using RalreNor.Screens.Components.Keyboards;
using RalreNor.Screens.Components.Keyboards.Japan;
using RalreNor.Screens.Small.Generic;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.DataLayer;

namespace RalreNor.Screens.Components
{
    /// <summary>
    /// Events and drawing are instance members, while nearly all state is static. Initialize clears
    /// every event, so owners must subscribe after calling it.
    /// </summary>
    public class KeyPad
    {
        /// <summary>
        /// Mode of the left button at x 2. Green is spoken as call, OK shows the owning screen's OK
        /// label and Favs the favourites image. The two Inactive modes draw greyed and are ignored
        /// by TouchPressed.
        /// </summary>
        enum GreenStateType
        {
            Green,
            OK,
            OKInactive,
            Favs,
            FavsInactive
        }
        /// <summary>
        /// Icon of the middle button, chosen by SetMenuState from the menu flip progress. Menu
        /// draws only the fading text label, and each other value draws an icon at the label
        /// position.
        /// </summary>
        enum MenuStateType
        {
            Menu,
            Back,
            BackSpace,
            Keypad
        }
        /// <summary>
        /// Mode of the right button at x 214. FastAccess draws the SOS background with the icon for
        /// Engine.InactiveHomeButton, and makes TouchConfirmed raise RedFastAccessPressed instead
        /// of RedPressed.
        /// </summary>
        enum RedStateType
        {
            HomeButton,
            HomeButtonInactive,
            FastAccess
        }

        /// <summary>
        /// Shared textures filled by LoadContent. Several states reuse one asset: for example, the
        /// normal and pressed OK buttons both load button_blue.
        /// </summary>
        private static Texture2D txPanel;
        private static Texture2D txButton;
        private static Texture2D txPressedButton;
        private static Texture2D txDarkButton;
        private static Texture2D txCover;
        private static Texture2D txCoverPressed;
        private static Texture2D txGreen;
        private static Texture2D txGreen_Pressed;
        private static Texture2D txGreenOK;
        private static Texture2D txGreenOK_Pressed;
        private static Texture2D txGreenOKInactive;
        private static Texture2D txDummyGreen;
        private static Texture2D txGreenFavs;
        private static Texture2D txGreenFavs_Pressed;
        private static Texture2D txGreenFavsInactive;
        private static Texture2D txRed;
        private static Texture2D txRedHome;
        private static Texture2D txRedHome_Pressed;
        private static Texture2D txRedHomeInactive;
        private static Texture2D txMenuBack;
        private static Texture2D txMenuBackspace;
        private static Texture2D txMenuKeypad;
        private static Texture2D txSOS;
        private static Texture2D txSOS_Inactive;
        private static Texture2D txSOS_Pressed;
        private static Texture2D tNewMessage;
        private static Texture2D tReceivedMessages;
        private static Texture2D tAddContact;
        private static Texture2D tCalls;
        private static Texture2D tCamera;
        private static Texture2D tGallery;
        private static Texture2D tAlarm;
        private static Texture2D tFlashlight;
        private static Texture2D tApps;
        private static Texture2D tSOS1;

        /// <summary>
        /// Vertical extent of the strip in base coordinates. Initialize sets keyStart and keyEnd,
        /// and Update interpolates keyPos between them. Draw and every hit test read keyPos, so
        /// drawing and touch areas move together.
        /// </summary>
        public static int keyStart;
        public static int keyEnd;
        public static int keyPos;

        /// <summary>
        /// Horizontal scale of the middle button icon, recomputed by each Update from menuAnim to
        /// give a flip effect.
        /// </summary>
        public static float xScale = 1.0f;

        /// <summary>
        /// Drives the middle button's flip between Menu and the other icons. AnimateMenu plays it
        /// in the showing direction and AnimateMenuBack in the hiding direction.
        /// </summary>
        public static Animator menuAnim;

        /// <summary>
        /// Press flags set by TouchPressed and checked by TouchConfirmed, so an event fires only
        /// when both press and release hit the same button. DeselectButtons clears them all.
        /// </summary>
        private static bool greenPressed;
        private static bool redPressed;
        private static bool menuPressed;
        private static bool sosPressed;
        /// <summary>
        /// Grid cell of the pressed keypad key as (column, row), or (-1,-1) when none.
        /// DrawNumericButtons draws that cell 2 px lower with the pressed sprites.
        /// </summary>
        public static Point PressedPoint = new Point(-1, -1);

        /// <summary>
        /// Update recomputes all three every frame, so these initial values matter only before the
        /// first Update.
        /// </summary>
        private static GreenStateType greenState = GreenStateType.Green;
        private static RedStateType redState = RedStateType.HomeButton;
        private static MenuStateType menuState = MenuStateType.Menu;

        public void Initialize()
        {
            // Worked example with a base height of 800: keyStart is 485 and keyEnd 737, a travel
            // span of 252 px.
            keyStart = Engine.GetBaseHeight() - 315;
            keyEnd = Engine.GetBaseHeight() - 63;
            // Update overwrites this every frame from animCoef.
            keyPos = keyStart; // if keypad not used

            // Resets all six event handlers to null, so anything subscribed before Initialize is
            // dropped.
            TouchInitialize();
            menuAnim = new Animator(300f);

            Engine.TextKeyboardObject.Initialize();
            Engine.NumKeyboardObject.Initialize();
            // Starts with no keypad key highlighted.
            PressedPoint = new Point(-1, -1);
        }

        public void LoadContent(ContentManager content)
        {
            txPanel = Engine.Sprites.LoadTexture("dialer-panel", ref txPanel);
            txButton = Engine.Sprites.LoadTexture("dialer-button", ref txButton);
            txDarkButton = Engine.Sprites.LoadTexture("dialer-dark", ref txDarkButton);
            txPressedButton = Engine.Sprites.LoadTexture("dialer-pressed", ref txPressedButton);
            // The Japan flag selects a different cover sheet. Either sheet is sliced into 104x61
            // cells by DrawNumericButtons.
            if (Activity1.IS_JAPAN)
            {
                txCover = Engine.Sprites.LoadTexture("buttons_COVER_JP", ref txCover);
                txCoverPressed = Engine.Sprites.LoadTexture("buttons_pressed_COVER_JP", ref txCoverPressed);
            }
            else
            {
                txCover = Engine.Sprites.LoadTexture("buttons_COVER", ref txCover);
                txCoverPressed = Engine.Sprites.LoadTexture("buttons_pressed_COVER", ref txCoverPressed);
            }
            txGreen = Engine.Sprites.LoadTexture("up_sluchatko2", ref txGreen);
            txGreen_Pressed = Engine.Sprites.LoadTexture("up_sluchatko_glow", ref txGreen_Pressed);
            txGreenOK = Engine.Sprites.LoadTexture("button_blue", ref txGreenOK, true);
            txGreenOK_Pressed = Engine.Sprites.LoadTexture("button_blue", ref txGreenOK_Pressed, true);
            txGreenOKInactive = Engine.Sprites.LoadTexture("button_inactive", ref txGreenOKInactive, true);
            txGreenFavs = Engine.Sprites.LoadTexture("fav_2", ref txGreenFavs);
            txGreenFavs_Pressed = Engine.Sprites.LoadTexture("fav_2", ref txGreenFavs_Pressed);
            txGreenFavsInactive = Engine.Sprites.LoadTexture("fav_black", ref txGreenOKInactive);
            txDummyGreen = Engine.Sprites.LoadTexture("up_sluchatko2", ref txDummyGreen);
            txRed = Engine.Sprites.LoadTexture("down_sluchatko", ref txRed);
            txRedHome = Engine.Sprites.LoadTexture("down_home", ref txRedHome);
            txRedHome_Pressed = Engine.Sprites.LoadTexture("down_home", ref txRedHome_Pressed);
            txRedHomeInactive = Engine.Sprites.LoadTexture("down_home_black", ref txRedHomeInactive);
            txMenuBack = Engine.Sprites.LoadTexture("Piktogram_sipka", ref txMenuBack);
            txMenuBackspace = Engine.Sprites.LoadTexture("Piktogram_back", ref txMenuBackspace);
            txMenuKeypad = Engine.Sprites.LoadTexture("ciselnik", ref txMenuKeypad);
            txSOS = Engine.Sprites.LoadTexture("sos_white", ref txSOS);
            txSOS_Inactive = Engine.Sprites.LoadTexture("sos_inactive", ref txSOS_Inactive);
            txSOS_Pressed = Engine.Sprites.LoadTexture("dialer-pressed", ref txSOS_Pressed);
            // Icons for the fast-access slot. DrawFastAccessButton picks one from
            // Engine.FastAccessButton or Engine.InactiveHomeButton.
            tNewMessage = Engine.Sprites.LoadTexture("icons_big\\pic_nova_zprava", ref tNewMessage, true);
            tReceivedMessages = Engine.Sprites.LoadTexture("icons_big\\pic_zprava", ref tReceivedMessages, true);
            tAddContact = Engine.Sprites.LoadTexture("icons_top\\pic_fav_plus", ref tAddContact, Engine.ThemeType.Dark);
            tCalls = Engine.Sprites.LoadTexture("icons_big\\pic_hovor", ref tCalls, true);
            tCamera = Engine.Sprites.LoadTexture("icons_big\\pic_foto", ref tCamera, true);
            tGallery = Engine.Sprites.LoadTexture("icons_big\\pic_galerie", ref tGallery, true);
            tAlarm = Engine.Sprites.LoadTexture("icons_big\\pic_budik", ref tAlarm, true);
            tFlashlight = Engine.Sprites.LoadTexture("icons_big\\pic_svitilna", ref tFlashlight, true);
            tApps = Engine.Sprites.LoadTexture("icons_big\\pic_app", ref tApps, true);
            // tSOS1 is loaded only when one of the two variant flags on Activity1 is set.
            // DrawSOSButtonIcon reads it only under the same flags.
            if (Activity1.IS_RENDATEC)
            {
                tSOS1 = Engine.Sprites.LoadTexture("icons_big\\sos_icon1", ref tSOS1, true);
            }
            else if (Activity1.IS_SENIORTAB)
            {
                tSOS1 = Engine.Sprites.LoadTexture("seniorhub", ref tSOS1, true);
            }
            // Each keyboard object loads its own content after the keypad textures.
            Engine.TextKeyboardObject.LoadContent();
            Engine.NumKeyboardObject.LoadContent();
        }
        /// <summary>
        /// Fetches six textures again from the sprite cache: both covers, the panel, the pressed
        /// button, the green button and the dummy green sprite that sizes the top-row hit tests.
        /// </summary>
        public void LoadCachedTextures()
        {
            Engine.Sprites.LoadCachedTexture(ref txCover);
            Engine.Sprites.LoadCachedTexture(ref txCoverPressed);
            Engine.Sprites.LoadCachedTexture(ref txPanel);
            Engine.Sprites.LoadCachedTexture(ref txPressedButton);
            Engine.Sprites.LoadCachedTexture(ref txGreen);
            Engine.Sprites.LoadCachedTexture(ref txDummyGreen);
        }

        /// <summary>
        /// Per-frame update. animCoef is the container's slide progress, and animState with
        /// animType describe the container animation that decides which screen's settings drive the
        /// buttons.
        /// </summary>
        public void Update(GameTime gameTime, float animCoef, Animator.StateType animState, Animator.AnimType animType)
        {
            // Linear interpolation: with keyStart 485, keyEnd 737 and animCoef 0.5, keyPos is 485
            // + 252 * 0.5 = 611.
            keyPos = (int)(keyStart + (keyEnd - keyStart) * animCoef);

            menuAnim.Update(gameTime);
            // Advances the hold-to-delete repeat started by StartAutopressRedButton. It returns at
            // once when autoPress is off.
            UpdateAutopressTouches(gameTime);
            if (Container.SelectedSmall.KeypadType == Screen.KeyType.TextInput && Engine.TextKeyboardObject != null)
            {
                Engine.TextKeyboardObject.Update(gameTime); // Update keyboard only on text type screens
            }
            //Update button types on keypad
            redState = RedStateType.HomeButton;
            // Defaults are home on the right and favourites on the left. The branches below
            // override them, and within a branch the later assignment wins.
            greenState = GreenStateType.Favs;
            // Small-screen branch, taken when the small screen is settled or the container is
            // hiding toward it. This branch and the big-screen branch are mutually exclusive: a
            // settled state satisfies only one, and while animating one needs Hiding and the other
            // Showing.
            if (animState == Animator.StateType.SmallScreen
                || (animState != Animator.StateType.BigScreen && animType == Animator.AnimType.Hiding))
            {
                if (Container.SelectedSmall.GreenButton == Screen.GreenButtonType.OK)
                    greenState = Container.SelectedSmall.Input_IsEmpty() ? GreenStateType.OKInactive : GreenStateType.OK;
                if (Container.SelectedSmall.GreenButton == Screen.GreenButtonType.Call)
                    greenState = GreenStateType.Green;
                // Only the default small screen turns the red button into the fast-access slot, or
                // greys it when Engine.InactiveHomeButton is Inactive.
                if (Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDefault))
                    redState = (Engine.InactiveHomeButton == Engine.FastAccessButtonType.Inactive) ? RedStateType.HomeButtonInactive : RedStateType.FastAccess;
            }
            // Big-screen branch, taken when the big screen is settled or the container is showing
            // it.
            if (animState == Animator.StateType.BigScreen //MenuDirect
                || (animState != Animator.StateType.SmallScreen && animType == Animator.AnimType.Showing))
            {
                if (Container.SelectedBig.GreenButton == Screen.GreenButtonType.Call)
                    greenState = GreenStateType.Green;
                if (Container.SelectedBig.GreenButton == Screen.GreenButtonType.FavoritesInactive)
                    greenState = GreenStateType.FavsInactive;
                // Only big screens whose ID ends with _Landscape can turn the green button into
                // OK, greyed while their input is empty.
                if(Container.SelectedBig.ID.EndsWith("_Landscape"))
                {
                    if (Container.SelectedBig.GreenButton == Screen.GreenButtonType.OK)
                        greenState = Container.SelectedBig.Input_IsEmpty() ? GreenStateType.OKInactive : GreenStateType.OK;
                }
                // Same red-button rule as the small-screen branch, here for the MenuDirect big
                // screen.
                if (Container.SelectedBig.ID == Container.GetID(Container.Type.MenuDirect))
                    redState = (Engine.InactiveHomeButton == Engine.FastAccessButtonType.Inactive) ? RedStateType.HomeButtonInactive : RedStateType.FastAccess;
            }

            // SetMenuState reads the container's animation itself rather than the arguments passed
            // to Update.
            SetMenuState();

            //menu back animation
            xScale = 1.0f;
            // Flip curve: coef 0 gives 1, 0.25 gives 0.5, 0.5 gives 0, 0.75 gives 0.5 and 1 gives
            // 1. The icon narrows to nothing and widens again, and SetMenuState swaps the icon at
            // the 0.5 midpoint.
            if (menuAnim.AnimCoef < 0.5f)
                xScale = 1.0f - menuAnim.AnimCoef * 2;
            else
                xScale = (menuAnim.AnimCoef - 0.5f) * 2;
            // While the flip is midway, another update and draw are requested so the animation
            // keeps advancing.
            if (xScale != 1.0f)
            {
                Engine.RefreshDraw = true;
                Engine.RefreshUpdate = true;
            }
        }
        /// <summary>
        /// Chooses the middle button icon. Below coef 0.5 it stays Menu. Past the midpoint it picks
        /// Back or BackSpace. At exactly 1 it decides between BackSpace, Keypad and Back.
        /// </summary>
        private void SetMenuState()
        {
            Animator.StateType animState = Container.GetAnimState();
            Animator.AnimType animType = Container.GetAnimType();
            //Menu button
            menuState = MenuStateType.Menu;
            // The midway window excludes exactly 1.0, which the settled branch below handles.
            if (menuAnim.AnimCoef >= 0.5f && menuAnim.AnimCoef != 1.0f)
            {
                // While the container itself is animating, Back is shown whatever the input holds.
                if (animState == Animator.StateType.Animating)
                    menuState = MenuStateType.Back;
                else if (animState == Animator.StateType.SmallScreen)
                {
                    //leaving a small screen -> go back function
                    Screen screen = Container.SelectedSmall;
                    Screen backScreen = Container.LastNavigatedSmallScreen;
                    // On the default small screen the choice follows the last navigated small
                    // screen. It shows BackSpace if that screen holds deletable text, or if it is
                    // the dial-number screen whatever its input; otherwise it shows Back.
                    if (screen.ID == Container.GetID(Container.Type.SmallDefault) && backScreen != null)
                    {
                        bool backScreenContains = (backScreen.CanDeleteChars && !backScreen.Input_IsEmpty());
                        if (backScreen.ID == Container.GetID(Container.Type.SmallDialNumber))
                            backScreenContains = true;
                         menuState = backScreenContains ? MenuStateType.BackSpace : MenuStateType.Back;
                    }
                    else if (screen.ID != Container.GetID(Container.Type.SmallDefault))
                        menuState = (screen.CanDeleteChars && !screen.Input_IsEmpty()) ? MenuStateType.BackSpace : MenuStateType.Back;
                    else
                        menuState = MenuStateType.Back;
                }
            }
            else if (menuAnim.AnimCoef == 1.0f)
            {
                // Settled flip: BackSpace when the shown or arriving small screen has deletable
                // text. Keypad when MenuDirect is the main screen and its big screen is fully
                // shown. Otherwise Back.
                if ((animState == Animator.StateType.SmallScreen || (animState != Animator.StateType.BigScreen && animType == Animator.AnimType.Hiding))
                    && (Container.SelectedSmall.CanDeleteChars && !Container.SelectedSmall.Input_IsEmpty()))
                    menuState = MenuStateType.BackSpace;
                else if (Engine.MainScreen == Engine.MainScreenType.MenuDirect && Container.SelectedBig.ID == Container.GetID(Container.Type.MenuDirect)
                    && Container.anim.State == Animator.StateType.BigScreen)
                    menuState = MenuStateType.Keypad;
                else
                    menuState = MenuStateType.Back;
            }
        }

        /// <summary>
        /// Starts the flip in the showing direction; menuAnim advances in later Update calls.
        /// </summary>
        public void AnimateMenu()
        {
            menuAnim.AnimationType = Animator.AnimType.Showing;
            menuAnim.State = Animator.StateType.Animating;
        }
        /// <summary>
        /// Same as AnimateMenu but in the hiding direction.
        /// </summary>
        public void AnimateMenuBack()
        {
            try
            {
                menuAnim.AnimationType = Animator.AnimType.Hiding;
                menuAnim.State = Animator.StateType.Animating;
            }
            catch(Exception e)
            {

            }

        }

        /// <summary>
        /// Draw order matters: background first, then the panel, the three top buttons, and finally
        /// the numeric grid or text keyboard on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // The background starts 13 px above keyPos, so it reaches above the panel's top edge.
            int keyShadowUp = keyPos - 13;

            DrawBottomBackgroundFromYPos(spriteBatch, keyShadowUp);

            Engine.Sprites.Draw(spriteBatch, ref txPanel, new Vector2(2, keyPos));
            DrawGreenButton(spriteBatch, keyPos);
            DrawMenuButton(spriteBatch, keyPos);
            DrawRedButton(spriteBatch, keyPos);

            // The small screen's keypad type chooses between the built-in numeric grid and the
            // text keyboard object.
            if (Container.SelectedSmall.KeypadType == Screen.KeyType.NumericKeypad)
                DrawNumericButtons(spriteBatch);
            else
                Engine.TextKeyboardObject.Draw(spriteBatch, keyPos);
        }

        /// <summary>
        /// Fills the container background from startYPos to 6 px past the base height, across the
        /// 320 px width. It is public and static, so it can be called without a keypad instance.
        /// </summary>
        public static void DrawBottomBackgroundFromYPos(SpriteBatch spriteBatch, int startYPos)
        {
            // Example: a base height of 800 and a startYPos of 598 give a 320x208 rectangle at y
            // 598.
            Rectangle bg = new Rectangle(0, startYPos, 320, Engine.GetBaseHeight() - startYPos + 6);

            Container.Type type = Container.GetTypeFromScreenID(Container.SelectedSmall.ID);
            if (type == Container.Type.SmallDefault || type == Container.Type.SmallEditAlarm)
            {
                if (Container.anim.State != Animator.StateType.BigScreen)
                {
                    // The top is trimmed by 13 px only when all of these hold: the default or
                    // edit-alarm small screen is selected, the big screen is not fully shown, and
                    // the display is small-height or the Japan multitap keyboard is active. The
                    // same example then becomes y 611 with height 195.
                    if (Engine.HasSmallHeightDisplay() || (Activity1.IS_JAPAN && (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard)))
                    {
                        int rendatecDifference = 13;
                        bg = new Rectangle(bg.X, bg.Y + rendatecDifference, bg.Width, bg.Height - rendatecDifference); //magic number
                    }
                }
            }
            Container.DrawBackroundOnRectangle(spriteBatch, bg, 1f, 0.0f, false);
        }

        /// <summary>
        /// The SOS key sits in the bottom row (row 3) of the 3x4 grid. It is in the right column by
        /// default, or the left column when Engine.SOSButtonPos is Left, which in key-number terms
        /// is 12 or 10.
        /// </summary>
        private Point GetSOSButtonIndex()
        {
            Point sosIndex = new Point(2, 3);
            if (Engine.SOSButtonPos == Engine.SOSButtonPosType.Left)
            {
                sosIndex = new Point(0, 3);
            }
            return sosIndex;
        }

        private void DrawNumericButtons(SpriteBatch spriteBatch)
        {
            Point sosIndex = GetSOSButtonIndex();

            // The grid origin is 63 px below keyPos, under the top button row, and cells are
            // 106x63. Cell (2,3) therefore starts at (214, keyPos + 252).
            Vector2 startPos = new Vector2(2, keyPos + 61 + 2);
            int butWidth = 106;
            int butHeight = 63;
            Vector2 coverOffset = Vector2.Zero;
            // The Japan cover sheet is drawn half a pixel to the left.
            if (Activity1.IS_JAPAN)
            {
                coverOffset = new Vector2(-0.5f, 0);
            }

            //main buttons loop
            for (int i = 0; i < 3; i++)
            {
                // Column-major loop: i is the column (X) and j the row (Y), matching PressedPoint
                // and GetPressedPointOnKeypad.
                for (int j = 0; j < 4; j++)
                {
                    // The pressed cell is skipped here and drawn separately after the loop.
                    if (PressedPoint != new Point(i, j))
                    {
                        Vector2 pos = new Vector2(i * butWidth, j * butHeight);
                        Engine.Sprites.Draw(spriteBatch, ref txButton, startPos + pos);
                        if (PressedPoint != new Point(i, j))
                        {
                            // The cover's source cell sits one row lower in the sheet. Cell (1,0)
                            // reads a 104x61 region at (106, 63).
                            Engine.Sprites.Draw(spriteBatch, ref txCover, startPos + pos + coverOffset, Rect.Get(pos.X, pos.Y + butHeight, 104, 61));
                        }
                    }
                }
            }
            //pressed button
            if (PressedPoint != new Point(-1, -1))
            {
                // The SOS cell gets no pressed sprite here; DrawSOSButton draws it instead.
                if (PressedPoint != sosIndex)
                {
                    Vector2 pressedPos = new Vector2(PressedPoint.X * butWidth, PressedPoint.Y * butHeight);
                    Vector2 pressedOffsetVector = pressedPos + new Vector2(0, 2);
                    // Outside VR mode the pressed button and pressed cover are used. In VR mode
                    // the dark button is drawn with the normal cover.
                    if (!Engine.IsVRmode)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txPressedButton, startPos + pressedOffsetVector);
                        Engine.Sprites.Draw(spriteBatch, ref txCoverPressed, startPos + pressedOffsetVector + coverOffset, Rect.Get(pressedPos.X, pressedPos.Y + butHeight, 104, 61));
                    }
                    else
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txDarkButton, startPos + pressedOffsetVector);
                        Engine.Sprites.Draw(spriteBatch, ref txCover, startPos + pressedOffsetVector + coverOffset, Rect.Get(pressedPos.X, pressedPos.Y + butHeight, 104, 61));
                    }
                }
            }

            //sos button
            Vector2 sosPos = startPos + new Vector2(sosIndex.X * butWidth, sosIndex.Y * butHeight);
            // The SOS position uses the same grid formula as the other keys, at unit scale.
            Vector2 sosScale = Vector2.One;
            DrawSOSButton(spriteBatch, sosIndex, sosPos, sosScale);
        }

        /// <summary>
        /// Draws the SOS cell. It is active on the default small screen, on MenuDirect unless the
        /// small screen is shown, or on the dial-number screen while its input is empty. Otherwise
        /// it draws the inactive sprite and greys the icon.
        /// </summary>
        private void DrawSOSButton(SpriteBatch spriteBatch, Point sosIndex, Vector2 sosPos, Vector2 sosScale)
        {
            //S.O.S. button
            bool isValidNumber = Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDialNumber) && Container.SelectedSmall.Input_IsEmpty();
            bool sosButtonInactive = false;
            if ((Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDefault)
                || (Container.SelectedBig.ID == Container.GetID(Container.Type.MenuDirect) && Container.anim.State != Animator.StateType.SmallScreen))
                || isValidNumber)
            {
                // An active, pressed SOS cell uses the same sprite shifted 2 px down.
                if (PressedPoint != sosIndex)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txSOS, sosPos);
                }
                else
                {
                    Engine.Sprites.Draw(spriteBatch, ref txSOS, sosPos + new Vector2(0, 2));
                }
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txSOS_Inactive, sosPos);
                sosButtonInactive = true;
            }

            // Inactive and VRMode slot types draw the SOS icon or a text label. Every other type
            // draws its icon 21 px in from the cell's left edge.
            if (Engine.FastAccessButton == Engine.FastAccessButtonType.Inactive || Engine.FastAccessButton == Engine.FastAccessButtonType.VRMode)
                DrawSOSButtonIcon(spriteBatch, Engine.FastAccessButton, (PressedPoint == sosIndex && !sosButtonInactive), sosPos, sosScale, sosButtonInactive);
            else
            {
                //Draw fast access icons
                Vector2 iconPos = sosPos + new Vector2(21, 0);
                Vector2 offset = Vector2.Zero;
                Color color = Engine.GetGrayIconColor();
                // The press offset applies only to an active button. The pressed flag itself is
                // still passed on unfiltered for the label types.
                if (PressedPoint == sosIndex && !sosButtonInactive)
                    offset = new Vector2(0, 2);
                if ((Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDefault)
                    || (Container.SelectedBig.ID == Container.GetID(Container.Type.MenuDirect) && Container.anim.State != Animator.StateType.SmallScreen))
                    || isValidNumber)
                    color = Color.White;
                DrawFastAccessButton(spriteBatch, Engine.FastAccessButton, iconPos + offset, color, (PressedPoint == sosIndex), sosPos, sosScale, true);
            }
        }

        /// <summary>
        /// When one of the two variant flags is set, draws tSOS1 at 90% scale, white or greyed.
        /// Otherwise it draws the localized sos text, or vr for VRMode, through DrawLabelOverlay.
        /// </summary>
        private void DrawSOSButtonIcon(SpriteBatch spriteBatch, Engine.FastAccessButtonType buttonType, bool pressed, Vector2 sosPos, Vector2 sosScale, bool isInactive)
        {
            if (Activity1.IS_RENDATEC || Activity1.IS_SENIORTAB)
            {
                Vector2 position = sosPos + new Vector2(21, 0);
                // Offsets are (-3,4) by default, (0,2) under one flag and (2,6) under the other,
                // plus 2 px down when pressed. For example, a pressed cell under the second flag
                // is offset by (2,8).
                Vector2 sosOffset = new Vector2(-3, 4);
                if (Activity1.IS_SENIORTAB)
                    sosOffset = new Vector2(0, 2);
                if (Activity1.IS_RENDATEC)
                    sosOffset = new Vector2(2, 6);

                if (pressed)
                    sosOffset += new Vector2(0, 2);
                Color color = Color.White;
                if (isInactive)
                    color = Engine.GetGrayIconColor();
                Engine.Sprites.Draw(spriteBatch, ref tSOS1, position + sosOffset, 1f, 0f, Vector2.One * 0.9f, color);
            }
            else
            {
                string sosLabel = Engine.Lang.Get("sos");
                if (buttonType == Engine.FastAccessButtonType.VRMode)
                    sosLabel = Engine.Lang.Get("vr");
                DrawLabelOverlay(spriteBatch, pressed, sosPos, sosScale, sosLabel, isInactive);
            }
        }

        /// <summary>
        /// Draws the image for one fast-access type at pos with the given tint. HideApp and VRMode
        /// draw text centred on sosPos instead, and SystemApp draws the installed app's icon.
        /// </summary>
        private void DrawFastAccessButton(SpriteBatch spriteBatch, Engine.FastAccessButtonType buttonType, Vector2 pos, Color color, bool pressed, Vector2 sosPos, Vector2 sosScale, bool isSOSButton)
        {
            //icons
            if (buttonType == Engine.FastAccessButtonType.NewMessage)
                Engine.Sprites.Draw(spriteBatch, ref tNewMessage, pos, 1f, 0f, Vector2.One, color);
            else if (buttonType == Engine.FastAccessButtonType.ReceivedMessages)
                Engine.Sprites.Draw(spriteBatch, ref tReceivedMessages, pos, 1f, 0f, Vector2.One, color);
            else if (buttonType == Engine.FastAccessButtonType.AddContact)
                Engine.Sprites.Draw(spriteBatch, ref tAddContact, pos, 1f, 0f, Vector2.One, color);
            else if (buttonType == Engine.FastAccessButtonType.Calls)
                Engine.Sprites.Draw(spriteBatch, ref tCalls, pos, 1f, 0f, Vector2.One, color);
            else if (buttonType == Engine.FastAccessButtonType.Camera)
                Engine.Sprites.Draw(spriteBatch, ref tCamera, pos, 1f, 0f, Vector2.One, color);
            else if (buttonType == Engine.FastAccessButtonType.Gallery)
                Engine.Sprites.Draw(spriteBatch, ref tGallery, pos, 1f, 0f, Vector2.One, color);
            else if (buttonType == Engine.FastAccessButtonType.Alarm)
                Engine.Sprites.Draw(spriteBatch, ref tAlarm, pos, 1f, 0f, Vector2.One, color);
            else if (buttonType == Engine.FastAccessButtonType.Flashlight)
                Engine.Sprites.Draw(spriteBatch, ref tFlashlight, pos, 1f, 0f, Vector2.One, color);
            else if (buttonType == Engine.FastAccessButtonType.Apps)
                Engine.Sprites.Draw(spriteBatch, ref tApps, pos, 1f, 0f, Vector2.One, color);
            else if (buttonType == Engine.FastAccessButtonType.HideApp)
                DrawLabelOverlay(spriteBatch, pressed, sosPos, sosScale, Engine.Lang.Get("hide_app_button"), false);
            else if (buttonType == Engine.FastAccessButtonType.VRMode)
                DrawLabelOverlay(spriteBatch, pressed, sosPos, sosScale, Engine.Lang.Get("vr"), false);
            else if (buttonType == Engine.FastAccessButtonType.SystemApp)
            {
                // The SOS key shows the app from FastAccess_PackageName, and the red button shows
                // the app from InactiveHome_PackageName.
                string packageName = Engine.InactiveHome_PackageName;
                if (isSOSButton)
                    packageName = Engine.FastAccess_PackageName;
                AppsAdapter.AppInfo appInfo = Container.AppsAdapter.GetAppInfoFromPackageName(packageName);
                // Nothing is drawn when no app matches the package name.
                if (appInfo != null)
                {
                    int padding = 5;
                    Texture2D icon = Container.AppsAdapter.LoadCachedIcon(appInfo, false);
                    // Fits the icon into a 51 px wide box inside the 61 px cell with 5 px padding,
                    // keeping its aspect ratio and centring it vertically. A 96x48 icon becomes
                    // 51x25, placed 5 + 13 px below pos.
                    int maxWidth = 61 - 2 * padding;
                    int preferedHeight = (int)((float)icon.Height / (float)icon.Width * maxWidth);
                    Rectangle rect = Rect.Get(pos.X + padding, pos.Y + padding + (maxWidth - preferedHeight) / 2f, maxWidth, preferedHeight);
                    Rectangle src = new Rectangle(0, 0, icon.Width, icon.Height);
                    Engine.Sprites.Draw(spriteBatch, ref icon, rect, src, 1f, 0f, color, false);
                }
            }
            else if (buttonType == Engine.FastAccessButtonType.Inactive)//sos
            {
                // Takes back the 21 px icon offset that the callers add, so the SOS icon is placed
                // relative to the cell origin.
                Vector2 sosIconPos = pos - new Vector2(21, 0);
                DrawSOSButtonIcon(spriteBatch, Engine.FastAccessButton, false, sosIconPos, sosScale, false);
            }
        }

        /// <summary>
        /// Text-only button face: white, or grey when inactive, and 2 px lower when pressed.
        /// </summary>
        private void DrawLabelOverlay(SpriteBatch spriteBatch, bool pressed, Vector2 sosPos, Vector2 sosScale, string sosLabel, bool isInactive)
        {
            Color color = Color.White;
            if (isInactive)
                color = Engine.GetGrayIconColor();
            if (!pressed)
            {
                DrawButtonLabel(spriteBatch, sosPos, sosLabel, sosScale, 1f, color);
            }
            else
            {
                DrawButtonLabel(spriteBatch, sosPos + new Vector2(0, 2), sosLabel, sosScale, 1f, color);
            }
        }

        /// <summary>
        /// Draws the left button at x 2. In every state, a press lowers it by 2 px.
        /// </summary>
        private void DrawGreenButton(SpriteBatch spriteBatch, float btnPos)
        {
            Vector2 pos = new Vector2(2, btnPos);
            if (greenPressed)
                pos += new Vector2(0, 2);

            if (greenState == GreenStateType.Green)
            {
                if (!greenPressed)
                    Engine.Sprites.Draw(spriteBatch, ref txGreen, pos);
                else
                    Engine.Sprites.Draw(spriteBatch, ref txGreen_Pressed, pos);
            }
            else if (greenState == GreenStateType.OK)
            {
                if (!greenPressed)
                    Engine.Sprites.Draw(spriteBatch, ref txGreenOK, pos);
                else
                    Engine.Sprites.Draw(spriteBatch, ref txGreenOK_Pressed, pos);

                // The label comes from whichever screen owns the input. Any label other than the
                // localized ok_big text is drawn with forceSize, which also skips the large-font
                // offset in DrawButtonLabel.
                string okLabel = GetSmallOrEditableScreenLabel();
                bool forceSmallSize = okLabel != Engine.Lang.Get("ok_big");
                DrawButtonLabel(spriteBatch, pos, okLabel, Vector2.One, 1f, Color.White, forceSmallSize);
            }
            else if (greenState == GreenStateType.OKInactive)
            {
                // Inactive OK keeps its label but draws it grey.
                Engine.Sprites.Draw(spriteBatch, ref txGreenOKInactive, pos);
                string okLabel = GetSmallOrEditableScreenLabel();
                bool forceSmallSize = okLabel != Engine.Lang.Get("ok_big");
                DrawButtonLabel(spriteBatch, pos, okLabel, Vector2.One, 1f, Engine.GetGrayIconColor(), forceSmallSize);
            }
            else if (greenState == GreenStateType.Favs)
            {
                // The favourites image appears with the Keypad main screen or the Japan flag.
                // MenuDirect shows the glow image, and any other main screen type leaves the
                // button empty.
                if (Engine.MainScreen == Engine.MainScreenType.Keypad || Activity1.IS_JAPAN)
                {
                    if (!greenPressed)
                        Engine.Sprites.Draw(spriteBatch, ref txGreenFavs, pos);
                    else
                        Engine.Sprites.Draw(spriteBatch, ref txGreenFavs_Pressed, pos);
                }
                else if (Engine.MainScreen == Engine.MainScreenType.MenuDirect)
                {
                    if (!greenPressed)
                        Engine.Sprites.Draw(spriteBatch, ref txGreen_Pressed, pos);
                    else
                        Engine.Sprites.Draw(spriteBatch, ref txGreen_Pressed, pos);
                }
            }
            else if (greenState == GreenStateType.FavsInactive)
            {
                Engine.Sprites.Draw(spriteBatch, ref txGreenFavsInactive, pos);
            }
        }
        private string GetSmallOrEditableScreenLabel()
        {
            // Ak je obrazovka kde sa dana klavesnica vykreslovala editovatelna (napr. pridanie kontaktu - zadavanie mena)
            if (Container.IsLandscapeKeyboardDisplayed())
                return Container.SelectedBig.OKButtonLabel;
            // Ak je to obrazovka na pravej strane (napr. meno v detaile prveho tlacitka) alebo jednoducha obrazovka (napr. zadavanie noveho kontaktu)
            return Container.SelectedSmall.OKButtonLabel;
        }

        /// <summary>
        /// Draws the middle button: a text label that fades as the menu flips, then the icon for
        /// the current menuState squeezed horizontally by xScale.
        /// </summary>
        private void DrawMenuButton(SpriteBatch spriteBatch, float btnPos)
        {
            //scale coefs
            Vector2 scale = new Vector2(xScale, 1.0f);
            //label vars
            Vector2 labelPos = new Vector2(160, btnPos + 30);
            // labelScale serves as the label's draw position: x 108, y at btnPos.
            Vector2 labelScale = new Vector2(108, btnPos);
            // Label alpha falls with the square of the progress: coef 0.5 gives 0.25 and coef 1
            // hides the label.
            float menuBtnLabelAlpha = (float)Math.Pow(1.0f - menuAnim.AnimCoef, 2);
            float keypadLabelAlpha = 1.0f;
            //button pressed
            if (menuPressed)
            {
                labelScale += new Vector2(0, 2);
                labelPos += new Vector2(0, 2);
            }


            Vector2 labelMenuScale = new Vector2(0.87f, 0.87f);
            String labelText = Engine.Lang.Get("menu_btn");
            // Shrinks the label by 5% per pass until its base width times scale is under 104 px,
            // moving it up by 0.27 of the scale each pass. A 130 px text measures 113.1, then
            // 107.4, then 102.1 at scale 0.785, and stops after two shrinks.
            while (true)
            {
                var labelMenuSize = Engine.Fonts.GetBaseStringSize(new Helpers.FontHelpers.FontParam(Helpers.FontHelpers.FontHelper.Type.SmallItem, false, false, 104), labelText);
                if (labelMenuSize.X * labelMenuScale.X < 104) break;
                labelMenuScale *= 0.95f;
                labelScale.Y -= labelMenuScale.Y*0.27f;
            }
            //this is important for small labels
            DrawButtonLabel(spriteBatch, labelScale, labelText, labelMenuScale, menuBtnLabelAlpha * keypadLabelAlpha, Engine.GetFontColor(), false, false);



            float spinningSpeed = 0;

            // The Menu state draws no icon. Back, BackSpace and Keypad are centred at (160, btnPos
            // + 30), 2 px lower when pressed.
            if (menuState == MenuStateType.Back)
                Engine.Sprites.DrawCenter(spriteBatch, ref txMenuBack, labelPos, scale, keypadLabelAlpha, 0f, SpriteEffects.None, spinningSpeed);
            else if (menuState == MenuStateType.BackSpace)
                Engine.Sprites.DrawCenter(spriteBatch, ref txMenuBackspace, labelPos, scale, keypadLabelAlpha, 0f, SpriteEffects.None, spinningSpeed);
            else if (menuState == MenuStateType.Keypad)
                Engine.Sprites.DrawCenter(spriteBatch, ref txMenuKeypad, labelPos + new Vector2(0f,1), scale, keypadLabelAlpha, 0f, SpriteEffects.None, spinningSpeed);// 1px adjustment because of small pitcher dimension
        }

        /// <summary>
        /// Draws the right button at x 214 in home, greyed-home or fast-access form, lowered 2 px
        /// when pressed.
        /// </summary>
        private void DrawRedButton(SpriteBatch spriteBatch, float btnPos)
        {
            Vector2 pos = new Vector2(214, btnPos);
            if (redPressed)
                pos += new Vector2(0, 2);

            if (redState == RedStateType.HomeButton)
            {
                if (!redPressed)
                    Engine.Sprites.Draw(spriteBatch, ref txRedHome, pos);
                else
                    Engine.Sprites.Draw(spriteBatch, ref txRedHome_Pressed, pos);
            }
            else if (redState == RedStateType.HomeButtonInactive)
                Engine.Sprites.Draw(spriteBatch, ref txRedHomeInactive, pos);
            else if (redState == RedStateType.FastAccess)
            {
                // Fast access reuses the SOS background with a white icon for
                // Engine.InactiveHomeButton. Passing false for isSOSButton makes SystemApp use
                // InactiveHome_PackageName.
                Engine.Sprites.Draw(spriteBatch, ref txSOS, pos);
                Color color = Color.White;
                Vector2 iconPos = pos + new Vector2(21, 0);
                Vector2 sosPos = pos;
                Vector2 sosScale = Vector2.One;
                DrawFastAccessButton(spriteBatch, Engine.InactiveHomeButton, iconPos, color, false, sosPos, sosScale, false);
            }
        }

        /// <summary>
        /// Centres a label in a 104x61 box at pos, 21 px below the box's middle: pos (2, 600) gives
        /// (54, 651.5). Large fonts push the label 6 px lower unless forceSize is set.
        /// </summary>
        private void DrawButtonLabel(SpriteBatch spriteBatch, Vector2 pos, string label, Vector2 scale, float alpha, Color color, bool forceSize = false, bool forceMaxWidth = true)
        {
            if (Engine.LargeFontActive && !forceSize)
                pos.Y += 6;

            Rectangle rect = Rect.Get(pos.X, pos.Y, 104, 61);
            Vector2 labelPos = new Vector2(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f + 21);
            Engine.Fonts.DrawStringCenter(spriteBatch, new Helpers.FontHelpers.FontParam(Helpers.FontHelpers.FontHelper.Type.SmallItem, forceSize, forceMaxWidth, 104), label, labelPos, alpha, 0, color, scale);
        }

        /// <summary>
        /// Raised from TouchConfirmed, and MenuPressed also from UpdateAutopressTouches.
        /// TouchInitialize resets all six to null.
        /// </summary>
        public event VoidMethodHandler GreenPressed;
        public event VoidMethodHandler RedPressed;
        public event VoidMethodHandler SosPressed;
        public event VoidMethodHandler RedFastAccessPressed;
        /// <summary>
        /// MenuPressed is always raised with false, both on button release and on each autopress
        /// step.
        /// </summary>
        public event BoolMethodHandler MenuPressed;
        /// <summary>
        /// NumberPressed receives the grid cell, not a digit. The matching key number is X + 3 * Y
        /// + 1.
        /// </summary>
        public event PointMethodHandler NumberPressed;

        /// <summary>
        /// Inicializacia touch vstupov
        /// </summary>
        private void TouchInitialize()
        {
            GreenPressed = null;
            MenuPressed = null;
            RedPressed = null;
            RedFastAccessPressed = null;
            NumberPressed = null;
            SosPressed = null;
        }

        /// <summary>
        /// Only a release matters here: it ends any hold-to-delete repeat.
        /// </summary>
        public void HandleTouch(TouchLocation touch)
        {
            if (touch.State == TouchLocationState.Released)
            {
                autoPress = false; //Stop autopress on hold when touch is released
            }
        }
        /// <summary>
        /// Passes raw touches to the half-screen or sliding keyboard, and only when the small
        /// screen is text-input, fully shown and a GenericWriteTextScreen. The cast follows
        /// Engine.SelectedTextKeyboard.
        /// </summary>
        public void HandleTouchOnTextKeyboard(TouchLocation touch)
        {
            if (Container.SelectedSmall.KeypadType == Screen.KeyType.TextInput)
            {
                if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.QWERTY
                    || Engine.SelectedTextKeyboard == Engine.TextKeyboardType.ABCDEF)
                {
                    if (Container.anim.State == Animator.StateType.SmallScreen
                    && Container.SelectedSmall is GenericWriteTextScreen)
                        ((HalfScreenKeyboard)Engine.TextKeyboardObject).HandleTouch(touch);
                }
                if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.SlidingQWERTY
                    || Engine.SelectedTextKeyboard == Engine.TextKeyboardType.SlidingABCDEF)
                {
                    if (Container.anim.State == Animator.StateType.SmallScreen
                    && Container.SelectedSmall is GenericWriteTextScreen)
                        ((SlidingKeyboard)Engine.TextKeyboardObject).HandleTouch(touch);
                }
            }
        }
        /// <summary>
        /// Clears all press state. The text keyboard is deselected only for QWERTY, and the numeric
        /// keyboard only on numeric screens.
        /// </summary>
        public void DeselectButtons()
        {
            greenPressed = false;
            menuPressed = false;
            redPressed = false;
            sosPressed = false;
            PressedPoint = new Point(-1, -1);

            if (Container.SelectedSmall.KeypadType == Screen.KeyType.TextInput && Engine.SelectedTextKeyboard == Engine.TextKeyboardType.QWERTY && Engine.TextKeyboardObject != null)
            {
                Engine.TextKeyboardObject.DeselectButtons();
            }
            if (Container.SelectedSmall.KeypadType == Screen.KeyType.NumericKeypad)
            {
                Engine.NumKeyboardObject.DeselectButtons();
            }
        }

        /// <summary>
        /// Hold-to-delete timing in milliseconds: the first deletion comes after the long wait,
        /// then one every short wait.
        /// </summary>
        private static bool autoPress = false;
        private const float LONG_WAIT = 900f;
        private const float SHORT_WAIT = 200f;
        private static float maxWaitTime = LONG_WAIT;
        private static float waitTime = 0;
        /// <summary>
        /// Runs each Update while autoPress is set. Elapsed time accumulates and the excess carries
        /// over: with 16 ms frames the first deletion comes at 912 ms with 12 ms kept, then about
        /// every 200 ms. If nothing removable remains it waits without clearing autoPress.
        /// </summary>
        private void UpdateAutopressTouches(GameTime gameTime)
        {
            if (!autoPress) return;

            if(CanRemoveTextOnDisplayedScreen())
            {
                waitTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (waitTime > maxWaitTime)
                {
                    waitTime -= maxWaitTime;
                    maxWaitTime = SHORT_WAIT;

                    // The landscape big screen's input is trimmed directly and its shift state
                    // refreshed. Otherwise the middle button's event is raised as on a release.
                    if(Container.IsLandscapeKeyboardDisplayed() && !Container.SelectedBig.Input_IsEmpty())
                    {
                        Container.SelectedBig.Input_RemoveLastChar();
                        Container.LandKeyboard.SetShiftSettings();
                    }
                    else
                        MenuPressed(false); //null each screen, different results, same trigger
                    Container.PressKey();
                }
                // Keeps update and draw requested while the hold lasts, even between deletions.
                Engine.RefreshUpdate = true;
                Engine.RefreshDraw = true;

            }
        }

        /// <summary>
        /// VR selection goes through the same press path as a finger.
        /// </summary>
        public void SelectButtonFromVR(Vector2 touchPos)
        {
            TouchPressed(touchPos);
        }

        /// <summary>
        /// Press phase: clears the previous state, marks any top button hit and speaks it, then
        /// routes the touch to the keypad or text keyboard. Top-row events fire only later, in
        /// TouchConfirmed.
        /// </summary>
        public void TouchPressed(Vector2 touch)
        {
            DeselectButtons();
            
            //green button start call
            // Don't allow pressing keypad buttons while Big Keyboard is displayed
            if (Engine.SelectedTextKeyboard != Engine.TextKeyboardType.JapanMultitapKeyboard || !((JapanMultitapKeyboard)Engine.TextKeyboardObject).IsDisplayedBigCandidates())
            {
                // All three top buttons are hit-tested with txDummyGreen's size at x 2, 108 and
                // 214. Greyed states ignore the touch.
                if (Engine.Sprites.Collides(touch, ref txDummyGreen, new Vector2(2, keyPos))
                    && greenState != GreenStateType.FavsInactive && greenState != GreenStateType.OKInactive)
                {
                    greenPressed = true;
                    if (greenState == GreenStateType.Favs)
                    {
                        TTS.TouchPressed(Engine.Lang.Get("contacts"), true);
                    }
                    else if (greenState == GreenStateType.Green)
                    {
                        TTS.TouchPressed(Engine.Lang.Get("call"), true);
                    }
                    else if (greenState == GreenStateType.OK)
                    {
                        // A small-screen label of "OK" or an empty label is spoken as the
                        // localized top_ok text; any other label is spoken as it is.
                        if (Container.SelectedSmall.OKButtonLabel == "OK" || Container.SelectedSmall.OKButtonLabel == "")
                        {
                            TTS.TouchPressed(Engine.Lang.Get("top_ok"), true);
                        }
                        else
                        {
                            TTS.TouchPressed(Container.SelectedSmall.OKButtonLabel, true);
                        }
                    }
                }

                //menu back
                if (Engine.Sprites.Collides(touch, ref txDummyGreen, new Vector2(108, keyPos)))
                {
                    menuPressed = true;
                    if (menuState == MenuStateType.Menu)
                    {
                        TTS.TouchPressed(Engine.Lang.Get("menu"), true);
                    }
                    else if (menuState == MenuStateType.Back)
                    {
                        // Back announces the screen it returns to, looked up first among big
                        // screens and then among small screens. A null or unknown ID is spoken as
                        // home.
                        string lastScreenId = Container.PeekLastLastScreenID();
                        if (lastScreenId == null)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("home"), true);
                        }
                        else if (Container.BigScreens.ContainsKey(lastScreenId))
                        {
                            TTS.TouchPressed("" + Engine.Lang.Get("back_to") + " " + Container.BigScreens[lastScreenId].Title, true);
                        }
                        else if (Container.SmallScreens.ContainsKey(lastScreenId))
                        {
                            TTS.TouchPressed("" + Engine.Lang.Get("back_to") + " " + Container.SmallScreens[lastScreenId].Title, true);
                        }
                        else
                        {
                            TTS.TouchPressed(Engine.Lang.Get("home"), true);
                        }
                    }
                    else if (menuState == MenuStateType.BackSpace)
                    {
                        // BackSpace starts hold-to-delete at press time and speaks an empty
                        // string.
                        StartAutopressRedButton();
                        TTS.TouchPressed("", true);
                    }
                    else if (menuState == MenuStateType.Keypad)
                    {
                        TTS.TouchPressed(Engine.Lang.Get("dial_a_number"), true);
                    }
                }

                //home open menudirect
                if (Engine.Sprites.Collides(touch, ref txDummyGreen, new Vector2(214, keyPos))
                    && redState != RedStateType.HomeButtonInactive)
                {
                    redPressed = true;
                    // The fast-access announcement is used only when the home view is already
                    // shown: the MenuDirect big screen fully visible, or the default small screen
                    // on a Keypad main screen. Otherwise the button is announced as home.
                    bool isMenuDirectOpenButExpandedScreenIsVisible = Engine.MainScreen == Engine.MainScreenType.MenuDirect
                        && Container.SelectedBig.ID == Container.GetID(Container.Type.MenuDirect)
                        && Container.anim.State == Animator.StateType.BigScreen;
                    bool isDefaultScreenOpenAndMenuIsClosed = Engine.MainScreen == Engine.MainScreenType.Keypad
                        && Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDefault)
                        && Container.anim.State == Animator.StateType.SmallScreen;
                    if (isMenuDirectOpenButExpandedScreenIsVisible || isDefaultScreenOpenAndMenuIsClosed)
                    {
                        //S.O.S. or App
                        if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.SystemApp)
                        {
                            string packageName = Engine.InactiveHome_PackageName;
                            AppsAdapter.AppInfo appInfo = Container.AppsAdapter.GetAppInfoFromPackageName(packageName);
                            if (appInfo != null)
                            {
                                // The app name goes through Engine.Lang.Get, and an unmatched
                                // package is announced as home.
                                TTS.TouchPressed(Engine.Lang.Get(appInfo.AppName), true);
                            }
                            else
                            {
                                TTS.TouchPressed(Engine.Lang.Get("home"), true);
                            }
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.HideApp)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("hide_app_button"), true);
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.Inactive)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("sos"), true);
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.AddContact)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("add_contact_new"), true);
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.Alarm)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("alarm"), true);
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.Apps)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("apps"), true);
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.Calls)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("calls"), true);
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.Camera)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("camera"), true);
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.Flashlight)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("flashlight"), true);
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.Gallery)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("gallery"), true);
                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.NewMessage)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("new_message"), true);

                        }
                        else if (Engine.InactiveHomeButton == Engine.FastAccessButtonType.ReceivedMessages)
                        {
                            TTS.TouchPressed(Engine.Lang.Get("received_messages"), true);
                        }
                    }
                    else
                    {
                        TTS.TouchPressed(Engine.Lang.Get("home"), true);
                    }
                }
            }
            //keypad buttons
            if (Container.SelectedSmall.KeypadType == Screen.KeyType.NumericKeypad)
            {
                TouchPressedOnNumericKeyboard(touch);
            }
            else
            {
                if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.MultitapABC)
                {
                    TouchPressedOnABCKeyboard(touch);
                    // Outside VR mode a key is confirmed at press time; in VR mode TouchConfirmed
                    // does it instead.
                    if (!Engine.IsVRmode)
                    {
                        TouchConfirmedOnABCKeyboard(touch);
                    }
                }
                else if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.StandardPortraitQwerty)
                {
                    var keyboard = (PortraitQwertyKeyboard)Engine.TextKeyboardObject;
                    keyboard.TouchPressed(touch);
                    if (!Engine.IsVRmode)
                    {
                        keyboard.TouchConfirmed(touch);
                    }
                }
                else if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard && Container.anim.State == Animator.StateType.SmallScreen)
                {
                    JapanMultitapKeyboard keyboard = (JapanMultitapKeyboard)Engine.TextKeyboardObject;
                    keyboard.TouchPressed(touch);
                    if (!Engine.IsVRmode)
                    {
                        keyboard.TouchConfirmed(touch);
                    }
                }
            }
        }

        /// <summary>
        /// Only the Japan multitap keyboard tracks moves, and only on a settled small screen
        /// outside VR mode.
        /// </summary>
        public void TouchMoved(Vector2 touch)
        {
            if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard && Container.anim.State == Animator.StateType.SmallScreen)
            {
                JapanMultitapKeyboard keyboard = (JapanMultitapKeyboard)Engine.TextKeyboardObject;
                if (!Engine.IsVRmode)
                {
                    keyboard.TouchMoved(touch);
                }
            }
        }

        /// <summary>
        /// Forwards releases to the Japan keyboard on write-text screens and to the landscape
        /// keyboard. The two checks run independently, so both can receive the same touch.
        /// </summary>
        public void TouchReleased(Vector2 touch)
        {
            if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard && Container.anim.State == Animator.StateType.SmallScreen)
            {
                if (Container.SelectedSmall is GenericWriteTextScreen)
                {
                    JapanMultitapKeyboard keyboard = (JapanMultitapKeyboard)Engine.TextKeyboardObject;
                    keyboard.TouchReleased(touch);
                }
            }

            if (Container.IsLandscapeKeyboardDisplayed())
            {
                Container.LandKeyboard.TouchReleased(touch);
            }
        }

        /// <summary>
        /// Records the touched cell and speaks it. Actual input waits for
        /// TouchConfirmedOnNumericKeyboard.
        /// </summary>
        private void TouchPressedOnNumericKeyboard(Vector2 touch)
        {
            bool pressed;
            PressedPoint = GetPressedPointOnKeypad(touch, out pressed);
            if (pressed)
            {
                Point sosIndex = GetSOSButtonIndex();
                bool isValidNumber = Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDialNumber) && Container.SelectedSmall.Input_IsEmpty();
                if (PressedPoint != sosIndex)
                {
                    // Cell to key number: (1,2) gives 1 + 6 + 1 = 8.
                    int keyID = PressedPoint.X + PressedPoint.Y * 3 + 1;
                    TTS.TouchPressed(Engine.NumKeyboardObject.GetGroupKeyIDLabel(keyID), true); //number played on press, Number.KeyID == key 1,2,3,etc
                    sosPressed = false;
                }
                else if (Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDefault) || isValidNumber)
                {
                    // The SOS cell is spoken only where it is active. The label follows
                    // Engine.FastAccessButton and stays sos for types not listed, such as
                    // Inactive, HideApp or SystemApp.
                    string sosLabel = Engine.Lang.Get("sos");
                    if (Engine.FastAccessButton == Engine.FastAccessButtonType.NewMessage)
                        sosLabel = Engine.Lang.Get("new_message");
                    else if (Engine.FastAccessButton == Engine.FastAccessButtonType.ReceivedMessages)
                        sosLabel = Engine.Lang.Get("received_messages_long");
                    else if (Engine.FastAccessButton == Engine.FastAccessButtonType.AddContact)
                        sosLabel = Engine.Lang.Get("add_contact_new");
                    else if (Engine.FastAccessButton == Engine.FastAccessButtonType.Calls)
                        sosLabel = Engine.Lang.Get("calls");
                    else if (Engine.FastAccessButton == Engine.FastAccessButtonType.Camera)
                        sosLabel = Engine.Lang.Get("camera");
                    else if (Engine.FastAccessButton == Engine.FastAccessButtonType.Gallery)
                        sosLabel = Engine.Lang.Get("gallery");
                    else if (Engine.FastAccessButton == Engine.FastAccessButtonType.Alarm)
                        sosLabel = Engine.Lang.Get("alarm");
                    else if (Engine.FastAccessButton == Engine.FastAccessButtonType.Flashlight)
                        sosLabel = Engine.Lang.Get("flashlight");
                    else if (Engine.FastAccessButton == Engine.FastAccessButtonType.Apps)
                        sosLabel = Engine.Lang.Get("apps");
                    else if (Engine.FastAccessButton == Engine.FastAccessButtonType.VRMode)
                        sosLabel = Engine.Lang.Get("vr_mode");
                    TTS.TouchPressed(sosLabel, true);
                    sosPressed = true;
                }
            }
            else
            {
                // Missing the grid clears the highlight and notifies the numeric keyboard.
                PressedPoint = new Point(-1, -1);
                Engine.NumKeyboardObject.PressedOutsideKeyboard();
            }
        }
        /// <summary>
        /// ABC multitap press: speaks the key's last letter label. Two keys are suppressed on the
        /// numeric alarm screen, and those clear the highlight instead.
        /// </summary>
        private void TouchPressedOnABCKeyboard(Vector2 touch)
        {
            bool pressed;
            PressedPoint = GetPressedPointOnKeypad(touch, out pressed);
            if (pressed)
            {
                int keyID = PressedPoint.X + PressedPoint.Y * 3 + 1;
                string label = Engine.TextKeyboardObject.GetLastLetterLabel(keyID);
                // Ak sme na obrazovke na casovac odpiam meldlu - preskocime ju lebo sa nacitava pri dalsom volani a sproti zmaze ostatne znaky
                // Nenacitavame rovno obrazovku do ktorej sme prisli odkial bolo skocene kvoli tomu ze potrebujeme vediet vratit sa o krok spat
                if ((Engine.TextKeyboardObject is ABCMultitapKeyboard) && ((ABCMultitapKeyboard)Engine.TextKeyboardObject).IsNumericAlarmScreen && keyID == 12)
                {
                    PressedPoint = new Point(-1, -1); // Aby sa nepodsvietilo
                    return;
                }
                // Ak sme na obrazovke priamej volby kontaktu necitame - pointid je 10
                if ((Engine.TextKeyboardObject is ABCMultitapKeyboard) && ((ABCMultitapKeyboard)Engine.TextKeyboardObject).IsNumericAlarmScreen  
                    && Container.SelectedSmall is GenericPlainNumberScreen
                    && !((GenericPlainNumberScreen)Container.SelectedSmall).ShowMinusButton && keyID == 10)
                {
                    PressedPoint = new Point(-1, -1); // Aby sa nepodsvietilo
                    return;
                }
                TTS.TouchPressed(label, false);
            }
            else
            {
                PressedPoint = new Point(-1, -1);
                Engine.TextKeyboardObject.PressedOutsideKeyboard();
            }
        }
        /// <summary>
        /// Release phase: each top event fires only if the release is still over the button flagged
        /// at press time. Keypad confirmation follows, and DeselectButtons always ends the touch.
        /// </summary>
        public void TouchConfirmed(Vector2 touch)
        {
            if (Engine.Sprites.Collides(touch, ref txDummyGreen, new Vector2(2, keyPos)) && greenPressed)
            {
                GreenPressed();
            }
            if (Engine.Sprites.Collides(touch, ref txDummyGreen, new Vector2(108, keyPos)) && menuPressed)
            {
                // PressKey is called before the menu event is raised.
                Container.PressKey();

                MenuPressed(false); //null each screen, different results, same trigger

            }
            if (Engine.Sprites.Collides(touch, ref txDummyGreen, new Vector2(214, keyPos)) && redPressed)
            {
                // In fast-access mode the red release raises RedFastAccessPressed instead of
                // RedPressed.
                if (redState == RedStateType.FastAccess)
                    RedFastAccessPressed(); //S.O.S. Button
                else
                    RedPressed();
            }

            if (Container.SelectedSmall.KeypadType == Screen.KeyType.NumericKeypad)
                TouchConfirmedOnNumericKeyboard(touch);
            else
            {
                if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.MultitapABC)
                {
                    // VR mode confirms here because TouchPressed skipped it; the release step
                    // always follows.
                    if(Engine.IsVRmode)
                        TouchConfirmedOnABCKeyboard(touch);
                    TouchReleasedOnABCKeyboard(touch);
                }
                else if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.StandardPortraitQwerty)
                {
                    var keyboard = (PortraitQwertyKeyboard)Engine.TextKeyboardObject;
                    if (Engine.IsVRmode)
                        keyboard.TouchConfirmed(touch);
                    keyboard.TouchReleased(touch);
                }
                else if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard && Container.anim.State == Animator.StateType.SmallScreen)
                {
                    var keyboard = (JapanMultitapKeyboard)Engine.TextKeyboardObject;
                    if (Engine.IsVRmode)
                        keyboard.TouchConfirmed(touch);
                }
            }
            DeselectButtons();
        }

        /// <summary>
        /// Stops TTS press feedback and lets the QWERTY or Japan text keyboards drop their pressed
        /// state. Numeric screens only stop TTS.
        /// </summary>
        public void DeactivateButtons()
        {
            TTS.TouchDeactivated();
            if (Container.SelectedSmall.KeypadType != Screen.KeyType.NumericKeypad)
            {
                if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.StandardPortraitQwerty)
                {
                    ((PortraitQwertyKeyboard)Engine.TextKeyboardObject).TouchDeactivated();
                }
                else if (Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard)
                {
                    ((JapanMultitapKeyboard)Engine.TextKeyboardObject).TouchDeactivated();
                }
            }
        }

        /// <summary>
        /// Commits a numeric key only if release and press hit the same cell, then plays its sound,
        /// vibrates and triggers the highlight. The SOS cell raises SosPressed under the same
        /// active-screen rule used for drawing.
        /// </summary>
        private void TouchConfirmedOnNumericKeyboard(Vector2 touch)
        {
            bool pressed;
            Point newPressedPoint = GetPressedPointOnKeypad(touch, out pressed);
            if (pressed)
            {
                Point sosIndex = GetSOSButtonIndex();
                if (PressedPoint != sosIndex)
                {
                    if (newPressedPoint == PressedPoint) // == presed on same button on move
                    {
                        NumberPressed(PressedPoint);
                        Container.SoundManager.PlayKeypadSound(PressedPoint.X, PressedPoint.Y);
                        VibrateController.Default.Start();
                        Engine.NumKeyboardObject.ReleasedKey(); //play highlight animation
                    }
                }
                else
                {
                    bool isValidNumber = Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDialNumber) && Container.SelectedSmall.Input_IsEmpty();
                    if ((Container.SelectedSmall.ID == Container.GetID(Container.Type.SmallDefault) || isValidNumber) && newPressedPoint == sosIndex)
                    {
                        SosPressed();
                        Container.PressKey();
                        Engine.NumKeyboardObject.ReleasedKey(); //play highlight animation;
                    }
                }
            }
            // Press state is always cleared, even when nothing was hit.
            sosPressed = false;
            PressedPoint = new Point(-1, -1);
        }
        /// <summary>
        /// Commits the ABC multitap key when release and press land on the same cell, passing its
        /// key number to the keyboard.
        /// </summary>
        private void TouchConfirmedOnABCKeyboard(Vector2 touch)
        {
            bool pressed;

            Point newPressedPoint = GetPressedPointOnKeypad(touch, out pressed);
            if (pressed)
            {
                if (newPressedPoint == PressedPoint)
                {
                    int keyID = PressedPoint.X + PressedPoint.Y * 3 + 1;
                    ((ABCMultitapKeyboard)Engine.TextKeyboardObject).PressedKeyID(keyID);
                    Container.PressKey();
                }
            }
        }

        /// <summary>
        /// Tells the keyboard the key was released and drops the highlight.
        /// </summary>
        private void TouchReleasedOnABCKeyboard(Vector2 touch)
        {
            if (Engine.TextKeyboardObject != null)
            {
                Engine.TextKeyboardObject.ReleasedKey();
            }
            PressedPoint = new Point(-1, -1);
        }

        /// <summary>
        /// Maps a touch to a grid cell by scanning columns, then rows, and returning the first cell
        /// whose button sprite contains the touch. pressed is true only then; no hit returns
        /// (-1,-1).
        /// </summary>
        private Point GetPressedPointOnKeypad(Vector2 touch, out bool pressed)
        {
            pressed = false;
            Vector2 startPos = new Vector2(2, keyPos + 61 + 2);
            int butWidth = 106;
            int butHeight = 63;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    Vector2 pos = new Vector2(i * butWidth, j * butHeight);
                    // The edge check divides the touch by Engine.Scale to get base coordinates. A
                    // touch at or below keyPos within 3 px of either side (x at most 3 or at least
                    // 317) returns (0,0) with pressed false, which the callers treat as a miss.
                    Vector2 keypadTouch = touch / Engine.Scale;
                    if (keypadTouch.Y >= keyPos)
                    {
                        int margin = 3;
                        if (keypadTouch.X > 0 + margin && keypadTouch.X < 320 - margin)
                        {
                        }
                        else
                        {
                            return new Point();
                        }
                    }
                    // Collision is tested with the unscaled touch.
                    if (Engine.Sprites.Collides(touch, ref txButton, startPos + pos))
                    {
                        pressed = true;
                        return new Point(i, j);
                    }
                }
            }
            return new Point(-1, -1);
        }

        /// <summary>
        /// Clears any running repeat and restarts it only when the displayed screen has text to
        /// remove.
        /// </summary>
        public void StartAutopressRedButton()
        {
            autoPress = false;
            if(CanRemoveTextOnDisplayedScreen())
            {
                StartRemoving();
            }
        }

        /// <summary>
        /// True when the settled small screen has deletable input, or when the landscape keyboard
        /// is up and the big screen has input. Small screens are checked first.
        /// </summary>
        private bool CanRemoveTextOnDisplayedScreen()
        {
            if(Container.anim.State == Animator.StateType.SmallScreen && Container.SelectedSmall.CanDeleteChars && !Container.SelectedSmall.Input_IsEmpty())
                return true; //Small part contains some text and can be edited, remove text from small part
            else if (Container.IsLandscapeKeyboardDisplayed() && !Container.SelectedBig.Input_IsEmpty())
                return true; //Big part contains some text, remove text from big part(Cas na dobiti, Kurz, etc.)
            // Poznamka: Text sa z malych obrazoviek maze vzdy bez ohladu na to kde ide, kedze pri obrazovkach ako Cas na dobijci nemat ten efekt sa neda vratit (kvoli odstranovaniu vsetkeho na small obrazovkach aby zostal druhy cerveny)

            return false;
        }

        /// <summary>
        /// Restarts the timing with the long first delay and requests a new update and draw.
        /// </summary>
        private void StartRemoving()
        {
            autoPress = true;
            waitTime = 0;
            maxWaitTime = LONG_WAIT;
            Engine.RefreshUpdate = true;
            Engine.RefreshDraw = true;
        }
    }
}
