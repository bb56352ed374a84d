/*
 * Draws and handles touches for the animated banner at the top of a 320-unit-wide screen layout: a
 * title or clock, plus up to three pictogram buttons (two on the right, one on the left) chosen by
 * the selected screen's TopButton, TopButton2 and TopButtonLeft. LoadContent must run before any
 * drawing, because every texture lives in static fields shared by all instances. Update recomputes
 * all positions from the slide-in coefficient each frame, so it must run before Draw or any touch
 * handling. A touch goes through TouchPressed, which marks a held button and speaks its name, then
 * TouchConfirmed, which runs the screen's action only if the release is still over that button. On
 * a menu-direct screen the title area instead shows signal, battery and a clock, each of which can
 * be read aloud.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RalreNor.Helpers;

using FontHelpers = RalreNor.Helpers.FontHelpers;
namespace RalreNor.Screens.Components
{
    public class TopBanner
    {
        /// <summary>
        /// The textures are static, so a LoadContent call on any instance replaces them for every
        /// instance.
        /// </summary>
        private static Texture2D txTopBanner;
        private static Texture2D txBackBtn;

        /// <summary>
        /// Normal-state icons, picked by DrawBtnContent when a button is not held; the OK type uses
        /// a text label instead of txOK.
        /// </summary>
        private static Texture2D txAdd;
        private static Texture2D txEdit;
        private static Texture2D txEditOne;
        private static Texture2D txRemove;
        private static Texture2D txSearch;
        private static Texture2D txFavorite;
        private static Texture2D txUnfavorite;
        private static Texture2D txSettings;
        private static Texture2D txOK;
        private static Texture2D txSave;


        /// <summary>
        /// Held-state variants load the same asset names again with an extra true argument;
        /// DrawBtnBackground and DrawBtnContent swap to them while the matching pressed flag is
        /// set.
        /// </summary>
        private static Texture2D txBackBtn2;

        private static Texture2D txAdd2;
        private static Texture2D txEdit2;
        private static Texture2D txEditOne2;
        private static Texture2D txRemove2;
        private static Texture2D txSearch2;
        private static Texture2D txFavorite2;
        private static Texture2D txUnfavorite2;
        private static Texture2D txSettings2;
        private static Texture2D txOK2;
        private static Texture2D txSave2;


        /// <summary>
        /// Per-instance layout, rebuilt on every Update from the slide-in coefficient; touch hit
        /// tests and drawing both read these.
        /// </summary>
        Vector2 panelPos;
        Vector2 titlePos;
        Vector2 btn1Pos;
        Vector2 btn2Pos;
        Vector2 btnLeftPos;
        /// <summary>
        /// Stores bigCoef from Update; the Draw paths below take their alpha from parameters
        /// instead.
        /// </summary>
        float alpha;
        /// <summary>
        /// pressed1, pressed2 and pressed3 belong to the TopButton, TopButton2 and TopButtonLeft
        /// slots; they are set on touch-down and cleared on release or by DeactivateButtons.
        /// </summary>
        bool pressed1;
        bool pressed2;
        bool pressed3;

        /// <summary>
        /// Status icons for the menu-direct variant, loaded by LoadContent_MenuDirect.
        /// </summary>
        private static Texture2D txSignal;
        private static Texture2D txSignalWeak;
        private static Texture2D txNoSignal;
        private static Texture2D txBatteryFull;
        private static Texture2D txBatteryEmpty;
        private static Texture2D txBatteryPowerFull;
        private static Texture2D txBatteryPowerEmpty;


        /// <summary>
        /// Every texture is loaded here, including the menu-direct set at the end, so this must
        /// finish before any Draw or touch call uses a texture.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            txTopBanner = Engine.Sprites.LoadTexture("top_banner", ref txTopBanner, false);
            txBackBtn = Engine.Sprites.LoadTexture("icons_top\\pozadi", ref txBackBtn, false);

            txAdd = Engine.Sprites.LoadTexture("icons_top\\plus", ref txAdd, false);
            txEdit = Engine.Sprites.LoadTexture("icons_top\\editovat", ref txEdit, false);
            txEditOne = Engine.Sprites.LoadTexture("icons_top\\editovat2", ref txEditOne, false);
            txRemove = Engine.Sprites.LoadTexture("icons_top\\smazat", ref txRemove, false);
            txSearch = Engine.Sprites.LoadTexture("icons_top\\lupa", ref txSearch, false);
            txFavorite = Engine.Sprites.LoadTexture("icons_top\\pic_fav_plus", ref txFavorite, false);
            txUnfavorite = Engine.Sprites.LoadTexture("icons_top\\pic_fav_minus", ref txUnfavorite, false);
            txSettings = Engine.Sprites.LoadTexture("icons_top\\nastaveni", ref txSettings, false);
            txOK = Engine.Sprites.LoadTexture("icons_top\\ok", ref txOK, false);
            txSave = Engine.Sprites.LoadTexture("icons_top\\save", ref txSave, false);


            txBackBtn2 = Engine.Sprites.LoadTexture("icons_top\\pozadi", ref txBackBtn2, false, true);

            txAdd2 = Engine.Sprites.LoadTexture("icons_top\\plus", ref txAdd2, false, true);
            txEdit2 = Engine.Sprites.LoadTexture("icons_top\\editovat", ref txEdit2, false, true);
            txEditOne2 = Engine.Sprites.LoadTexture("icons_top\\editovat2", ref txEditOne2, false, true);
            txRemove2 = Engine.Sprites.LoadTexture("icons_top\\smazat", ref txRemove2, false, true);
            txSearch2 = Engine.Sprites.LoadTexture("icons_top\\lupa", ref txSearch2, false, true);
            txFavorite2 = Engine.Sprites.LoadTexture("icons_top\\pic_fav_plus", ref txFavorite2, false, true);
            txUnfavorite2 = Engine.Sprites.LoadTexture("icons_top\\pic_fav_minus", ref txUnfavorite2, false, true);
            txSettings2 = Engine.Sprites.LoadTexture("icons_top\\nastaveni", ref txSettings2, false, true);
            txOK2 = Engine.Sprites.LoadTexture("icons_top\\ok", ref txOK2, false, true);
            txSave2 = Engine.Sprites.LoadTexture("icons_top\\save", ref txSave2, false, true);

            LoadContent_MenuDirect();
        }


        /// <summary>
        /// Maps a button type to the localized phrase spoken on touch; NoButton or an unlisted type
        /// yields an empty string.
        /// </summary>
        private string GetPictogramText(Screen.TopButtonType buttonType)
        {
            if (buttonType == Screen.TopButtonType.Add)
            {
                return Engine.Lang.Get("top_add");
            }
            else if (buttonType == Screen.TopButtonType.EditCheckbox)
            {
                return Engine.Lang.Get("top_edit");
            }
            else if (buttonType == Screen.TopButtonType.EditOne)
            {
                return Engine.Lang.Get("top_edit1");
            }
            else if (buttonType == Screen.TopButtonType.Remove)
            {
                return Engine.Lang.Get("top_remove");
            }
            else if (buttonType == Screen.TopButtonType.Search)
            {
                return Engine.Lang.Get("top_search");
            }
            else if (buttonType == Screen.TopButtonType.Favorite)
            {
                return Engine.Lang.Get("top_favorite");
            }
            else if (buttonType == Screen.TopButtonType.Unfavorite)
            {
                return Engine.Lang.Get("top_unfavorite");
            }
            else if (buttonType == Screen.TopButtonType.Settings)
            {
                return Engine.Lang.Get("top_settings");
            }
            else if (buttonType == Screen.TopButtonType.OK)
            {
                return Engine.Lang.Get("top_ok");
            }
            else if (buttonType == Screen.TopButtonType.Save)
            {
                return Engine.Lang.Get("top_save");
            }

            return "";
        }


        /// <summary>
        /// Reloads only the banner, button background and settings icon through the sprite cache.
        /// </summary>
        public void LoadCachedTextures()
        {
            Engine.Sprites.LoadCachedTexture(ref txTopBanner);
            Engine.Sprites.LoadCachedTexture(ref txBackBtn);

            Engine.Sprites.LoadCachedTexture(ref txSettings);
        }


        /// <summary>
        /// Hit tests all use the button background's bounds at each slot position, so the icon
        /// itself does not define the touch area. A slot whose type is NoButton can never become
        /// pressed.
        /// </summary>
        public void TouchPressed(Vector2 screenTouchPos)
        {
            pressed1 = Engine.Sprites.Collides(screenTouchPos, ref txBackBtn, btn1Pos) && Container.SelectedBig.TopButton != Screen.TopButtonType.NoButton;
            pressed2 = Engine.Sprites.Collides(screenTouchPos, ref txBackBtn, btn2Pos) && Container.SelectedBig.TopButton2 != Screen.TopButtonType.NoButton;
            pressed3 = Engine.Sprites.Collides(screenTouchPos, ref txBackBtn, btnLeftPos) && Container.SelectedBig.TopButtonLeft != Screen.TopButtonType.NoButton;

            if (pressed1)
            {
                AndroidHelpers.Listeners.TTS.TouchPressed(GetPictogramText(Container.SelectedBig.TopButton));
            }
            if (pressed2)
            {
                AndroidHelpers.Listeners.TTS.TouchPressed(GetPictogramText(Container.SelectedBig.TopButton2));
            }
            if (pressed3)
            {
                AndroidHelpers.Listeners.TTS.TouchPressed(GetPictogramText(Container.SelectedBig.TopButtonLeft));
            }
            // The title is read aloud only when no button took the touch and the touch still lands
            // on the banner.
            if (!pressed1 && !pressed2 && !pressed3)
            {
                if (Engine.Sprites.Collides(screenTouchPos, ref txTopBanner, panelPos))
                {
                    AndroidHelpers.Listeners.TTS.TouchPressed(Container.SelectedBig.Title, false);
                }
            }

            // Uses the same condition DrawMainContent uses to show the clock, so touch targets
            // exist only while the status row is on screen.
            if (Container.GetTypeFromScreenID(Container.SelectedBig.ID) == Container.Type.MenuDirect
                && Engine.MainScreen == Engine.MainScreenType.MenuDirect)
            {
                TouchPressed_MenuDirect(screenTouchPos);
            }

        }


        /// <summary>
        /// The release position is tested again in TestButtonPressed, so lifting the finger off a
        /// held button cancels it. The flags are cleared afterwards whether or not an action ran.
        /// </summary>
        public void TouchConfirmed(Vector2 screenTouchPos)
        {
            if (pressed1)
            {
                TestButtonPressed(screenTouchPos, Container.SelectedBig.TopButton, btn1Pos);
            }
            if (pressed2)
            {
                TestButtonPressed(screenTouchPos, Container.SelectedBig.TopButton2, btn2Pos);
            }
            if (pressed3)
            {
                TestButtonPressed(screenTouchPos, Container.SelectedBig.TopButtonLeft, btnLeftPos);
            }

            DeactivateButtons();
        }


        public void DeactivateButtons()
        {
            pressed1 = false;
            pressed2 = false;
            pressed3 = false;
        }


        /// <summary>
        /// animCoef slides the banner in. At 0 the panel sits at y = -63 + 2 = -61, which is
        /// hidden; at 1 it sits at y = 2. Buttons move with it vertically.
        /// </summary>
        public void Update(GameTime gameTime, float animCoef, float bigCoef)
        {
            float realHeight = 63.0f; //skutečná velikost je 65 px s černým okrajem

            panelPos = new Vector2(0.0f, -realHeight + realHeight * animCoef) + Vector2.One * 2.0f;
            titlePos = new Vector2(12.0f, 9.0f) + panelPos;
            alpha = bigCoef;

            // The right button is 63 wide, so it sits flush with the 320-unit edge at x = 257. The
            // second button is 67 further left, at x = 190.
            btn1Pos = new Vector2(320 - 63, panelPos.Y);
            btn2Pos = btn1Pos - new Vector2(67.0f, 0.0f);

            btnLeftPos = new Vector2(2.0f, panelPos.Y);
        }


        /// <summary>
        /// Runs the action for the button type on the selected screen. It fires only if the touch
        /// still collides with the slot. Both edit types share PressedEditButton.
        /// </summary>
        private void TestButtonPressed(Vector2 screenTouchPos, Screen.TopButtonType buttonType, Vector2 btnPos)
        {
            Screen scr = Container.SelectedBig;

            if (buttonType == Screen.TopButtonType.NoButton)
            {
                return;
            }


            if (Engine.Sprites.Collides(screenTouchPos, ref txBackBtn, btnPos))
            {
                if (buttonType == Screen.TopButtonType.Add)
                {
                    scr.PressedAddButton();
                }
                else if (buttonType == Screen.TopButtonType.EditCheckbox || buttonType == Screen.TopButtonType.EditOne)
                {
                    scr.PressedEditButton();
                }
                else if (buttonType == Screen.TopButtonType.Remove)
                {
                    scr.PressedRemoveButton();
                }
                else if (buttonType == Screen.TopButtonType.Search)
                {
                    scr.PressedSearchButton();
                }
                else if (buttonType == Screen.TopButtonType.Favorite)
                {
                    scr.PressedFavoriteButton();
                }
                else if (buttonType == Screen.TopButtonType.Unfavorite)
                {
                    scr.PressedUnfavoriteButton();
                }
                else if (buttonType == Screen.TopButtonType.Settings)
                {
                    scr.PressedSettingsButton();
                }
                else if (buttonType == Screen.TopButtonType.OK)
                {
                    scr.PressedOKButton();
                }
                else if (buttonType == Screen.TopButtonType.Save)
                {
                    scr.PressedSaveButton();
                }
            }
        }


        /// <summary>
        /// Draws in a fixed layer order: cleared backdrop, banner, title, button backgrounds, then
        /// icons on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, ref Texture2D txBackground)
        {
            DrawBackground(spriteBatch, 1.0f);
            DrawMainContent(spriteBatch, ref txBackground, Container.SelectedBig, 1.0f);

            DrawBtnBackground(spriteBatch, 1.0f, Container.SelectedBig.TopButton, btn1Pos, pressed1);
            DrawBtnBackground(spriteBatch, 1.0f, Container.SelectedBig.TopButton2, btn2Pos, pressed2);
            DrawBtnBackground(spriteBatch, 1.0f, Container.SelectedBig.TopButtonLeft, btnLeftPos, pressed3);

            DrawButtonsContent(spriteBatch, Container.SelectedBig, 1.0f);
        }


        /// <summary>
        /// Crossfades between two screens. The backdrop fades only if the title's presence changes,
        /// and titles and icons of both screens are drawn with their own alphas. The pressed flags
        /// apply to both screens.
        /// </summary>
        public void DrawBothScreens(SpriteBatch spriteBatch, ref Texture2D txBackground, Screen lastScr, Screen newScr, float lastAlpha, float newAlpha)
        {
            DrawBackground(spriteBatch, GetFadeBackgroundAlpha(lastScr, newScr, lastAlpha, newAlpha));

            DrawMainContent(spriteBatch, ref txBackground, lastScr, lastAlpha);
            DrawMainContent(spriteBatch, ref txBackground, newScr, newAlpha);

            DrawEachButtonBackground(spriteBatch, lastAlpha, newAlpha, lastScr.TopButton, newScr.TopButton, btn1Pos, pressed1);
            DrawEachButtonBackground(spriteBatch, lastAlpha, newAlpha, lastScr.TopButton2, newScr.TopButton2, btn2Pos, pressed2);
            DrawEachButtonBackground(spriteBatch, lastAlpha, newAlpha, lastScr.TopButtonLeft, newScr.TopButtonLeft, btnLeftPos, pressed3);


            DrawButtonsContent(spriteBatch, lastScr, lastAlpha);
            DrawButtonsContent(spriteBatch, newScr, newAlpha);
        }


        /// <summary>
        /// Title emptiness decides the backdrop alpha. Both titled keeps it at 1, both empty gives
        /// 0, losing the title follows lastAlpha, and gaining a title follows newAlpha.
        /// </summary>
        private float GetFadeBackgroundAlpha(Screen lastScr, Screen newScr, float lastAlpha, float newAlpha)
        {
            if (lastScr.Title != "" && newScr.Title != "") //nemizí
            {
                return 1;
            }
            else if (lastScr.Title == "" && newScr.Title == "") //jinak nic nevidět
            {
                return 0;
            }
            else if (lastScr.Title != "" && newScr.Title == "") //mizet
            {
                return lastAlpha;
            }
            else//objevovat
            {
                return newAlpha;
            }
        }


        /// <summary>
        /// If both screens have a button in this slot, the background is drawn once at full alpha.
        /// This avoids stacking two part-transparent copies that would dim it mid-fade. Otherwise
        /// each side fades with its own alpha, and a NoButton side draws nothing.
        /// </summary>
        private void DrawEachButtonBackground(SpriteBatch spriteBatch, float lastAlpha, float newAlpha, Screen.TopButtonType lastButtonType, Screen.TopButtonType newButtonType, Vector2 btnPos, bool pressed)
        {
            if (lastButtonType != Screen.TopButtonType.NoButton && newButtonType != Screen.TopButtonType.NoButton)
            {
                DrawBtnBackground(spriteBatch, 1.0f, lastButtonType, btnPos, pressed);
            }
            else
            {
                DrawBtnBackground(spriteBatch, lastAlpha, lastButtonType, btnPos, pressed);
                DrawBtnBackground(spriteBatch, newAlpha, newButtonType, btnPos, pressed);
            }
        }


        /// <summary>
        /// A held button is drawn 2 units lower. With the custom-background theme it is tinted grey
        /// and its alpha is multiplied by 0.7, so a 0.5 fade becomes 0.35.
        /// </summary>
        private void DrawBtnBackground(SpriteBatch spriteBatch, float alpha, Screen.TopButtonType buttonType, Vector2 btnPos, bool pressed)
        {
            if (pressed)
            {
                btnPos += new Vector2(0.0f, 2.0f);
            }

            float _alpha = 1.0f;
            Color backgroundCOlor = Color.White;
            if (Engine.Theme == Engine.ThemeType.CustomBackground)
            {
                backgroundCOlor = new Color(220, 220, 220);
                _alpha = 0.7f;
            }

            if (buttonType != Screen.TopButtonType.NoButton)
            {
                if (!pressed)
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackBtn, btnPos, alpha * _alpha, 0.0f, Vector2.One, backgroundCOlor);
                }
                else
                {
                    Engine.Sprites.Draw(spriteBatch, ref txBackBtn2, btnPos, alpha * _alpha, 0.0f, Vector2.One, backgroundCOlor);
                }
            }
        }


        private void DrawBackground(SpriteBatch spriteBatch, float hidingAlpha)
        {
            //tohle tu musí být kvůli tomu, aby to přes sebe pěkně plynule zakrývalo, když se otvírá okno

            Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(0, (int)panelPos.Y - 2, 320, 75), hidingAlpha);

            // In contrast mode the banner is drawn slightly see-through, at 0.89 times the fade
            // alpha.
            float alpha = 1.0f;
            if (Engine.ContrastActive)
            {
                alpha = 0.89f;
            }

            Engine.Sprites.Draw(spriteBatch, ref txTopBanner, panelPos, alpha * hidingAlpha);
        }


        /// <summary>
        /// Only one title form is drawn per screen: none for an empty title or when a left button
        /// is present, the status row and clock for menu-direct, or otherwise a left-aligned text
        /// that is fitted to the free width.
        /// </summary>
        private void DrawMainContent(SpriteBatch spriteBatch, ref Texture2D txBackground, Screen scr, float alpha)
        {
            if (scr.Title == "") //prázdné
            {
                //nic
            }
            else if (scr.TopButtonLeft != Screen.TopButtonType.NoButton) //nápis vlevo
            {
                //nic
            }
            else if (Container.GetTypeFromScreenID(scr.ID) == Container.Type.MenuDirect && Engine.MainScreen == Engine.MainScreenType.MenuDirect)
            {
                // titlePos.Y - 11 equals panelPos.Y - 2, which is 0 when the banner is fully in.
                DrawMenuDirectContent(spriteBatch, scr, titlePos.Y - 11, alpha);
            }
            else //normální nápis
            {
                // Width taken by right-side buttons is 61 for the first and 67 more for the
                // second. With both present, maxWidth = 320 - 128 - 19 = 173.
                int hiddenX = 0;
                if (scr.TopButton != Screen.TopButtonType.NoButton)
                {
                    hiddenX = 61;
                }
                if (scr.TopButton2 != Screen.TopButtonType.NoButton)
                {
                    hiddenX += 67;
                }

                float maxWidth = 320 - hiddenX - 19;
                Vector2 largeModePosition = Vector2.Zero;
                // With the large font, the title moves 5 left and gains 5 width. It is never
                // swapped for the smaller font in this mode.
                if (Engine.LargeFontActive)
                {
                    largeModePosition = new Vector2(-5, 0);
                    maxWidth += 5;
                }

                FontHelpers.FontParam fontParam = new FontHelpers.FontParam(FontHelpers.FontHelper.Type.LargeItem);
                // Without the large font, a title whose large-font width reaches maxWidth switches
                // to the small font. It is nudged 5 left and 5 down and gains 5 more width;
                // DrawString still receives maxWidth as a limit.
                if (Engine.Fonts.GetBaseStringSize(fontParam, scr.Title).X >= maxWidth && Engine.LargeFontActive == false)
                {
                    fontParam = new FontHelpers.FontParam(FontHelpers.FontHelper.Type.SmallItem);
                    largeModePosition += new Vector2(-5, 5);
                    maxWidth += 5;
                }

                Engine.Fonts.DrawString(spriteBatch, fontParam, scr.Title, titlePos + largeModePosition, alpha, 0.0f, Engine.GetFontColor(), maxWidth);
            }

        }


        /// <summary>
        /// Icons are drawn for all three slots of one screen at one alpha; NoButton slots are
        /// skipped inside DrawBtnContent.
        /// </summary>
        private void DrawButtonsContent(SpriteBatch spriteBatch, Screen scr, float alpha)
        {
            DrawBtnContent(spriteBatch, alpha, scr.TopButton, btn1Pos, pressed1);
            DrawBtnContent(spriteBatch, alpha, scr.TopButton2, btn2Pos, pressed2);
            DrawBtnContent(spriteBatch, alpha, scr.TopButtonLeft, btnLeftPos, pressed3);
        }


        /// <summary>
        /// Mirrors DrawBtnBackground's 2-unit press offset so icon and background move together.
        /// The held state selects the second texture set.
        /// </summary>
        private void DrawBtnContent(SpriteBatch spriteBatch, float alpha, Screen.TopButtonType buttonType, Vector2 btnPos, bool pressed)
        {
            if (pressed)
            {
                btnPos += new Vector2(0.0f, 2.0f);
            }

            if (buttonType != Screen.TopButtonType.NoButton)
            {
                if (!pressed)
                {
                    if (buttonType == Screen.TopButtonType.Add)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txAdd, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.EditCheckbox)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txEdit, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.EditOne)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txEditOne, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Remove)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txRemove, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Search)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txSearch, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Favorite)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txFavorite, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Unfavorite)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txUnfavorite, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Settings)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txSettings, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.OK)
                    {
                        // OK has no icon and is drawn as a localized text label in the normal font
                        // colour.
                        DrawLabel(spriteBatch, Engine.Lang.Get("ok_big"), btnPos, alpha, Engine.GetFontColor());
                    }
                    else if (buttonType == Screen.TopButtonType.Save)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txSave, btnPos, alpha);
                    }
                }
                else
                {
                    if (buttonType == Screen.TopButtonType.Add)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txAdd2, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.EditCheckbox)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txEdit2, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.EditOne)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txEditOne2, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Remove)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txRemove2, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Search)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txSearch2, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Favorite)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txFavorite2, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Unfavorite)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txUnfavorite2, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.Settings)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txSettings2, btnPos, alpha);
                    }
                    else if (buttonType == Screen.TopButtonType.OK)
                    {
                        // Held OK uses the inverse font colour instead of a second texture.
                        DrawLabel(spriteBatch, Engine.Lang.Get("ok_big"), btnPos, alpha, Engine.GetInverseFontColor());
                    }
                    else if (buttonType == Screen.TopButtonType.Save)
                    {
                        Engine.Sprites.Draw(spriteBatch, ref txSave2, btnPos, alpha);
                    }
                }
            }
        }


        /// <summary>
        /// Centres the label horizontally in the 61×61 button box, 21 below its middle. For a box
        /// at (257, 2) that gives (287.5, 53.5).
        /// </summary>
        private void DrawLabel(SpriteBatch spriteBatch, string label, Vector2 pos, float alpha, Color color)
        {
            if (Engine.LargeFontActive)
            {
                pos.Y += 6; //kvůli většímu antialiasingu se to nemusí přesně trefit
            }

            Rectangle rect = Rect.Get(pos.X, pos.Y, 61, 61);
            Vector2 labelPos = new Vector2(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f + 21);

            Engine.Fonts.DrawStringCenter(spriteBatch, new FontHelpers.FontParam(FontHelpers.FontHelper.Type.SmallItem, false, true, 61), label, labelPos, alpha, 0.0f, color, Vector2.One); 
        }


        //######################################
        //MENU DIRECT
        //######################################

        private void LoadContent_MenuDirect()
        {
            txSignal = Engine.Sprites.LoadTexture("signal", ref txSignal );
            txSignalWeak = Engine.Sprites.LoadTexture("signal-slaby", ref txSignalWeak );
            txNoSignal = Engine.Sprites.LoadTexture("signal-neni2", ref txNoSignal );
            txBatteryFull = Engine.Sprites.LoadTexture("baterka-plna", ref txBatteryFull );
            txBatteryEmpty = Engine.Sprites.LoadTexture("baterka-prazdna", ref txBatteryEmpty );
            txBatteryPowerFull = Engine.Sprites.LoadTexture("baterka-nabijeni2", ref txBatteryPowerFull );
            txBatteryPowerEmpty = Engine.Sprites.LoadTexture("baterka-nabijeni", ref txBatteryPowerEmpty );
        }


        /// <summary>
        /// Hit areas for the status row match the positions DrawSignal and DrawBattery use. The
        /// signal area uses the no-signal texture's bounds and the battery area uses the
        /// empty-battery texture's bounds, whichever icon is actually shown.
        /// </summary>
        private void TouchPressed_MenuDirect(Vector2 screenTouchPos)
        {
            float yIncrement = titlePos.Y - 11;

            //signal
            Vector2 signalPos = new Vector2(6, 2 + yIncrement);
            //baterka
            int bat = (int)(AndroidHelpers.Receivers.BroadReceivers.Battery.Value * 100);
            Vector2 batteryPos = new Vector2(253, 2 + yIncrement);

            if (Engine.Sprites.Collides(screenTouchPos, ref txNoSignal, signalPos))
            {
                bool isActive = AndroidHelpers.SignalHelper.IsActiveSignal();
                int level = AndroidHelpers.SignalHelper.GetSignalLevel();

                if (isActive && level > 0)
                {
                    // The level is spoken as a number only when the signal is active and above
                    // zero; otherwise the "no" phrase follows the label.
                    AndroidHelpers.Listeners.TTS.TouchPressed(Engine.Lang.Get("signal_level") + ": " + AndroidHelpers.SignalHelper.GetSignalLevel());
                }
                else
                {
                    AndroidHelpers.Listeners.TTS.TouchPressed(Engine.Lang.Get("signal_level") + ": " + Engine.Lang.Get("no"));
                }
            }

            if (Engine.Sprites.Collides(screenTouchPos, ref txBatteryEmpty, batteryPos))
            {
                // The percentage is truncated, not rounded, so a battery value of 0.857 is spoken
                // as 85%.
                AndroidHelpers.Listeners.TTS.TouchPressed(Engine.Lang.Get("battery_level") + ": " + bat + "%");
            }

            //Hodiny
            Vector2 doublePos = screenTouchPos / Engine.Scale;
            // The clock area runs from x = 75 to x = 245 (width 170) and is 61 tall. The touch is
            // divided by Engine.Scale before it is compared with these layout units.
            int start = 75;
            Rectangle clockRect = Rect.Get(start, yIncrement, 320 - start * 2, 61);
            if (clockRect.Contains(doublePos))
            {
                AndroidHelpers.Listeners.TTS.TouchPressed(GetCurrentTime());
            }
        }


        /// <summary>
        /// Draws the signal and battery icons, then the current time centred between them. The hour
        /// format selects both the font and the vertical placement.
        /// </summary>
        private void DrawMenuDirectContent(SpriteBatch spriteBatch, Screen scr, float yIncrement, float alpha)
        {
            DrawSignal(spriteBatch, yIncrement, alpha);
            DrawBattery(spriteBatch, yIncrement, alpha);

            string time = GetCurrentTime();

            if (Engine.HourFormat == Engine.HourFormatType.Hour12)
            {
                //18:30 PM //nejvyšší velikost
                FontHelpers.FontParam fontParam = new FontHelpers.FontParam(FontHelpers.FontHelper.Type.LargeItem);
                // Forcing a maximum width of 320 - 128 = 192 keeps the longer 12-hour text, with
                // its AM/PM suffix, clear of the two 64-wide icon areas.
                fontParam.ForceMaxWidth = true;
                fontParam.MaxFontWidth = 320 - 64 - 64;

                Vector2 centerPos = new Vector2(320 / 2, 61 + yIncrement);

                Engine.Fonts.DrawStringCenter(spriteBatch, fontParam, time, centerPos, alpha, 0.0f, Engine.GetFontColor(), Vector2.One);
            }
            else
            {
                //max 18:30 pro srovnání nejvyšší velikost v fontu sadam
                Vector2 centerPos = new Vector2(320 / 2, 95 + yIncrement);
                // Languages flagged as special-character languages push the 24-hour clock 5 units
                // lower.
                if (Engine.Lang.IsSpecialCharacterLanguage(Engine.Lang.GetLoadedLanguage()))
                {
                    centerPos.Y += 5;
                }


                // The huge numeric clock font is drawn scaled to 0.62.
                Engine.Fonts.DrawStringCenter(spriteBatch, new FontHelpers.FontParam(FontHelpers.FontHelper.Type.Numeric_HugeClock), time, centerPos, alpha, 0.0f, Engine.GetFontColor(), new Vector2(0.62f));
            }
        }


        /// <summary>
        /// Draws a base icon (no-signal or weak), then overlays the full-signal texture cropped
        /// from the left. Levels 1, 2 and 3 show 15, 30 and 45 units of width and level 4 shows all
        /// of it. Level 0 or any other value adds no overlay.
        /// </summary>
        private void DrawSignal(SpriteBatch spriteBatch, float yIncrement, float alpha)
        {
            int level = AndroidHelpers.SignalHelper.GetSignalLevel();
            bool isActive = AndroidHelpers.SignalHelper.IsActiveSignal();

            Vector2 signalPos = new Vector2(6, 2 + yIncrement);

            if (!isActive)
            {
                Engine.Sprites.Draw(spriteBatch, ref txNoSignal, signalPos, alpha);
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txSignalWeak, signalPos, alpha);
            }

            if (level == 1)
            {
                Engine.Sprites.Draw(spriteBatch, ref txSignal, signalPos, Rect.Get(0, 0, 15, 61), alpha);
            }
            else if (level == 2)
            {
                Engine.Sprites.Draw(spriteBatch, ref txSignal, signalPos, Rect.Get(0, 0, 30, 61), alpha);
            }
            else if (level == 3)
            {
                Engine.Sprites.Draw(spriteBatch, ref txSignal, signalPos, Rect.Get(0, 0, 45, 61), alpha);
            }
            else if (level == 4)
            {
                Engine.Sprites.Draw(spriteBatch, ref txSignal, signalPos, alpha);
            }
        }


        /// <summary>
        /// Splits the 61×61 battery icon at a row that depends on charge. Rows above the split come
        /// from the empty (or charging-empty) texture and rows below come from the full one.
        /// </summary>
        private void DrawBattery(SpriteBatch spriteBatch, float yIncrement, float alpha)
        {
            float bat = AndroidHelpers.Receivers.BroadReceivers.Battery.Value;
            bool isCharging = AndroidHelpers.Receivers.BroadReceivers.Battery.Charging;

            Vector2 batteryPos = new Vector2(253, 2 + yIncrement);

            ////baterka
            int redHeight = (int)(bat * 35);
            // For a battery value of 0.5, redHeight = 17, so the empty part covers rows 0–33 and
            // the full part covers rows 34–60 (27 rows). At 1.0 the split sits at row 16 and at
            // 0.0 at row 51.
            Rectangle batteryRed = Rect.Get(0, 0, 61, 51 - redHeight);
            Rectangle batteryFill = Rect.Get(0, batteryRed.Height, 61, 61 - batteryRed.Height);

            // Destination rectangles reuse the source offsets, so both parts line up at the same
            // place inside the icon.
            Rectangle destRectRed = Rect.Get(batteryPos.X, batteryPos.Y + batteryRed.Y, batteryRed.Width, batteryRed.Height);
            Rectangle destRectFill = Rect.Get(batteryPos.X, batteryPos.Y + batteryFill.Y, batteryFill.Width, batteryFill.Height);

            if (isCharging)
            {
                Engine.Sprites.Draw(spriteBatch, ref txBatteryPowerEmpty, destRectRed, batteryRed, alpha, 0.0f);
                Engine.Sprites.Draw(spriteBatch, ref txBatteryPowerFull, destRectFill, batteryFill, alpha, 0.0f);
            }
            else
            {
                Engine.Sprites.Draw(spriteBatch, ref txBatteryEmpty, destRectRed, batteryRed, alpha, 0.0f);
                Engine.Sprites.Draw(spriteBatch, ref txBatteryFull, destRectFill, batteryFill, alpha, 0.0f);
            }
        }


        /// <summary>
        /// Converts the current UTC time into the local time zone looked up by its id. The hour
        /// setting chooses the output format.
        /// </summary>
        private string GetCurrentTime()
        {
            DateTime tzTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Local.Id));

            if (Engine.HourFormat == Engine.HourFormatType.Hour12)
            {
                int h = tzTime.Hour;
                // 12-hour conversion: 13 to 23 become 1 to 11, 0 becomes 12, and 12 stays 12. For
                // example, 00:05 gives "12:05" followed by the culture's AM/PM designator.
                if (h > 12)
                {
                    h -= 12;
                }
                if (h == 0)
                {
                    h = 12;
                }

                return h + ":" + tzTime.ToString("mm") + " " + tzTime.ToString("tt");
            }
            else
            {
                // "H:mm" has no leading zero on the hour, so 9:05 stays four characters.
                return tzTime.ToString("H:mm"); //24-hour format
            }
        }

        
    }
}
