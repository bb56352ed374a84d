/*
 * Lets the user choose one of four VR headset presets and tune six numeric VR parameters, keeping
 * the values in Engine's VR fields and in IsoStorage. The constructor restores the saved preset
 * index, builds the four preset items followed by the parameter items, and applies the preset's
 * values. Choosing a preset writes its fixed values into Engine. Choosing a parameter opens a
 * numeric input screen. When that screen returns through Tag, TagChanged stores the new value,
 * saves all six values as the custom set and switches the selection to the custom preset. After
 * each change the item titles are rebuilt from the current Engine values.
 */
using System;
using System.Linq;
using static RalreNor.Engine;
using RalreNor.Screens.Components.ButtonItems;
using System.Globalization;
using RalreNor.Helpers;

namespace RalreNor.Screens.Big.MenuScreens
{
    public class VRSettingsScreen : MenuScreen
    {
        /// <summary>
        /// Index into items of the checked preset. SelectItem only changes it for preset items, so
        /// it stays within the first four entries, and it is persisted under vrKey.
        /// </summary>
        int selectedItem = 0;
        string vrKey = "VR_SelectedItem_Dialog";

        public VRSettingsScreen(string ID, string title)
            : base(ID, MenuScreen.ItemType.Small, title)
        {
            TopButton = Screen.TopButtonType.OK;

            // The stored index is read back with Convert.ToInt32. On first run, saving "0" makes
            // the first preset item the default.
            if (IsoStorage.Contains(vrKey))
            {
                selectedItem = Convert.ToInt32(IsoStorage.Load(vrKey));
            }
            else
            {
                IsoStorage.Save(vrKey, "0");
            }

            // The four preset items must be added before anything else, because selectedItem is
            // used directly as an index into items.
            lock (itemsLock)
            {
                yTopItemIncrement = 0;

                items.Clear();
                items.Add(new SmallButtonItem(SmallButtonItem.Type.UnChecked, Lang.Get("vr_cardboard"), "", "", "cardboard", SmallButtonItem.BackgroundType.Blue));
                items.Add(new SmallButtonItem(SmallButtonItem.Type.UnChecked, Lang.Get("vr_durovis"), "", "", "durovis", SmallButtonItem.BackgroundType.Blue));
                items.Add(new SmallButtonItem(SmallButtonItem.Type.UnChecked, Lang.Get("vr_nodistortion"), "", "", "nodistortion", SmallButtonItem.BackgroundType.Blue));
                items.Add(new SmallButtonItem(SmallButtonItem.Type.UnChecked, Lang.Get("vr_custom"), "", "", "custom", SmallButtonItem.BackgroundType.Blue));

                ((SmallButtonItem)items[selectedItem]).ItemType = SmallButtonItem.Type.Checked;
                // Engine values are set here before the parameter items exist. Their titles are
                // filled in only by the ActualizeItemTitles call at the end of this block.
                LoadVREngineParamsBySelectedItem(items[selectedItem]);


                drawCategorized = true;
                categories.Clear();
                // items.Count is 4 at this point, so this header is drawn above the first
                // parameter item. The second header below is keyed at index 8.
                categories.Add(items.Count, Lang.Get("vr_parameters"));

                // DrawExtraWideShadow also serves as the marker SelectItem uses to tell parameter
                // items from presets. Titles start empty and are filled in by ActualizeItemTitles.
                items.Add(new SmallButtonItem(SmallButtonItem.Type.Settings, "", "", "", "eyedistance", SmallButtonItem.BackgroundType.Blue) { DrawExtraWideShadow = true });
                items.Add(new SmallButtonItem(SmallButtonItem.Type.Settings, "", "", "", "scale", SmallButtonItem.BackgroundType.Blue) { DrawExtraWideShadow = true });
                items.Add(new SmallButtonItem(SmallButtonItem.Type.Settings, "", "", "", "distortion1", SmallButtonItem.BackgroundType.Blue) { DrawExtraWideShadow = true });
                items.Add(new SmallButtonItem(SmallButtonItem.Type.Settings, "", "", "", "distortion2", SmallButtonItem.BackgroundType.Blue) { DrawExtraWideShadow = true });

                categories.Add(items.Count, Lang.Get("vr_parameters2"));

                items.Add(new SmallButtonItem(SmallButtonItem.Type.Settings, "", "", "", "viewmovement", SmallButtonItem.BackgroundType.Blue) { DrawExtraWideShadow = true });
                items.Add(new SmallButtonItem(SmallButtonItem.Type.Settings, "", "", "", "sensitivity", SmallButtonItem.BackgroundType.Blue) { DrawExtraWideShadow = true });

                helperLines.Clear();
                string helperStr = Lang.Get("vr_helper");
                TokenizeHelperString(helperStr);
                InitializeHelperLines();

                ActualizeItemTitles();
            }
        }

        protected override void OnNavigated(bool firstNavigation)
        {
            // Initialize the KinScroll currentByItems property
            InitializeKinScrollByItems();
            base.OnNavigated(firstNavigation);
        }

