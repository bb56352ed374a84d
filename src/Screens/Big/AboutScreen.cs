/*
 * Shows an about page: a scrollable block of app, version, build and contact text, plus three
 * stacked buttons for rating, reporting a problem and sending log files. OnNavigated rebuilds both
 * the text and the buttons on the Android UI thread each time the screen is entered, and the
 * Activity1 build flags decide which contact lines appear. LoadContent, touch handling, Update and
 * Draw then work on whatever scrollableText and items hold at that moment, so they depend on
 * OnNavigated having run first. Button presses and hover state go through the TTS helpers, which
 * share the hoverItem reference.
 */
using Android.App;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System.Collections.Generic;
using System.Text;


namespace RalreNor.Screens.Big
{
    public class AboutScreen : Screen
    {
        /// <summary>
        /// Created only inside the UI-thread block of OnNavigated, so it stays null until the first
        /// navigation has run that block.
        /// </summary>
        ScrollableText scrollableText;
        /// <summary>
        /// Replaced with a new list on every navigation, so handlers attached earlier stay on the
        /// discarded buttons.
        /// </summary>
        List<AbsButtonItem> items = new List<AbsButtonItem>();
        /// <summary>
        /// Button currently under a press; passed by reference so the TTS helpers can set and clear
        /// it.
        /// </summary>
        AbsButtonItem hoverItem;

        public AboutScreen(string ID, string title = "")
            : base(ID, title)
        { }

        public override void Initialize()
        { }

        protected override void OnNavigated(bool firstNavigation)
        {
            var activity = (Activity)Microsoft.Xna.Framework.Game.Activity;
            // RunOnUiThread runs the block at once on the UI thread; from any other thread the
            // block is queued, and base.OnNavigated below can run before the text and buttons
            // exist.
            activity.RunOnUiThread(() =>
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("RalreNor");

                System.DateTime buildDate = AndroidPhoneUtils.GetBuildDate();
                sb.AppendLine(Engine.Lang.Get("version") + " " + Engine.Version + " " + AndroidPhoneUtils.GetSilverGoldInfo());
                sb.AppendLine(Engine.Lang.Get("built") + ": " + Operations.FormatDateTime(buildDate, true));
                
                // Each flag block below adds its own spacer, heading and contact lines; if more
                // than one flag is set, their lines are appended in this order.
                if (Activity1.IS_RENDATEC)
                {
                    sb.AppendLine("");
                    sb.AppendLine(Engine.Lang.Get("more_info") + " ");
                    sb.AppendLine("dotazy@reseller.example");
                    sb.AppendLine("reklamace@reseller.example");
                    sb.AppendLine("");
                    sb.AppendLine("Autoři aplikace:");
                }
                if (Activity1.IS_ORANGE)
                {
                    sb.AppendLine("");
                    sb.AppendLine(Engine.Lang.Get("more_info") + " ");
                    sb.AppendLine("");
                    sb.AppendLine("Zákaznická linka");
                    sb.AppendLine("555");
                    sb.AppendLine("");
                }
                if (Activity1.IS_JALDARA)
                {
                    sb.AppendLine("");
                    sb.AppendLine(Engine.Lang.Get("more_info") + " ");
                    sb.AppendLine("info@partner.example");
                    sb.AppendLine("");
                    sb.AppendLine("Autoři aplikace:");
                }
                // When none of the three flags is set, this line and the next add the spacer and
                // more-info heading that the flag blocks add for themselves.
                if (!Activity1.IS_RENDATEC && !Activity1.IS_JALDARA && !Activity1.IS_ORANGE)
                    sb.AppendLine("");
                if (!Activity1.IS_RENDATEC && !Activity1.IS_JALDARA && !Activity1.IS_ORANGE)
                    sb.AppendLine(Engine.Lang.Get("more_info") + " ");
                // From here on, the lines are added for every build, after any flag-specific
                // block.
                sb.AppendLine("info@launcher.example");
                sb.AppendLine("www.launcher.example");
                sb.AppendLine("");
                sb.AppendLine("Jan Novák");
                sb.AppendLine("Petr Novák");
                sb.AppendLine("");
                sb.AppendLine("2013 - 2018");
                sb.AppendLine(Engine.Lang.Get("monogame"));
                // The IME notice is added only when IS_JAPAN is set.
                if (Activity1.IS_JAPAN)
                {
                    sb.AppendLine("");
                    sb.AppendLine("Japanese IME: OpenWnn Version Legacy 1.3.4, (C) Copyright OMRON SOFTWARE Co., Ltd. 2008,2009");
                }

                sb.AppendLine("");
                sb.AppendLine("Help us translate " + "RalreNor" + " to your language: http://translate.example/launcher");
                sb.AppendLine("");
                sb.AppendLine("Privacy policy: http://launcher.example/privacy.html");


                // The handlers below are attached by index 0, 1 and 2, so the order of these Add
                // calls decides which action each button runs.
                items = new List<AbsButtonItem>();
                items.Add(new SmallButtonItem(
                    SmallButtonItem.Type.Favorite,
                    Engine.Lang.Get("like"),
                    "", "", null, SmallButtonItem.BackgroundType.Blue));

                items.Add(new SmallButtonItem(
                    SmallButtonItem.Type.FavoriteRemove,
                    Engine.Lang.Get("report_bug"),
                    "", "", null, SmallButtonItem.BackgroundType.Blue));

                items.Add(new SmallButtonItem(
                     SmallButtonItem.Type.NextMessage,
                     Engine.Lang.Get("send_log_files"),
                     "", "", null, SmallButtonItem.BackgroundType.Blue));
                float yDistance = 52;
                // Stacks the buttons upward from the bottom: with three items, yPos = H − 76 − 156
                // + 6 = H − 226, so the buttons sit at H − 226, H − 174 and H − 122, where H is
                // the base height.
                float yPos = Engine.GetBaseHeight() - 76 - ((items.Count) * yDistance) + 6;
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].ActualizePosition(new Vector2(6, yPos + (i) * yDistance), false);
                }

