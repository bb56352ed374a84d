/*
 * Each page is a TutorialScreen registered in Container.BigScreens, and pages are chained through
 * the next and previous screen types of their TutorialObject. Initialize builds a Next button
 * (labelled "start" on the last page) and, when there is a previous page, a back button naming
 * that page. It stacks the buttons above the bottom edge and places the text area to end above
 * them. Next on the last page marks the tutorial as shown and, on Android 6 and newer, either
 * loads contacts and SMS when all intro permissions are granted or asks for them, before moving
 * on.
 */
using System.Collections.Generic;
using System.Linq;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens
{
    /// <summary>
    /// One full-screen page of the first-start tutorial; the last page leads home.
    /// </summary>
    public class TutorialScreen : Screen
    {
        public class TutorialObject
        {
            public string Name;
            public string Title;
            public string Text;
            public Container.Type NextScreenType;
            public Container.Type? PrevScreenType;
            public int PageNumber;

            public TutorialObject(string name, string title, string text, Container.Type nextScreenType, Container.Type? prevScreenType, int pageNumber)
            {
                Name = name;
                Title = title;
                Text = text;
                NextScreenType = nextScreenType;
                PrevScreenType = prevScreenType;
                PageNumber = pageNumber;
            }
        }

        private TutorialObject tutorialObject;
        private ScrollableText scrollableText;
        private List<AbsButtonItem> items = new List<AbsButtonItem>();
        private AbsButtonItem hoverItem;
        private float yItems;

        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }
        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        public TutorialScreen(string ID, string title, TutorialObject tutorialObject)
            : base(ID, title)
        {
            this.tutorialObject = tutorialObject;
            HideBottomSystemPanel = true;
        }

        private bool IsLastPage()
        {
            Screen next;
            // A page is the last when its next screen type has no registered big screen, or that
            // screen is not a TutorialScreen.
            return !Container.BigScreens.TryGetValue(Container.GetID(tutorialObject.NextScreenType), out next) || !(next is TutorialScreen);
        }

        public override void Initialize()
        {
            // The list is recreated, so a repeated Initialize does not add the buttons twice.
            items = new List<AbsButtonItem>();
            items.Add(new SmallButtonItem(SmallButtonItem.Type.NextMessage, Engine.Lang.Get(IsLastPage() ? "start" : "next_btn"), "", "", null, SmallButtonItem.BackgroundType.Blue));
            items[0].ContentPressedEvent += PressedNext;
            items[0].IconPressedEvent += PressedNext;

            if (tutorialObject.PrevScreenType.HasValue)
            {
                // PrevScreenType must name a registered TutorialScreen, or the lookup or the cast
                // throws.
                TutorialScreen prev = (TutorialScreen)Container.BigScreens[Container.GetID(tutorialObject.PrevScreenType.Value)];
                items.Add(new SmallButtonItem(SmallButtonItem.Type.MessageRespond, Engine.Lang.Get("back_to") + " " + prev.tutorialObject.Title, "", "", null, SmallButtonItem.BackgroundType.Blue));
                items[1].ContentPressedEvent += PressedPrev;
                items[1].IconPressedEvent += PressedPrev;
            }

            // The buttons are 52 apart and the last one sits 76 above the bottom. For a base
            // height of 800 with two buttons, yItems is 672, so the buttons are at 672 and 724.
            // With one button, yItems is 724.
            yItems = Engine.GetBaseHeight() - 76 - (items.Count - 1) * 52;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].ActualizePosition(new Vector2(6, yItems + i * 52), false);
            }

            // Uses the same yItems - 6 edge as the panel background drawn in
            // DrawOverBottomSystemPanel.
            scrollableText = new ScrollableText(100, yItems - 6, 100, FontHelper.Type.SmallItem);
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            scrollableText.SetText(tutorialObject.Text);
            base.OnNavigated(firstNavigation);
        }

        public override void LoadContent(ContentManager content)
        {
            scrollableText.LoadContent(content);
            foreach (AbsButtonItem item in items)
                item.LoadContent();
        }

        private void PressedNext(AbsButtonItem item)
        {
            // SetIntroTutorialShown runs before navigation on the last page. Below Android 6
            // nothing else happens here.
            if (IsLastPage())
            {
                Engine.SetIntroTutorialShown();
                if (PermissionHelper.IsAndroid6AndNewer())
                {
                    if (PermissionHelper.HasAllIntroPermissions())
                    {
                        Engine.Game.LazyInitialize_Contacts();
                        Engine.Game.LazyInitialize_SMS();
                    }
                    else
                    {
                        PermissionHelper.ShowInitialPermissionsDialog();
                    }
                }
            }
            // Navigation happens on every page, including when the permission dialog has just been
            // shown.
            Container.MoveFromBigScreen(ID, tutorialObject.NextScreenType, SwitchBigEvent, ChangeToSmallEvent, null);
        }

        private void PressedPrev(AbsButtonItem item)
        {
            // The current page is popped from the stack before switching, so going back does not
            // leave it behind. PrevScreenType.Value always has a value here, because the back
            // button exists only when it does.
            Container.RemoveLastScreenFromStack();
            SwitchBigEvent(Container.GetID(tutorialObject.PrevScreenType.Value), true);
            Container.PressKey();
        }

        // The bottom system panel (keypad) is hidden: Container hands the touches here.
        public void TouchPressedFromKeypad(Vector2 screenTouchPosition)
        {
            TTS.HandleTouchPressedOnItems(screenTouchPosition, items, ref hoverItem);
        }

        public void TouchReleased(Vector2 screenTouchPosition)
        {
            TTS.HandleTouchConfirmedOnItems(screenTouchPosition, items, ref hoverItem);
        }

        public void TouchDeactivated()
        {
            TTS.HandleTouchDeactivateButtons(ref hoverItem);
        }

        public override void Update(GameTime gameTime)
        {
            scrollableText.Update(gameTime);
            TTS.UpdateItems(items, gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // Counts every registered TutorialScreen, so the third of four pages shows "3 / 4".
            int pagesCount = Container.BigScreens.Values.OfType<TutorialScreen>().Count();
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.TinyHelperText), tutorialObject.PageNumber + " / " + pagesCount, new Vector2(13, 14), alpha, xMoveCoef, Engine.GetGrayFontColor());
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.LargeItem), tutorialObject.Title, new Vector2(13, 44), alpha, xMoveCoef, Engine.GetFontColor(), 294);
            scrollableText.Draw(spriteBatch, alpha, xMoveCoef);
        }

        public override void DrawOverBottomSystemPanel(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // The background starts at the same edge as the text area and covers the buttons.
            KeyPad.DrawBottomBackgroundFromYPos(spriteBatch, (int)yItems - 6);
            foreach (AbsButtonItem item in items)
                item.Draw(spriteBatch, false, alpha, xMoveCoef);
        }
    }
}