        public override void ResetScreen()
        {
            //no reset
        }

        protected override void TagChanged()
        {
            // Only the two-element tuple (tag, value) returned by the numeric screen is handled
            // here. Any other Tag goes straight to the base class.
            if (Tag != null && Tag is Tuple<string, int>)
            {
                Tuple<string, int> tempTag = (Tuple<string, int>)Tag;
                string analyzeTag = tempTag.Item1;
                int newValue = tempTag.Item2;

                //the small numeric screen has returned
                //set the new value
                if (analyzeTag == "eyedistance")
                {
                    Engine.VREyeDistance = newValue;
                }
                else if (analyzeTag == "scale")
                {
                    Engine.VREyeScale = newValue;
                }
                else if (analyzeTag == "distortion1")
                {
                    Engine.VRDistortion1 = newValue;
                }
                else if (analyzeTag == "distortion2")
                {
                    Engine.VRDistortion2 = newValue;
                }
                else if (analyzeTag == "viewmovement")
                {
                    Engine.VRViewMovement = newValue;
                }
                else if (analyzeTag == "sensitivity")
                {
                    Engine.VRSensitivity = newValue;
                }

                ActualizeItemTitles();
                SaveCustomVRSettings(); //Saving is a slow operation, do not call it from OnTouchDraw.

                // Any manual edit moves the check mark to "custom". SelectItem then reloads the
                // custom values from storage, which is why SaveCustomVRSettings must run first;
                // otherwise the edited values would be overwritten by older stored ones.
                var customSelected = items.First(x => (string)x.Tag == "custom");
                SelectItem(customSelected);
            }

            base.TagChanged();
        }

        public override void PressedOKButton()
        {
            // The current stack entry is removed before navigating to the settings detail screen.
            Container.RemoveLastScreenFromStack();
            MoveToScreen(Container.Type.SettingsDetail, null);
            base.PressedOKButton();
        }

        /// <summary>
        /// Tapping either the content or the icon of an item leads to the same selection logic.
        /// </summary>
        protected override void ContentPressedItemLogic(Components.ButtonItems.AbsButtonItem item)
        {
            SelectItem(item);
            base.ContentPressedItemLogic(item);
        }

        protected override void IconPressedItemLogic(Components.ButtonItems.AbsButtonItem item)
        {
            SelectItem(item);
            base.IconPressedItemLogic(item);
        }

        private void SelectItem(Components.ButtonItems.AbsButtonItem item)
        {
            // Items without the extra-wide shadow are presets and behave like radio buttons. The
            // rest are parameter items and open the numeric editor.
            if (!item.DrawExtraWideShadow)
            {
                ((SmallButtonItem)items[selectedItem]).ItemType = SmallButtonItem.Type.UnChecked;
                ((SmallButtonItem)item).ItemType = SmallButtonItem.Type.Checked;

                // A linear scan finds the tapped item's index. For example, tapping the third
                // preset sets selectedItem to 2.
                lock (items)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (items[i] == item)
                        {
                            selectedItem = i;
                        }
                    }
                }

                // The invariant culture keeps the saved text readable by the Convert.ToInt32 call
                // in the constructor.
                IsoStorage.Save(vrKey, selectedItem.ToString(CultureInfo.InvariantCulture));

