/*
 * Adds a Skin tab to the character-select screen. It clones the loadout panel and its header
 * button, then fills the clone with three sliders bound to the selected survivor's color entries.
 * The Rebuild hook tells panels apart by name: the clone gets a skin row plus slider rows, while
 * any other panel runs the normal rebuild and then has its last row removed. Sliders are kept per
 * survivor so that UpdateSliders, fired by SurvivorConfig after a recolor, can move them to the
 * stored values.
 */
using RoR2;
using RoR2.UI;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using static RoR2.UI.LoadoutPanelController.Row;
using System.Linq;

namespace SkinTuning
{
    public class UI : MonoBehaviour
    {
        /// <summary>
        /// Both names are used for lookups later: Rebuild branches on the panel name, and UIUpdate
        /// finds the button by its name.
        /// </summary>
        const string panel = "SkinPanel";
        const string button = "GenericMenuButton (Skin)";
        /// <summary>
        /// Replaced on each character-select Awake. Unity's null check makes it false once the
        /// screen's objects are destroyed.
        /// </summary>
        GameObject skinPanel;

        /// <summary>
        /// Maps a survivor to its sliders, keyed by color name. Each rebuild overwrites the
        /// entries, so only the latest sliders are kept.
        /// </summary>
        readonly Dictionary<SurvivorIndex, Dictionary<string, Slider>> survivorSliders = new Dictionary<SurvivorIndex, Dictionary<string, Slider>>();
        static readonly GameObject sliderPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/SettingsEntryButton, Slider.prefab").WaitForCompletion();
        /// <summary>
        /// Pass-through row hooks by default; Main swaps in the scrollable lobby handlers when that
        /// plugin is loaded.
        /// </summary>
        internal static On.RoR2.UI.LoadoutPanelController.Row.hook_ctor ctor = (orig, self, arg1, arg2, arg3) => orig(self, arg1, arg2, arg3);
        internal static On.RoR2.UI.LoadoutPanelController.Row.hook_FinishSetup setup = (orig, self, arg1) => orig(self, arg1);

        public UI()
        {
            On.RoR2.UI.CharacterSelectController.Awake +=UIBuilder;
            On.RoR2.UI.LoadoutPanelController.Rebuild += RebuildLoadoutPanels;
            On.RoR2.UI.CharacterSelectController.UpdateSurvivorInfoPanel += UIUpdate;
            Main.survivorConfig.OnSkinColorUpdated += UpdateSliders;
            // Every loadout panel, including the clone, rebuilds when enabled, so switching tabs
            // shows the rows for the current body.
            On.RoR2.UI.LoadoutPanelController.OnEnable += (orig, self) =>
            {
                orig(self);
                self.Rebuild();
            };
        }

        void UIBuilder(On.RoR2.UI.CharacterSelectController.orig_Awake orig, CharacterSelectController self)
        {
            orig(self);

            var panel = GameObject.Find("LoadoutPanel");
            var button = GameObject.Find("GenericMenuButton (Loadout)");
            // The clone shares the original's parent; its name is what RebuildLoadoutPanels
            // checks.
            skinPanel = Instantiate(panel, panel.transform.parent);
            skinPanel.name = UI.panel;

            var skinButton = Instantiate(button, button.transform.parent);
            skinButton.name = UI.button;

            var header = new HGHeaderNavigationController.Header
            {
                headerName = "Skin",
                headerButton = skinButton.GetComponent<HGButton>(),
                headerRoot = skinPanel,
                tmpHeaderText = skinButton.GetComponentInChildren<HGTextMeshProUGUI>()
            };

            var headerController = button.transform.parent.GetComponent<HGHeaderNavigationController>();
            // With the header appended, the navigation controller shows the clone when the new
            // button is pressed.
            HG.ArrayUtils.ArrayAppend(ref headerController.headers, ref header);
            // The coroutine runs on the character select controller.
            self.StartCoroutine(RemoveLightTint());
        }

