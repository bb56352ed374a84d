/*
 * Shows a single-choice option list described by an ItemObject that arrives as the screen's Tag.
 * TagChanged rebuilds the items, checks the preset index and sets the title and helper text. Each
 * press moves the check mark and reports the chosen index to the caller's delegate at once. OK
 * pops this screen and navigates to the ItemObject's NextScreenID.
 */
using RalreNor.Helpers;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class ChooseItemScreen : MenuScreen
    {
        private AbsButtonItem selectedItem;

        private ItemObject itemObject;

        /// <summary>
        /// Copied from the ItemObject in TagChanged. It stays empty until a Tag arrives, and
        /// PressedOKButton resolves its screen type from it.
        /// </summary>
        string nextScreenID = "";

        public ChooseItemScreen(string ID, string title)
            : base(ID, MenuScreen.ItemType.Small, title)
        {
            TopButton = TopButtonType.OK;
        }

        protected override void TagChanged()
        {
            if (Tag != null && Tag is ItemObject)
            {
                ItemObject itemObject = (ItemObject)Tag;
                this.itemObject = itemObject;

                lock (itemsLock)
                {
                    // The scroll offset is reset so a reused screen opens at the top of the new
                    // list.
                    yTopItemIncrement = 0;

                    items.Clear();
                    for (int i = 0; i < itemObject.ItemTitles.Count; i++)
                    {
                        // ItemTitles and ItemIDs are read by the same index, so ItemIDs must be at
                        // least as long as ItemTitles.
                        SmallButtonItem newItem = new SmallButtonItem(itemObject.IconType, itemObject.ItemTitles[i], itemObject.NextScreenID, itemObject.ItemIDs[i], itemObject.BackgroundType, SmallButtonItem.BackgroundType.Blue);
                        newItem.IsOptionBox = true;

                        items.Add(newItem);
                    }

                    // An out-of-range SelectedIndex leaves every option unchecked instead of
                    // throwing. With 2 items, index 2 is skipped.
                    if (items.Count > 0 && itemObject.SelectedIndex < items.Count)
                    {
                        ((SmallButtonItem)items[itemObject.SelectedIndex]).ItemType = SmallButtonItem.Type.Checked;
                        selectedItem = items[itemObject.SelectedIndex];
                    }
                    Title = itemObject.Title;
                    nextScreenID = itemObject.NextScreenID;

                    if (!string.IsNullOrEmpty(itemObject.HelperText))
                    {
                        helperLines.Clear();
                        string helper = Engine.Lang.Get(itemObject.HelperText);
                        TokenizeHelperString(helper);
                        InitializeHelperLines();
                    }
                }

                // Initialize runs before LoadContent, and the LoadContent calls are made under the
                // lock again because another thread may touch items.
                Initialize();

                lock (itemsLock)
                {
                    foreach (AbsButtonItem item in items)
                        item.LoadContent();
                }
            }
        }

        protected override void ContentPressedItemLogic(AbsButtonItem item)
        {
            SelectItem(item);
            base.ContentPressedItemLogic(item);
        }

        protected override void IconPressedItemLogic(AbsButtonItem item)
        {
            SelectItem(item);
            base.IconPressedItemLogic(item);
        }

        private void SelectItem(AbsButtonItem item)
        {
            int selectedIndex = 0;

            lock (itemsLock)
            {
                // Every option is unchecked first and then the pressed one is checked, so exactly
                // one option ends up checked.
                foreach (AbsButtonItem it in items)
                {
                    ((SmallButtonItem)it).ItemType = SmallButtonItem.Type.UnChecked;
                }

                ((SmallButtonItem)item).ItemType = SmallButtonItem.Type.Checked;
                selectedItem = item;

                // Finds the pressed item's position. Pressing the second option yields
                // selectedIndex 1.
                for (int i = 0; i < items.Count; i++)
                {
                    if (((SmallButtonItem)items[i]).ItemType == SmallButtonItem.Type.Checked)
                    {
                        selectedIndex = i;
                        break;
                    }
                }
            }

            Container.PressKey();

            if (itemObject.ItemChoosedMethod != null)
            {
                ChoosedItemObject choosedItem = new MenuScreens.ChooseItemScreen.ChoosedItemObject();
                // The delegate receives the ItemObject's Tag, not an entry of ItemIDs, so the
                // caller learns which setting was edited and picks the option by its index.
                choosedItem.ItemID = itemObject.Tag;
                choosedItem.SelectedItem = selectedIndex;

                itemObject.ItemChoosedMethod(choosedItem);
            }
        }

        public override void PressedOKButton()
        {
            // The top stack entry is removed before MoveToScreen, and the next screen gets a null
            // tag.
            Container.RemoveLastScreenFromStack();
            MoveToScreen(Container.GetTypeFromScreenID(nextScreenID), null);
            base.PressedOKButton();
        }

        public delegate void ItemChoosedMethodHandler(ChoosedItemObject choosedItem);

        /// <summary>
        /// Describes one choice list. ItemTitles and ItemIDs are parallel lists, SelectedIndex
        /// marks the preset option, and ItemChoosedMethod receives every selection.
        /// </summary>
        public class ItemObject
        {
            public string Title = "";
            public string HelperText = "";
            public List<string> ItemTitles = new List<string>();
            public List<string> ItemIDs = new List<string>();
            public SmallButtonItem.Type IconType = SmallButtonItem.Type.UnChecked;
            public string NextScreenID = "";
            public SmallButtonItem.BackgroundType BackgroundType;
            public int SelectedIndex;
            public ItemChoosedMethodHandler ItemChoosedMethod;
            public string Tag;

            public ItemObject(string title, string helperText, List<string> itemTitles, List<string> itemIDs, string nextScreenID)
            {
                Title = title;
                HelperText = helperText;
                ItemTitles = itemTitles;
                ItemIDs = itemIDs;
                NextScreenID = nextScreenID;
            }
        }

        /// <summary>
        /// Passed to ItemChoosedMethod. ItemID carries ItemObject.Tag, and SelectedItem holds the
        /// zero-based option index.
        /// </summary>
        public class ChoosedItemObject
        {
            public string ItemID = "";
            public int SelectedItem;
        }
    }
}