                LoadVREngineParamsBySelectedItem(item);
                ActualizeItemTitles();
            }
            else
            {
                int minValue;
                int maxValue;
                int newValue;
                GetMinMax(item, out minValue, out maxValue, out newValue);
                // The tuple carries the tag, the allowed range and the current value, for example
                // ("scale", 10, 100, 70) when the first preset is active. The value comes back as
                // Tuple<string, int> in TagChanged.
                Tuple<string, int, int, int> minMaxTag = new Tuple<string, int, int, int>((string)item.Tag, minValue, maxValue, newValue);
                MoveToScreen(Container.Type.SmallSetNumericValue, minMaxTag);
            }
        }

        /// <summary>
        /// Fixed presets only set eye distance, scale and the two distortion values. View movement
        /// and sensitivity keep their current values unless "custom" is chosen, in which case all
        /// six are loaded.
        /// </summary>
        private void LoadVREngineParamsBySelectedItem(AbsButtonItem item)
        {
            string tag = (string)item.Tag;

            if (tag == "cardboard")
            {
                Engine.VREyeDistance = 50;
                Engine.VREyeScale = 70;
                Engine.VRDistortion1 = 15;
                Engine.VRDistortion2 = 16;
            }
            else if (tag == "durovis")
            {
                Engine.VREyeDistance = 54;
                Engine.VREyeScale = 85;
                Engine.VRDistortion1 = 5;
                Engine.VRDistortion2 = 3;
            }
            else if (tag == "nodistortion")
            {
                Engine.VREyeDistance = 50;
                Engine.VREyeScale = 100;
                Engine.VRDistortion1 = 0;
                Engine.VRDistortion2 = 0;
            }
            else if (tag == "custom")
            {
                LoadCustomVRSettings();
            }
        }

        /// <summary>
        /// Ranges are chosen by tag. "viewmovement" falls into the final branch and gets 0 to 100.
        /// For the current value, any tag not matched above reads VRSensitivity.
        /// </summary>
        private void GetMinMax(AbsButtonItem item, out int min, out int max, out int value)
        {
            string tag = (string)item.Tag;

            if (tag == "eyedistance")
            {
                min = 0;
                max = 100; //resolution of Engine.VREyeDistance
            }
            else if (tag == "scale")
            {
                min = 10;
                max = 100; //resolution of Engine.VREyeScale
            }
            else if (tag == "distortion1" || tag == "distortion2")
            {
                min = 0;
                max = 100; //resolution of Engine.VRDistortion1/2
            }
            else if (tag == "sensitivity")
            {
                min = 1;
                max = 100; //resolution of Engine.VRSensitivity
            }
            else
            {
                min = 0;
                max = 100;
            }

            // This second chain is separate from the range chain above, because distortion1 and
            // distortion2 share a range but read different Engine fields.
            if (tag == "eyedistance")
            {
                value = Engine.VREyeDistance;
            }
            else if (tag == "scale")
            {
                value = Engine.VREyeScale;
            }
            else if (tag == "distortion1")
            {
                value = Engine.VRDistortion1;
            }
            else if (tag == "distortion2")
            {
                value = Engine.VRDistortion2;
            }
            else if (tag == "viewmovement")
            {
                value = Engine.VRViewMovement;
            }
            else
            {
                value = Engine.VRSensitivity;
            }
        }

        /// <summary>
        /// Each lookup uses First, which throws if a tag is missing. This method therefore relies
        /// on the constructor having added all six parameter items. A title reads like the
        /// localized label followed by ": 50%".
        /// </summary>
        private void ActualizeItemTitles()
        {
            var eyedistanceItem = items.First(x => (string)x.Tag == "eyedistance");
            eyedistanceItem.Title = Lang.Get("vr_eyedistance") + ": " + Engine.VREyeDistance + "%";

            var scaleItem = items.First(x => (string)x.Tag == "scale");
            scaleItem.Title = Lang.Get("vr_scale") + ": " + Engine.VREyeScale + "%";

            var distortion1Item = items.First(x => (string)x.Tag == "distortion1");
            distortion1Item.Title = Lang.Get("vr_distortion1") + ": " + Engine.VRDistortion1 + "%";

            var distortion2Item = items.First(x => (string)x.Tag == "distortion2");
            distortion2Item.Title = Lang.Get("vr_distortion2") + ": " + Engine.VRDistortion2 + "%";

            var viewmovementItem = items.First(x => (string)x.Tag == "viewmovement");
            viewmovementItem.Title = Lang.Get("vr_viewmovement") + ": " + Engine.VRViewMovement + "%";

            var sensitivityItem = items.First(x => (string)x.Tag == "sensitivity");
            sensitivityItem.Title = Lang.Get("vr_sensitivity") + ": " + Engine.VRSensitivity + "%";
        }

        /// <summary>
        /// The values are written with the invariant culture under fixed keys, and
        /// LoadCustomVRSettings reads them back from the same keys.
        /// </summary>
        private void SaveCustomVRSettings()
        {
            IsoStorage.Save("vr_eyedistance_value", Engine.VREyeDistance.ToString(CultureInfo.InvariantCulture));
            IsoStorage.Save("vr_scale_value", Engine.VREyeScale.ToString(CultureInfo.InvariantCulture));
            IsoStorage.Save("vr_distortion1_value", Engine.VRDistortion1.ToString(CultureInfo.InvariantCulture));
            IsoStorage.Save("vr_distortion2_value", Engine.VRDistortion2.ToString(CultureInfo.InvariantCulture));
            IsoStorage.Save("vr_viewmovement_value", Engine.VRViewMovement.ToString(CultureInfo.InvariantCulture));
            IsoStorage.Save("vr_sensitivity_value", Engine.VRSensitivity.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The defaults apply only when a key has never been saved. For example, a first "custom"
        /// selection gives scale 65, view movement 20 and sensitivity 50.
        /// </summary>
        private void LoadCustomVRSettings()
        {
            Engine.VREyeDistance = Convert.ToInt32(IsoStorage.Load("vr_eyedistance_value") ?? "50");
            Engine.VREyeScale = Convert.ToInt32(IsoStorage.Load("vr_scale_value") ?? "65");
            Engine.VRDistortion1 = Convert.ToInt32(IsoStorage.Load("vr_distortion1_value") ?? "15");
            Engine.VRDistortion2 = Convert.ToInt32(IsoStorage.Load("vr_distortion2_value") ?? "16");
            Engine.VRViewMovement = Convert.ToInt32(IsoStorage.Load("vr_viewmovement_value") ?? "20");
            Engine.VRSensitivity = Convert.ToInt32(IsoStorage.Load("vr_sensitivity_value") ?? "50");
        }
    }
}