                // The icon and the body of each button fire the same handler.
                items[0].ContentPressedEvent += PressedLike;
                items[0].IconPressedEvent += PressedLike;

                items[1].ContentPressedEvent += PressedDislike;
                items[1].IconPressedEvent += PressedDislike;

                items[2].ContentPressedEvent += PressedSendLogFiles;
                items[2].IconPressedEvent += PressedSendLogFiles;             


                float x = 75;
                // The text block is placed 6 units above the top button, at H − 232 with three
                // buttons.
                float y = yPos - 6;
                float width = 0;
                scrollableText = new ScrollableText(x, y, width, FontHelper.Type.TinyHelperText);
                scrollableText.SetText(sb.ToString());

            });
            base.OnNavigated(firstNavigation);
        }
        public override void LoadContent(ContentManager content)
        {
            // Skips the text while it has not been built yet. Before the first navigation the
            // button list is empty, so nothing is loaded.
            if (scrollableText != null)
                scrollableText.LoadContent(content);

            foreach (AbsButtonItem item in items)
                item.LoadContent();
        }

        public override void HandleTouch(List<TouchLocation> tc)
        {
            // Scroll input goes only to the text; button taps arrive through TouchPressed and
            // TouchConfirmed.
            scrollableText.HandleTouch(tc);
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            TTS.HandleTouchPressedOnItems(screenTouchPosition, items, ref hoverItem);
        }
        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            TTS.HandleTouchConfirmedOnItems(screenTouchPosition, items, ref hoverItem);
        }
        public override void DeactivateButtons()
        {
            TTS.HandleTouchDeactivateButtons(ref hoverItem);
        }

        void PressedLike(AbsButtonItem item)
        {
            // Opens the store rating only when neither IS_RENDATEC nor IS_JALDARA is set;
            // otherwise the press does nothing.
            if (!Activity1.IS_RENDATEC && !Activity1.IS_JALDARA)
            {
                AndroidPhoneUtils.RateAppOnMarketplace("AboutScreen");
            }
        }
        void PressedDislike(AbsButtonItem item)
        {
            AndroidPhoneUtils.PressedDislike("AboutScreen");
        }

        void PressedSendLogFiles(AbsButtonItem item)
        {
            AndroidPhoneUtils.PressedSendLogFiles("AboutScreen");
        }


        public override void Update(GameTime gameTime)
        {
            scrollableText.Update(gameTime);
            TTS.UpdateItems(items, gameTime);
        }

        public override void ResetScreen()
        {
            // Returns the text to its top scroll position.
            scrollableText.ResetScroll();
        }


        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            scrollableText.Draw(spriteBatch, alpha, xMoveCoef, HighlightType.Yellow, false);
            scrollableText.DrawScrollbar(spriteBatch, alpha, xMoveCoef);

            // Top of the bottom background: H − 76 − 138 − 12 − 14 + 1 = H − 239.
            int y = Engine.GetBaseHeight() - 76 - 138 - 12 - 14 + 1;
            // Drawn after the text, so the background and the buttons cover any text scrolled
            // beneath them.
            KeyPad.DrawBottomBackgroundFromYPos(spriteBatch, y);
            foreach (AbsButtonItem itm in items)
                itm.Draw(spriteBatch, false, alpha, xMoveCoef);
        }
    }
}
