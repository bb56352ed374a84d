/*
 * Draws and handles touch for a compact top banner over the currently selected small screen
 * (`Container.SelectedSmall`), with a title, optional right-aligned helper text and up to two
 * action buttons. `LoadContent` fills the static textures and the per-instance layout positions,
 * so it must run before any touch or draw call. `TouchPressed` records which button area was hit
 * and speaks a label. `TouchConfirmed` re-checks the release point and calls the matching
 * `Screen.Pressed*Button` method, then clears the pressed flags. `Draw` renders one screen with
 * the alpha stored by `Update`, while `DrawBothScreens` overlays an outgoing and an incoming
 * screen during a transition.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.Helpers;

namespace RalreNor.Screens.Components
{
    public class SmallTopBanner
    {
        // State variables
        static Texture2D txTopBanner, txBackBtn, txBackIcon2, txSave, txMic, txContact;
        static Texture2D txBackBtn2, txSave2, txMic2, txContact2;

        /// <summary>
        /// Set in `TouchPressed`, read by `TouchConfirmed` and by drawing, where they shift the
        /// button down 2 px and swap in the pressed textures; cleared by `DeactivateButtons`.
        /// </summary>
        bool pressed1 = false;
        bool pressed2 = false;

        Vector2 panelPos, titlePos, btn1Pos, btn2Pos;
        float alpha;
        /// <summary>
        /// Alpha for the single-screen `Draw` path, copied each frame from `Update`.
        /// </summary>
        float smallBigAlphaCoef;

        public void LoadContent(ContentManager content)
        {
            txTopBanner = Engine.Sprites.LoadTexture("top_banner_small", ref txTopBanner);
            txBackBtn = Engine.Sprites.LoadTexture("icons_top\\mini_pozadi", ref txBackBtn);
            txBackIcon2 = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi2.2", ref txBackBtn2, true);
            txSave = Engine.Sprites.LoadTexture("icons_top\\mini_save", ref txSave);
            txMic = Engine.Sprites.LoadTexture("icons_top\\mini_mic", ref txMic);
            txContact = Engine.Sprites.LoadTexture("icons_small\\mini_kontakt", ref txContact, true);
            txBackBtn2 = Engine.Sprites.LoadTexture("icons_top\\mini_pozadi", ref txBackBtn2, false, true);
            txSave2 = Engine.Sprites.LoadTexture("icons_top\\mini_save", ref txSave2, false, true);
            txMic2 = Engine.Sprites.LoadTexture("icons_top\\mini_mic", ref txMic2, false, true);
            txContact2 = Engine.Sprites.LoadTexture("icons_small\\mini_kontakt", ref txContact2, true);

            // Layout in a 320-wide space: panel at (2,2) and title at (19,6). Button 1 sits at
            // (272,2), and button 2 is 52 px left of it at (220,2).
            panelPos = Vector2.One * 2.0f;
            titlePos = new Vector2(17, 4) + panelPos;
            btn1Pos = new Vector2(320 - 48, panelPos.Y);
            btn2Pos = btn1Pos - new Vector2(320 - 268, 0);
        }
        /// <summary>
        /// Returns the spoken label for a button kind, or an empty string for any kind not listed
        /// (Contact, NoButton).
        /// </summary>
        string GetPictogramText(Screen.SmallTopButtonType buttonType)
        {
            if (buttonType == Screen.SmallTopButtonType.Save)
                return Engine.Lang.Get("top_save");

            if (buttonType == Screen.SmallTopButtonType.Mic)
                return Engine.Lang.Get("top_mic");
            
            if (buttonType == Screen.SmallTopButtonType.ExpandKeyboard)
                return Engine.Lang.Get("top_show_more_candidates");

            return "";
        }

        /// <summary>
        /// Re-fetches only the banner and back-button textures through the sprite cache; the other
        /// icons are not touched here.
        /// </summary>
        public void LoadCachedTextures()
        {
            Engine.Sprites.LoadCachedTexture(ref txTopBanner);
            Engine.Sprites.LoadCachedTexture(ref txBackBtn);
        }

        public void TouchPressed(Vector2 screenTouchPos)
        {
            // Hit testing uses the `txBackBtn` bounds at each button position, so both buttons
            // share one hit size. A hit on a slot whose type is NoButton does not count.
            pressed1 = (Engine.Sprites.Collides(screenTouchPos, ref txBackBtn, btn1Pos) && Container.SelectedSmall.SmallTopButton != Screen.SmallTopButtonType.NoButton);
            pressed2 = (Engine.Sprites.Collides(screenTouchPos, ref txBackBtn, btn2Pos) && Container.SelectedSmall.SmallTopButton2 != Screen.SmallTopButtonType.NoButton);

            if (pressed1)
                AndroidHelpers.Listeners.TTS.TouchPressed(GetPictogramText(Container.SelectedSmall.SmallTopButton), true);

            if (pressed2)
                AndroidHelpers.Listeners.TTS.TouchPressed(GetPictogramText(Container.SelectedSmall.SmallTopButton2), true);

            // The title is read only when neither button was hit but the touch lands on the
            // banner; the second argument differs from the button calls (`true` vs `false`).
            if (pressed1 == false && pressed2 == false && Engine.Sprites.Collides(screenTouchPos, ref txTopBanner, panelPos))
                AndroidHelpers.Listeners.TTS.TouchPressed(Container.SelectedSmall.Title, false);
        }
        /// <summary>
        /// Acts only on buttons armed in `TouchPressed`, and then on the release position, so
        /// pressing a button and sliding off it triggers nothing. The flags are always cleared
        /// afterwards.
        /// </summary>
        public void TouchConfirmed(Vector2 screenTouchPos)
        {
            if (pressed1)
                TestButtonPressed(screenTouchPos, Container.SelectedSmall.SmallTopButton, btn1Pos);

            if (pressed2)
                TestButtonPressed(screenTouchPos, Container.SelectedSmall.SmallTopButton2, btn2Pos);

            DeactivateButtons();
        }

        public void DeactivateButtons()
        {
            pressed1 = false;
            pressed2 = false;
        }

        /// <summary>
        /// `animCoef` is only stored here; `Draw` applies it to the background, title and both
        /// buttons.
        /// </summary>
        public void Update(GameTime gameTime, float animCoef)
        {
            smallBigAlphaCoef = animCoef;            
        }

        /// <summary>
        /// Looks up the selected screen again at release time and dispatches by type; a type with
        /// no branch (or NoButton) does nothing.
        /// </summary>
        private void TestButtonPressed(Vector2 screenTouchPos, Screen.SmallTopButtonType buttonType, Vector2 btnPos)
        {
            Screen scr = Container.SelectedSmall;

            if (buttonType == Screen.SmallTopButtonType.NoButton)
                return;

            if (Engine.Sprites.Collides(screenTouchPos, ref txBackBtn, btnPos))
            {
                if (buttonType == Screen.SmallTopButtonType.Save)
                    scr.PressedSaveButton();
                else if (buttonType == Screen.SmallTopButtonType.Mic)
                    scr.PressedMicButton();
                else if (buttonType == Screen.SmallTopButtonType.Contact)
                    scr.PressedContactButton();
                else if (buttonType == Screen.SmallTopButtonType.ExpandKeyboard)
                    scr.PressedExpandKeyboardButton();
            }
        }

        /// <summary>
        /// Draw order matters: background, then title and helper text, then button backgrounds,
        /// then icons on top. `txBackground` is not read.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, ref Texture2D txBackground)
        {
            DrawBackground(spriteBatch, smallBigAlphaCoef);
            DrawMainContent(spriteBatch, Container.SelectedSmall, smallBigAlphaCoef);

            DrawBtnBackground(spriteBatch, smallBigAlphaCoef, Container.SelectedSmall.SmallTopButton, Container.SelectedSmall.SmallColor, btn1Pos, pressed1);
            DrawBtnBackground(spriteBatch, smallBigAlphaCoef, Container.SelectedSmall.SmallTopButton2, Container.SelectedSmall.SmallColor2, btn2Pos, pressed2);
            DrawButtonsContent(spriteBatch, Container.SelectedSmall, smallBigAlphaCoef);
        }
        /// <summary>
        /// The banner alpha depends on which screens have titles. If both have no title, nothing is
        /// drawn at all. If only one side has a title, the banner fades with that side's alpha. If
        /// both have titles, it stays at full alpha.
        /// </summary>
        public void DrawBothScreens(SpriteBatch spriteBatch, ref Texture2D txBackground, Screen lastScr, Screen newScr, float lastAlpha, float newAlpha)
        {
            float alpha = 1.0f;

            if (lastScr.Title == "" && newScr.Title == "")
                return;
            else if (lastScr.Title != "" && newScr.Title == "")
                alpha = lastAlpha;
            else if (lastScr.Title == "" && newScr.Title != "")
                alpha = newAlpha;
            else
                alpha = 1;

            DrawBackground(spriteBatch, alpha);
            // Titles and helper texts of both screens are drawn at their own alphas so they
            // cross-fade in place.
            DrawMainContent(spriteBatch, lastScr, lastAlpha);
            DrawMainContent(spriteBatch, newScr, newAlpha);

            DrawEachButtonBackground(
                spriteBatch,
                lastAlpha, newAlpha,
                lastScr.SmallTopButton, newScr.SmallTopButton,
                lastScr.SmallColor, newScr.SmallColor,
                btn1Pos,
                pressed1);

            DrawEachButtonBackground(
                spriteBatch,
                lastAlpha, newAlpha,
                lastScr.SmallTopButton2, newScr.SmallTopButton2,
                lastScr.SmallColor2, newScr.SmallColor2,
                btn2Pos,
                pressed2);

            DrawButtonsContent(spriteBatch, lastScr, lastAlpha);
            DrawButtonsContent(spriteBatch, newScr, newAlpha);
        }
        /// <summary>
        /// If both screens show a button in this slot, the background is drawn once at full alpha
        /// using the outgoing screen's colour, so it does not flicker. Otherwise each side draws at
        /// its own alpha, and a NoButton side draws nothing.
        /// </summary>
        private void DrawEachButtonBackground(SpriteBatch spriteBatch, float lastAlpha, float newAlpha, Screen.SmallTopButtonType lastButtonType, Screen.SmallTopButtonType newButtonType, Screen.SmallTopButtonColorType lastColorType, Screen.SmallTopButtonColorType newColorType, Vector2 btnPos, bool pressed) 
        {
            if (lastButtonType != Screen.SmallTopButtonType.NoButton && newButtonType != Screen.SmallTopButtonType.NoButton)
                DrawBtnBackground(spriteBatch, 1, lastButtonType, lastColorType, btnPos, pressed);
            else
            {
                DrawBtnBackground(spriteBatch, lastAlpha, lastButtonType, lastColorType, btnPos, pressed);
                DrawBtnBackground(spriteBatch, newAlpha, newButtonType, newColorType, btnPos, pressed);
            }
        }
        /// <summary>
        /// A pressed button is drawn 2 px lower and always uses `txBackBtn2`, whatever its colour
        /// type. Unpressed, Blue uses `txBackBtn` and Green uses `txBackIcon2`; any other colour
        /// draws no background.
        /// </summary>
        private void DrawBtnBackground(SpriteBatch spriteBatch, float alpha, Screen.SmallTopButtonType buttonType, Screen.SmallTopButtonColorType colorType, Vector2 btnPos, bool pressed)
        {
            if (pressed)
                btnPos += new Vector2(0, 2);

            float customThemeCoef = 1;

            Color bgBtnColor = Color.White;
            // With a custom background theme, the button is tinted light grey and its alpha is
            // scaled to 70%.
            if (Engine.Theme == Engine.ThemeType.CustomBackground)
            {
                bgBtnColor = new Color(220, 220, 220);
                customThemeCoef = 0.7f;
            }

            if (buttonType != Screen.SmallTopButtonType.NoButton)
            {
                if (pressed == false)
                {
                    if (colorType == Screen.SmallTopButtonColorType.Blue)
                        Engine.Sprites.Draw(spriteBatch, ref txBackBtn, btnPos, alpha * customThemeCoef, 0, Vector2.One, bgBtnColor);
                    else if (colorType == Screen.SmallTopButtonColorType.Green)
                        Engine.Sprites.Draw(spriteBatch, ref txBackIcon2, btnPos, alpha * customThemeCoef, 0, Vector2.One, bgBtnColor);
                } 
                else
                    Engine.Sprites.Draw(spriteBatch, ref txBackBtn2, btnPos, alpha * customThemeCoef, 0, Vector2.One, bgBtnColor);
            }
        }
        /// <summary>
        /// Height is based on the selected screen even during `DrawBothScreens`. The default strip
        /// is 60 px high; on short displays, or when the Japanese contact button is off, it becomes
        /// 41 px for SmallEditAlarm and 54 px for other screens.
        /// </summary>
        private void DrawBackground(SpriteBatch spriteBatch, float alpha)
        {
            Container.Type scrType = Container.GetTypeFromScreenID(Container.SelectedSmall.ID);

            int heightCorrection = 60;

            // Short screen correction or Japanese contact button cut screen correction
            if (Engine.HasSmallHeightDisplay() || Engine.ShowContactButtonOnJapaneseScreen() == false)
            {
                // v malých editech je TOP banner zkrácený, aby viděl uživatel víc položek nez1
                if (scrType == Container.Type.SmallEditAlarm)
                    heightCorrection -= 19;
                else
                    heightCorrection -= 6;
            }

            Container.DrawBackroundOnRectangle(spriteBatch, new Rectangle(0, 0, 320, heightCorrection), alpha, 0);

            // In contrast mode the banner sprite is drawn at 89% of the requested alpha.
            float customThemeCoef = 1;
            if (Engine.ContrastActive)
            {
                customThemeCoef = 0.89f;
            }

            Engine.Sprites.Draw(spriteBatch, ref txTopBanner, panelPos, alpha * customThemeCoef);
        }
        private void DrawMainContent(SpriteBatch spriteBatch, Screen scr, float alpha)
        {
            // small top bar text - it should be placed to the right top corner
            String topBarText = scr.SmallTopBarText;

            Helpers.FontHelpers.FontParam topBarTextFontType = new Helpers.FontHelpers.FontParam(Helpers.FontHelpers.FontHelper.Type.TinyHelperText, false, false);
            Vector2 topBarTextSize = Engine.Fonts.GetBaseStringSize(topBarTextFontType, topBarText);

            // The title's maximum width is 320 minus the space taken by the right-side items and a
            // 15 px margin. Button 1 takes 46 px, button 2 takes 52 px, and the helper text takes
            // its width plus 2. Example: both buttons and 30 px of text give trim 130, so the
            // title is limited to 175 px.
            if (scr.Title != "")
            {
                int trim = 0;
                if (scr.SmallTopButton != Screen.SmallTopButtonType.NoButton)
                    trim = 320 - 274;
                if (scr.SmallTopButton2 != Screen.SmallTopButtonType.NoButton)
                    trim += 320 - 268;

                if (topBarText != "")
                    trim += 2 + (int)topBarTextSize.X;

                float narrow = 320 - trim - 15;

                Vector2 offset = new Vector2(0, 0);
                // The large font shifts the title 5 px up and left and grants 5 px more width to
                // compensate.
                if (Engine.LargeFontActive)
                {
                    offset -= new Vector2(5, 5);
                    narrow += 5;
                }

                // Final title position is `titlePos` moved 6 left and 2 down, i.e. (13,8) before
                // any large-font offset.
                Engine.Fonts.DrawString(spriteBatch, new Helpers.FontHelpers.FontParam(Helpers.FontHelpers.FontHelper.Type.SmallItem, false, false), scr.Title, titlePos - new Vector2(6, -2) + offset, alpha, 0, narrow);
            }
             
            // draw small top bar text - it should be placed to the right top corner
            if (topBarText != "")
            {
                // Text
                Vector2 topBarTextPos = new Vector2(314 - topBarTextSize.X, 5);

                // Offset text to left if there is close button
                if (scr.SmallTopButton != Screen.SmallTopButtonType.NoButton)
                    topBarTextPos.X -= 48;
                // Example: 30 px of text with both buttons starts at X = 314 − 30 − 48 − 52 = 184,
                // just left of the buttons.
                if (scr.SmallTopButton2 != Screen.SmallTopButtonType.NoButton)
                    topBarTextPos.X -= 320 - 268;

                Engine.Fonts.DrawString(spriteBatch, topBarTextFontType, topBarText, topBarTextPos, alpha, 0, Engine.GetGrayFontColor());
            }
        }
        /// <summary>
        /// Icons use the instance's pressed flags for both screens, so a pressed state shows on the
        /// outgoing and incoming icons alike.
        /// </summary>
        private void DrawButtonsContent(SpriteBatch spriteBatch, Screen scr, float alpha)
        {
            DrawBtnContent(spriteBatch, alpha, scr.SmallTopButton, btn1Pos, pressed1);
            DrawBtnContent(spriteBatch, alpha, scr.SmallTopButton2, btn2Pos, pressed2);
        }
        /// <summary>
        /// Uses the same 2 px press shift as `DrawBtnBackground`, so the icon stays aligned with
        /// its background. Pressed icons use the second texture set, and the contact and arrow
        /// glyph switch to the inverse font colour.
        /// </summary>
        private void DrawBtnContent(SpriteBatch spriteBatch, float alpha, Screen.SmallTopButtonType buttonType, Vector2 btnPos, bool pressed)
        {
            if (pressed)
                btnPos += new Vector2(0, 2);

            if (buttonType != Screen.SmallTopButtonType.NoButton)
            {
                if (pressed == false)
                {
                    if (buttonType == Screen.SmallTopButtonType.Save)
                        Engine.Sprites.Draw(spriteBatch, ref txSave, btnPos, alpha);
                    else if (buttonType == Screen.SmallTopButtonType.Mic)
                        Engine.Sprites.Draw(spriteBatch, ref txMic, btnPos, alpha);
                    else if (buttonType == Screen.SmallTopButtonType.Contact)
                        Engine.Sprites.Draw(spriteBatch, ref txContact, btnPos, alpha, 0, Vector2.One, Engine.GetFontColor());
                    else if (buttonType == Screen.SmallTopButtonType.ExpandKeyboard)
                        DrawLabel(spriteBatch, "▾", btnPos, alpha, Engine.GetFontColor());
                }
                else
                {
                    if (buttonType == Screen.SmallTopButtonType.Save)
                        Engine.Sprites.Draw(spriteBatch, ref txSave2, btnPos, alpha);
                    else if (buttonType == Screen.SmallTopButtonType.Mic)
                        Engine.Sprites.Draw(spriteBatch, ref txMic2, btnPos, alpha);
                    else if (buttonType == Screen.SmallTopButtonType.Contact)
                        Engine.Sprites.Draw(spriteBatch, ref txContact2, btnPos, alpha, 0, Vector2.One, Engine.GetInverseFontColor());
                    else if (buttonType == Screen.SmallTopButtonType.ExpandKeyboard)
                        DrawLabel(spriteBatch, "▾", btnPos, alpha, Engine.GetInverseFontColor());
                }
            }
        }

        /// <summary>
        /// Centres the glyph in a 46×46 box, with its vertical anchor 21 px below the box centre.
        /// For `btn1Pos` (272,2) the anchor is (295,46), and with the large font active it is
        /// (295,52).
        /// </summary>
        private void DrawLabel(SpriteBatch spriteBatch, String label, Vector2 pos, float alpha, Color color)
        {
            if (Engine.LargeFontActive)
                pos.Y += 6;

            Rectangle rect = Helpers.Rect.Get(pos.X, pos.Y, 46, 46);
            Vector2 middle = new Vector2((rect.X + rect.Width / 2f), (rect.Y + rect.Height / 2f + 21));
            Engine.Fonts.DrawStringCenter(spriteBatch, new Helpers.FontHelpers.FontParam(Helpers.FontHelpers.FontHelper.Type.SmallItem, false, true, 61), label, middle, alpha, 0, color, Vector2.One);
        }
    }
}