        void RebuildLoadoutPanels(On.RoR2.UI.LoadoutPanelController.orig_Rebuild orig, LoadoutPanelController self)
        {
            var bodyIndex = self.currentDisplayData.bodyIndex;
            var survivorIndex = SurvivorCatalog.GetSurvivorIndexFromBodyIndex(bodyIndex);
            var rows = self.rows;

            if (self.name == panel)
            {
                // With no entry, the method returns without calling orig, so the clone is left as
                // it was.
                if (!Main.survivorConfig.entries.TryGetValue(survivorIndex, out var _))
                    return;

                self.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
                On.RoR2.UI.LoadoutPanelController.Row.FinishSetup -= setup;

                // The skin row is created before DestroyRows and added after it, so only the old
                // rows are disposed.
                var row = FromSkin(self, bodyIndex);
                var rowTransform = row.rowPanelTransform;
                var buttonContainer = row.buttonContainerTransform;
                self.DestroyRows();

                rows.Add(row);
                // Null-conditional lookups, because these children may be absent.
                rowTransform.Find("Panel")?.gameObject.SetActive(false);
                rowTransform.Find("SlotLabel")?.gameObject.SetActive(false);
                rowTransform.Find("LabelContainer")?.gameObject.SetActive(false);
                buttonContainer.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(12, 12, 0, 0);

                // The row constructor hook stays detached while the slider rows are created and is
                // attached again right after.
                On.RoR2.UI.LoadoutPanelController.Row.ctor -= ctor;
                AddSlider(Main.survivorConfig.entries[survivorIndex].R, "Red", self, rows);
                AddSlider(Main.survivorConfig.entries[survivorIndex].G, "Green", self, rows);
                AddSlider(Main.survivorConfig.entries[survivorIndex].B, "Blue", self, rows);
                On.RoR2.UI.LoadoutPanelController.Row.ctor += ctor;
                On.RoR2.UI.LoadoutPanelController.Row.FinishSetup += setup;
            }
            else
            {
                orig(self);
                if (rows.Any())
                {
                    rows.Last().Dispose();
                    rows.RemoveAt(rows.Count - 1);
                }
            }
        }

        void AddSlider(ConfigEntry<float> entry, string title, LoadoutPanelController self, List<LoadoutPanelController.Row> rows)
        {
            var bodyIndex = self.currentDisplayData.bodyIndex;
            var survivorIndex = SurvivorCatalog.GetSurvivorIndexFromBodyIndex(bodyIndex);
            var row = new LoadoutPanelController.Row(self, bodyIndex, title)
            {
                userProfile = null
            };

            var rowTransform = row.rowPanelTransform;
            var buttonContainer = row.buttonContainerTransform;

            rows.Add(row);
            // These lookups have no null guard and throw if a child is missing.
            rowTransform.Find("Panel").gameObject.SetActive(false);
            rowTransform.Find("SlotLabel").gameObject.SetActive(false);
            buttonContainer.Find("Spacer").gameObject.SetActive(false);
            row.choiceHighlightRect.gameObject.SetActive(false);

            var layoutGroup = buttonContainer.GetComponent<HorizontalLayoutGroup>();
            layoutGroup.childForceExpandWidth = true;
            layoutGroup.padding = new RectOffset(8, 8, 0, 0);

            var sliderObject = Instantiate(sliderPrefab, buttonContainer);
            sliderObject.GetComponent<HGButton>().updateTextOnHover = false;

            var display = sliderObject.GetComponent<SettingsSlider>();
            display.nameLabel.token = title;

            display.transform.Find("SliderControl").GetComponent<RectTransform>().anchorMin = new Vector2(0.225f, 0f);

            var slider = display.slider;
            var valueDisplay = display.valueText;

            // Removes the prefab's listeners and destroys SettingsSlider, so the settings
            // behaviour stops driving the slider and only the listener below reacts to value
            // changes.
            slider.onValueChanged.RemoveAllListeners();

            Destroy(display);

            slider.minValue = SurvivorConfig.min;
            slider.maxValue = SurvivorConfig.max;

            // Writes back only when the value differs, which ends the cycle: dragging to 300.4
            // stores 300, the recolor event sets the slider to 300, and the listener sees equal
            // values and stops.
            slider.onValueChanged.AddListener((value) =>
            {
                valueDisplay.text = value.ToString("0");
                if (value != entry.Value)
                    entry.Value = Mathf.Round(value);
            });

            // Setting the value fires the listener, which fills in the text; the values already
            // match, so nothing is written back.
            slider.value = entry.Value;
            RegisterSliders(survivorIndex, slider, title);
        }

