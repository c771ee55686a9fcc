/*
 * Entry point for the plugin. It waits for RoR2Application.onLoad, when the catalogs and language
 * strings are ready, and then builds the shared color config, the character-select UI and the
 * optional integrations. survivorConfig must be assigned before UI is constructed, because UI's
 * constructor subscribes to its OnSkinColorUpdated event. Each integration runs only when its
 * plugin GUID is present in the chainloader.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace SkinTuning
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Main : BaseUnityPlugin
    {
        public const string PluginGUID = "BelviDor.SkinTuner";
        public const string PluginAuthor = "BelviDor";
        public const string PluginName = "SkinTuner";
        public const string PluginVersion = "1.1.0";

        public static SurvivorConfig survivorConfig;

        public void Awake()
        {
            RoR2Application.onLoad += () => 
            {
                survivorConfig = new SurvivorConfig(Config);

                new UI();

                if (Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions"))
                    AddSliders();

                if (Chainloader.PluginInfos.ContainsKey("com.KingEnderBrine.ScrollableLobbyUI"))
                    ChangeHook();
            };
        }

        /// <summary>
        /// NoInlining keeps this body, which uses the optional settings plugin's types, out of
        /// Awake, so it is only compiled when called, after that plugin has been found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddSliders()
        {
            foreach(var survivorDef in SurvivorCatalog.orderedSurvivorDefs) 
            {
                // Entries were built from this same survivor list, so the indexer finds every key.
                var config = survivorConfig.entries[survivorDef.survivorIndex];

                // The slider range and whole-number steps match the config's 0–765 acceptable
                // range.
                var sliderConfig = new StepSliderConfig
                {
                    min = SurvivorConfig.min,
                    max = SurvivorConfig.max,
                    increment = 1f
                };

                // Each slider edits the bound ConfigEntry directly, so its SettingChanged handler
                // recolors the survivor as the value moves.
                ModSettingsManager.AddOption(new StepSliderOption(config.R, sliderConfig));
                ModSettingsManager.AddOption(new StepSliderOption(config.G, sliderConfig));
                ModSettingsManager.AddOption(new StepSliderOption(config.B, sliderConfig));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ChangeHook()
        {
            // Detaches the other plugin's loadout-panel handler and calls it instead only for the
            // object named LoadoutPanel, after each character select awakes, with a no-op passed
            // as orig; the cloned SkinPanel never receives that handler.
            On.RoR2.UI.LoadoutPanelController.Awake -= ScrollableLobbyUI.UIHooks.LoadoutPanelControllerAwake;
            On.RoR2.UI.CharacterSelectController.Awake += (orig, self) =>
            {
                orig(self);
                ScrollableLobbyUI.UIHooks.LoadoutPanelControllerAwake(_ => { }, GameObject.Find("LoadoutPanel").GetComponent<LoadoutPanelController>());
            };

            // Stored on UI so that RebuildLoadoutPanels can detach these row hooks while it builds
            // the skin rows and attach them again afterwards.
            UI.ctor = ScrollableLobbyUI.UIHooks.LoadoutPanelControllerRowCtor;
            UI.setup = ScrollableLobbyUI.UIHooks.LoadoutPanelControllerRowFinishSetup;
        }
    }
}
