// The host's part, played on the stand-ins in stubs/: the mod loader (the companions' plug-in
// infos, creating and waking Main) and the game (survivors, skins, deployables, the
// character-select screen). Takes survivor display names as arguments.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RoR2;
using RoR2.Loadout;
using RoR2.UI;
using ScrollableLobbyUI;
using SkinTuning;
using UnityEngine;
using UnityEngine.UI;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: example NAME...");
    return 1;
}
Host.Boot(true, true, args);
// Survivor 0 is the first name given, which LoadSurvivors registered with body index 100.
var first = (SurvivorIndex)0;
var entries = Main.survivorConfig.entries[first];
foreach (var entry in Main.survivorConfig.entries.Values)
    Console.WriteLine($"[{entry.R.Definition.Section}] {entry.R.Value} {entry.G.Value} {entry.B.Value}");

// The Value setter clamps 510 to the entry's acceptable range, if it was bound with one, and
// raises SettingChanged only when the stored value actually changes.
entries.R.Value = 510;
new BodyLoadoutManager().SetSkinIndex(SurvivorCatalog.GetBodyIndexFromSurvivorIndex(first), 0);
Console.WriteLine($"Skin material: {Host.SkinMaterial(first).color}");
// The same survivor's turret under two new masters, one with a PlayerCharacterMasterController and
// one without; both materials start white at alpha 0.5, so the printed colors can be compared.
Console.WriteLine($"Player's turret: {Host.Turret(first, true).color}");
Console.WriteLine($"Other master's turret: {Host.Turret(first, false).color}");

Console.WriteLine($"Mod-settings options: {ModSettingsManager.options.Count}");
foreach (var option in ModSettingsManager.options.Take(3))
    Console.WriteLine($"  {option.entry.Definition.Section}.{option.entry.Definition.Key}: {option.config.min} to {option.config.max} step {option.config.increment}");

StandInGame.OpenCharacterSelect(first);
// Looked up before the Skin header is chosen, because ChooseHeader("Skin") deactivates
// LoadoutPanel, the Loadout header's root, and Find matches only active objects.
var loadout = GameObject.Find("LoadoutPanel").GetComponent<LoadoutPanelController>();
GameObject.Find("SubheaderPanel (Overview, Skills, Loadout)").GetComponent<HGHeaderNavigationController>().ChooseHeader("Skin");
var skin = GameObject.Find("SkinPanel").GetComponent<LoadoutPanelController>();
// The setter clamps to the slider's minValue..maxValue and calls onValueChanged listeners only on
// a change; with the default range 0 to 1, 600.4 would become 1.
skin.rows[1].rowPanelTransform.GetComponentInChildren<Slider>().value = 600.4f;
Console.WriteLine("Skin panel rows: " + string.Join(", ", skin.rows.Select(Host.Describe)));
Console.WriteLine("Loadout panel rows: " + string.Join(", ", loadout.rows.Select(Host.Describe)));
var button = GameObject.Find("GenericMenuButton (Skin)");
Console.WriteLine($"Skin button: {button.GetComponentInChildren<HGTextMeshProUGUI>().text} {button.GetComponent<Image>().color}");
Console.WriteLine($"Light: {GameObject.Find("Directional Light").GetComponent<Light>().color}");
Console.WriteLine($"Skin material: {Host.SkinMaterial(first).color}");
entries.G.Value = 100;
Console.WriteLine($"After Green is set to 100: {Host.Describe(skin.rows[2])}");
Console.WriteLine("LoadoutPanelControllerAwake ran for: " + string.Join(", ", UIHooks.panels.Select(p => p.name)));
return 0;

public static class Host
{
    public static void Boot(bool riskOfOptions, bool scrollableLobbyUI, params string[] names)
    {
        StandInGame.Start();
        if (riskOfOptions)
            Chainloader.PluginInfos["com.rune580.riskofoptions"] = new BepInEx.PluginInfo();
        if (scrollableLobbyUI)
        {
            Chainloader.PluginInfos["com.KingEnderBrine.ScrollableLobbyUI"] = new BepInEx.PluginInfo();
            // What that plug-in does on its own load.
            On.RoR2.UI.LoadoutPanelController.Awake += UIHooks.LoadoutPanelControllerAwake;
            On.RoR2.UI.LoadoutPanelController.Row.ctor += UIHooks.LoadoutPanelControllerRowCtor;
            On.RoR2.UI.LoadoutPanelController.Row.FinishSetup += UIHooks.LoadoutPanelControllerRowFinishSetup;
        }
        new GameObject("BepInEx_Manager").AddComponent<Main>().Awake();
        StandInGame.LoadSurvivors(names);
        // Start set onLoad to null and it is invoked without a null check, so at least one handler
        // must be subscribed by now or this throws.
        RoR2Application.onLoad();
    }

    /// <summary>
    /// LoadSurvivors gives each body exactly one skin with one renderer; a survivor index without a
    /// body yields an empty skin array, so the indexing throws.
    /// </summary>
    public static Material SkinMaterial(SurvivorIndex survivor) =>
        SkinCatalog.GetBodySkinDefs(SurvivorCatalog.GetBodyIndexFromSurvivorIndex(survivor))[0].rendererInfos[0].defaultMaterial;

    public static CharacterMaster Master(SurvivorIndex survivor, bool player)
    {
        var master = new GameObject("Master").AddComponent<CharacterMaster>();
        master.backupBodyIndex = SurvivorCatalog.GetBodyIndexFromSurvivorIndex(survivor);
        if (player) master.playerCharacterMasterController = master.gameObject.AddComponent<PlayerCharacterMasterController>();
        return master;
    }

    /// <summary>Adds an engineer turret, its model under a ModelLocator, for a new master of the
    /// survivor; returns the turret's material.</summary>
    public static Material Turret(SurvivorIndex survivor, bool player)
    {
        var turret = new GameObject("EngiTurret").AddComponent<Deployable>();
        var model = new GameObject("mdlEngiTurret");
        model.transform.parent = turret.transform;
        var material = new Material { color = new Color(1f, 1f, 1f, 0.5f) };
        model.AddComponent<SkinnedMeshRenderer>().materials = new[] { material };
        turret.gameObject.AddComponent<ModelLocator>().modelTransform = model.transform;
        // Added only once the ModelLocator points at the model, so an AddDeployable hook can reach
        // the renderer, and the returned material, through modelTransform.
        Master(survivor, player).AddDeployable(turret, DeployableSlot.EngiTurret);
        return material;
    }

    /// <summary>A row's title, and a slider row's value and value label.</summary>
    public static string Describe(LoadoutPanelController.Row row)
    {
        var title = row.rowPanelTransform.GetComponentInChildren<LanguageTextMeshController>().token;
        var slider = row.rowPanelTransform.GetComponentInChildren<Slider>();
        // A null or destroyed Slider is false under Object's bool operator, so a plain row gives
        // its untranslated title token alone; a slider row adds the value and the first text label
        // under the row.
        return slider ? $"{title} {slider.value} {row.rowPanelTransform.GetComponentInChildren<TMPro.TextMeshProUGUI>().text}" : title;
    }
}