        /// <summary>
        /// Waits until the end of the frame, then replaces the light's color with a gray of the
        /// same brightness, e.g. (1, 0.5, 0.5) has grayscale ≈0.65 and becomes ≈(0.65, 0.65, 0.65,
        /// 0.65).
        /// </summary>
        internal static IEnumerator RemoveLightTint()
        {
            yield return new WaitForEndOfFrame();

            Light light = GameObject.Find("Directional Light")?.GetComponent<Light>();
            if (light != null)
                light.color = Color.white * light.color.grayscale;
        }

        void UIUpdate(On.RoR2.UI.CharacterSelectController.orig_UpdateSurvivorInfoPanel orig, CharacterSelectController self)
        {
            // Runs before orig. The button must exist under the subheader path, or Find returns
            // null and this line throws. The button takes the first primary color and the
            // localized skin label.
            GameObject skinButton = self.activeSurvivorInfoPanel.transform.Find("SubheaderPanel (Overview, Skills, Loadout)").Find(button).gameObject;
            skinButton.GetComponent<Image>().color = self.primaryColorImages.First().color;
            skinButton.transform.Find("ButtonText").GetComponent<HGTextMeshProUGUI>().text = Language.GetString("LOADOUT_SKIN");

            orig(self);
        }

        void UpdateSliders(SurvivorIndex survivorIndex)
        {
            if (!Main.survivorConfig.entries.TryGetValue(survivorIndex, out var entry))
            {
                Debug.LogWarning($"No config entry found for SurvivorIndex: {survivorIndex}");
                return;
            }

            // Skips when the panel is gone or no sliders were registered for this survivor.
            if (skinPanel && survivorSliders.TryGetValue(survivorIndex, out var sliders))
            {
                foreach (var pair in sliders)
                {
                    string sliderName = pair.Key;
                    Slider slider = pair.Value;

                    // Sliders from a closed screen compare equal to null under Unity's operator
                    // and are skipped.
                    if (slider == null)
                    {
                        Debug.LogWarning($"Slider is null for SurvivorIndex: {survivorIndex}, SliderName: {sliderName}");
                        continue;
                    }

                    // Update slider values based on slider name
                    switch (sliderName)
                    {
                        case "Red":
                            // The listener then sees a matching value and writes nothing back.
                            slider.value = entry.R.Value;
                            break;
                        case "Green":
                            slider.value = entry.G.Value;
                            break;
                        case "Blue":
                            slider.value = entry.B.Value;
                            break;
                        default:
                            Debug.LogWarning($"Unknown slider name: {sliderName}");
                            break;
                    }
                }
                LayoutRebuilder.MarkLayoutForRebuild(skinPanel.transform as RectTransform);
            }
        }

        void RegisterSliders(SurvivorIndex survivorIndex, Slider slider, string sliderName)
        {
            if (survivorSliders.TryGetValue(survivorIndex, out var sliders))
            {
                // A later registration under the same name replaces the earlier slider.
                sliders[sliderName] = slider;
            }
            else
            {
                survivorSliders[survivorIndex] = new Dictionary<string, Slider>
                {
                    { sliderName, slider }
                };
            }
        }
    }
}
