/*
 * Shows the choices of one setting, received as a SetItem through Tag, as a list of checkable
 * rows, and writes the user's choice back to the matching entry in Container.SetAdapter, applies
 * it and saves it. TagChanged and ResetScreen register LoadItemsBG as the lazy loader, which
 * builds the rows in tempItems under tempLock and fills categories, helper lines and bottom items
 * under itemsLock. Bottom items either open another registered screen or start an Android intent.
 * Update builds an optional non-scrolling helper text below the last row once rows exist, and Draw
 * paints it with a background strip before the base list.
 */
using Android.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static RalreNor.DataLayer.SettingsAdapter;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework.Input.Touch;
using RalreNor.Helpers.FontHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Screens.Components;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class SettingsDetailScreen : MenuScreen
    {
        /// <summary>
        /// The setting being shown; assigned only from a SetItem Tag, and Update does nothing
        /// beyond the bottom items while it is null.
        /// </summary>
        private SetItem setItem;
        /// <summary>
        /// Array copy of bottomItems for the TTS touch helpers; null when the setting has no bottom
        /// items, which turns off the touch and update handling below.
        /// </summary>
        private AbsButtonItem[] localItems;

        /// <summary>
        /// Row currently under a press, shared by reference across the TTS pressed, confirmed and
        /// deactivate calls.
        /// </summary>
        private AbsButtonItem hoverItem;

        private ScrollableText scrollableText;
        /// <summary>
        /// Guards one-time creation of scrollableText in Update; both are cleared on every reload
        /// so the text is rebuilt against the new row positions.
        /// </summary>
        private bool scrollInitialized = false;

        public SettingsDetailScreen(string ID, string title)
            : base(ID, ItemType.Small, title)
        {
            TopButton = TopButtonType.OK;
        }

        protected override void TagChanged()
        {
            // A Tag that is not a SetItem leaves the previous setting, title and rows untouched.
            if (Tag != null && Tag is SetItem)
            {
                setItem = (SetItem)Tag;

                Title = Engine.Lang.Get(setItem.Title);

                // Registering the loader here means a new setting always rebuilds the list.
                InitializeLazyLoadMethods(LoadItemsBG);
            }

            base.TagChanged();
        }

        public override void ResetScreen()
        {
            // Rerunning the loader makes the checked row follow the current SelectedItem.
            InitializeLazyLoadMethods(LoadItemsBG);

            base.ResetScreen();
        }

        private void LoadItemsBG(object sender, DoWorkEventArgs e)
        {
            lock (itemsLock)
            {
                // Cleared under itemsLock so drawing and touch handling never see half of the old
                // and half of the new content.
                items.Clear();
                categories.Clear();
                helperLines.Clear();
                bottomItems.Clear();
            }

            scrollableText = null;
            scrollInitialized = false;

            //set items
            lock(tempLock)
            {
                // One row per option, checked only where the index equals SelectedItem; for
                // example SelectedItem 2 with four options checks the third row. Each row carries
                // setItem as its Tag, which Clicked uses to find the adapter entry.
                tempItems = new List<AbsButtonItem>();
                for (int i = 0; i < setItem.Items.Count; i++)
                {
                    SmallButtonItem.Type type = SmallButtonItem.Type.UnChecked;
                    if (setItem.SelectedItem == i)
                        type = SmallButtonItem.Type.Checked;

                    string title = Engine.Lang.GetCorrectLanguageLabel(setItem, i);
                    SmallButtonItem item = new SmallButtonItem(type, title, "", "", (object)setItem, SmallButtonItem.BackgroundType.Blue);
                    item.IsOptionBox = true;
                    
                    tempItems.Add(item);
                }
            }

            //helper string
            lock (itemsLock)
            {
                yTopItemIncrement = 0;

                //categories
                drawCategorized = true;
                categories.Clear();
                // Category names are passed through Engine.Lang before display.
                categories = new Dictionary<int, string>();
                foreach (KeyValuePair<int, string> cat in setItem.Categories)
                {
                    categories.Add(cat.Key, Engine.Lang.Get(cat.Value));
                }

                //bottom items
                if (setItem.BottomItems != null)
                {
                    drawBottomItems = true;
                    bottomItems = new List<SmallButtonItem>();
                    bottomItems.AddRange(setItem.BottomItems);
                    ActualizeSmallBottomItems();

                    foreach (SmallButtonItem item in bottomItems)
                    { 
                        // Removing the handler before adding it keeps SettingsPressed attached
                        // once per event even when the same bottom items are loaded again.
                        item.ContentPressedEvent -= SettingsPressed;
                        item.ContentPressedEvent += SettingsPressed;
                        item.IconPressedEvent -= SettingsPressed;
                        item.IconPressedEvent += SettingsPressed;
                    }
                    localItems = new AbsButtonItem[bottomItems.Count];
                    for (int i = 0; i < bottomItems.Count; i++)
                        localItems[i] = bottomItems[i];
                }
                else
                {
                    drawBottomItems = false;
                    bottomItems = new List<SmallButtonItem>();
                    localItems = null;
                }
                
                // Helper lines are localized one by one, then the one-line helper text is
                // tokenized and the lines laid out by the base screen.
                helperLines.Clear();
                foreach (string item in setItem.HelperString)
                {
                    helperLines.Add(Engine.Lang.Get(item));
                }

                string text = Engine.Lang.Get(setItem.HelperString_OneLine);
                TokenizeHelperString(text);

                InitializeHelperLines();
            }

            // Restarts kinetic scrolling so the rebuilt list starts from a fresh scroll state.
            if (kinScroll != null)
                kinScroll.Reset();
        }

        //bottom items
        private void SettingsPressed(AbsButtonItem item)
        {
            // A string Tag is first looked up as a screen ID in either screen table; only if
            // neither table has it is it used as an intent action, and a failed start shows a
            // localized toast instead of throwing.
            if (item.Tag != null && item.Tag is string)
            {
                string packageName = (string)item.Tag;
                if (Container.BigScreens.ContainsKey(packageName) || Container.SmallScreens.ContainsKey(packageName))
                { 
                    MoveToScreen(Container.GetTypeFromScreenID(packageName), setItem);
                    return;
                }

                try
                {
                    Intent intent = new Intent(packageName);
                    Microsoft.Xna.Framework.Game.Activity.StartActivity(intent);
                }
                catch
                {
                    Helpers.Operations.ShowToast(Engine.Lang.Get("cannot_run_settings") + ".");
                }
            }
        }

        public override void HandleTouch(List<TouchLocation> tc)
        {
            // The helper text receives raw touches before the base list does.
            if (scrollableText != null)
                scrollableText.HandleTouch(tc);

            base.HandleTouch(tc);
        }

        public override void TouchPressed(Vector2 screenTouchPosition)
        {
            if (localItems != null)
            {
                // Only bottom items go through the TTS helpers here; this override does not call
                // the base method.
                TTS.HandleTouchPressedOnItems(screenTouchPosition, localItems, ref hoverItem);
            }
        }

        public override void TouchConfirmed(Vector2 screenTouchPosition)
        {
            if (localItems != null)
            {
                TTS.HandleTouchConfirmedOnItems(screenTouchPosition, localItems, ref hoverItem);
            }
        }

        public override void DeactivateButtons()
        {
            if (localItems != null)
            {
                TTS.HandleTouchDeactivateButtons(ref hoverItem);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (localItems != null)
            {
                TTS.UpdateItems(localItems, gameTime);
            }

            if (setItem == null) 
                return;

            // Needs a non-empty BottomHelperString and at least one row, since the text is placed
            // relative to the last row.
            if (!String.IsNullOrEmpty(setItem.BottomHelperString) && items != null && items.Count > 0)
            {
                if (!scrollInitialized)
                {
                    // For a last row at Y 300 the text starts at 360. Its height is the base
                    // height minus 76, or, when bottom items exist, the first bottom item's Y
                    // minus 6.
                    float yPosition = items[items.Count - 1].GetPosition().Y + 46 + 14;
                    float scrollableSpaceHeight = Engine.GetBaseHeight() - 76;

                    if (setItem.BottomItems != null && setItem.BottomItems.Count > 0)
                        scrollableSpaceHeight = bottomItems[0].GetPosition().Y - 6;

                    // Built once per load with scrolling switched off, then only updated on later
                    // frames.
                    scrollableText = new ScrollableText(yPosition, scrollableSpaceHeight, 0, FontHelper.Type.TinyHelperText, 0, false, false);
                    scrollableText.IsGrayText = true;
                    scrollableText.SetText(Engine.Lang.Get(setItem.BottomHelperString), 0, true);
                    scrollableText.LoadContent(content);
                    scrollableText.SetAllowScroll(false);

                    scrollInitialized = true;
                }

                scrollableText.Update(gameTime);
            }
            else
            {
                // Drops the text when the conditions no longer hold, so a stale one is neither
                // drawn nor touched.
                scrollableText = null;
                scrollInitialized = false;
            }

            base.Update(gameTime);
        }

        public override void PressedOKButton()
        {
            // The top stack entry is removed before navigating back to Settings with this setting
            // as tag.
            Container.RemoveLastScreenFromStack();

            MoveToScreen(Container.Type.Settings, setItem);
            base.PressedOKButton();
        }

        protected override void MoveToScreen(Container.Type nextScreenType, object tag)
        {
            // Leaves through MoveFromBigScreen using this screen's ID and its own switch and
            // change events.
            Container.MoveFromBigScreen(ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, tag);
        }

        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            Clicked(item);
        }

        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            Clicked(item);
        }

        /// <summary>
        /// Unchecks every row, checks the clicked one, then finds the adapter entry with the same
        /// Title as the row's SetItem tag and picks the option whose label equals the row title.
        /// The label is matched in one of three ways: LanguageLabelItem when DoNotTranslateItems
        /// and LoadLanguageLabels are both set, the raw Item when only DoNotTranslateItems is set,
        /// and otherwise the translated Item. The result is applied, saved, and a key press is
        /// signalled.
        /// </summary>
        private void Clicked(AbsButtonItem item)
        {
            // The lock covers only the unchecking loop; checking the clicked row happens outside
            // it.
            lock (itemsLock)
                for (int i = 0; i < items.Count; i++)
                {
                    ((SmallButtonItem)items[i]).ItemType = SmallButtonItem.Type.UnChecked;
                }

            ((SmallButtonItem)item).ItemType = SmallButtonItem.Type.Checked;

            object tag = ((SmallButtonItem)item).Tag;
            SetItem activeSetItem = null;
            for (int i = 0; i < Container.SetAdapter.Items.Count; i++)
            {
                SetItem si = Container.SetAdapter.Items[i];
                if (si.Title == ((SetItem)tag).Title)
                {
                    // Stays 0 when no option label matches the row title.
                    int selectedIndex = 0;
                    for (int j = 0; j < si.Items.Count; j++)
                    {
                        bool setPartItem = false;
                        if (si.DoNotTranslateItems)
                        {
                            if (si.LoadLanguageLabels)
                            {
                                setPartItem = si.Items[j].LanguageLabelItem == item.Title;
                            }
                            else
                            {
                                setPartItem = si.Items[j].Item == item.Title;
                            }
                        }
                        else
                        {
                            setPartItem = Engine.Lang.Get(si.Items[j].Item) == item.Title;
                        }

                        if (setPartItem)
                        {
                            selectedIndex = j;
                            break;
                        }
                    }

                    si.SelectedItem = selectedIndex;

                    activeSetItem = si;

                    break;
                }
            }

            Container.SetAdapter.SetSystemParam(activeSetItem, true);
            Container.SetAdapter.SaveItemsToStorage();

            Container.PressKey();
        }

        public void SetNewPassword()
        {
            // Opens the small new-password screen with no switch handler and no tag.
            Container.MoveFromBigScreen(ID, Container.Type.SmallSetNewPassword, null, ChangeToSmallEvent,null);
        }

        public void NavigateToScreen(Container.Type nextScreenType, object tag)
        {
            // Uses the currently selected small screen's ID as the source, not this screen's ID.
            Container.MoveFromBigScreen(Container.SelectedSmall.ID, nextScreenType, SwitchBigEvent, ChangeToSmallEvent, tag);
        }

        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler
        {
            get;
            set;
        }

        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler
        {
            get;
            set;
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            //bg for scrollable text
            if (scrollableText != null && items != null && items.Count > 0)
            {
                // The helper text and its scrollbar are drawn first, then a 320 by 60 background
                // strip starting at the last row's Y, and the base list is drawn over both.
                scrollableText.Draw(spriteBatch, alpha, xMoveCoef, HighlightType.Yellow, false);
                scrollableText.DrawScrollbar(spriteBatch, alpha, xMoveCoef);

                int bottomPartYposition = 0;
                lock (itemsLock)
                    bottomPartYposition = (int)items[items.Count - 1].GetPosition().Y;

                Rectangle rect = new Rectangle(0, bottomPartYposition, 320, 60);
                Container.DrawBackroundOnRectangle(spriteBatch, rect, 1, 0, false);
            }

            base.Draw(spriteBatch, alpha, xMoveCoef);
        }
    }
}
