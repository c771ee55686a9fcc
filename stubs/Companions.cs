// Stand-ins for the two optional companion plug-ins: RiskOfOptions (a mod-settings menu that keeps
// the options added to it) and ScrollableLobbyUI (its loadout-panel hooks, which call orig).
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using RoR2;
using RoR2.UI;
using LPC = On.RoR2.UI.LoadoutPanelController;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static readonly List<StepSliderOption> options = new();
        /// <summary>
        /// The option is only kept in this list; RiskOfOptions also ties it to the calling mod and
        /// shows it in its settings menu.
        /// </summary>
        public static void AddOption(StepSliderOption option) => options.Add(option);
    }
}

namespace RiskOfOptions.Options
{
    public class StepSliderOption
    {
        public readonly ConfigEntry<float> entry;
        public readonly StepSliderConfig config;
        public StepSliderOption(ConfigEntry<float> configEntry, StepSliderConfig config) { entry = configEntry; this.config = config; }
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class StepSliderConfig
    {
        public float min, max, increment;
    }
}

namespace ScrollableLobbyUI
{
    public static class UIHooks
    {
        /// <summary>The panels that LoadoutPanelControllerAwake was called for.</summary>
        public static readonly List<LoadoutPanelController> panels = new();

        public static void LoadoutPanelControllerAwake(LPC.orig_Awake orig, LoadoutPanelController self)
        {
            orig(self);
            panels.Add(self);
        }

        public static void LoadoutPanelControllerRowCtor(LPC.Row.orig_ctor orig, LoadoutPanelController.Row self, LoadoutPanelController owner, BodyIndex bodyIndex, string titleToken) => orig(self, owner, bodyIndex, titleToken);
        public static void LoadoutPanelControllerRowFinishSetup(LPC.Row.orig_FinishSetup orig, LoadoutPanelController.Row self, bool addWIPIcons) => orig(self, addWIPIcons);
    }
}
