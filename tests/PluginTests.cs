/*
 * Checks the skin-tint plugin end to end, with each test booting a fresh host from a list of
 * survivor display names. The tests then drive the config entries in Main.survivorConfig,
 * character select, deployables and the two optional mod integrations, and check the resulting
 * colours, slider rows and registered options. Colour channels hold values from 0 to 765, where
 * 255 is neutral, so a channel's multiplier is its value divided by 255. The tests also check that
 * material alpha is left as it was.
 */
using System.Collections.Generic;
using System.Linq;
using RiskOfOptions;
using RoR2;
using RoR2.Loadout;
using RoR2.Projectile;
using RoR2.UI;
using ScrollableLobbyUI;
using SkinTuning;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One class, so the tests run one at a time; each starts a new game through Host.Boot.
public class PluginTests
{
    /// <summary>
    /// The first survivor in catalog order; most tests tint and inspect only this one.
    /// </summary>
    static readonly SurvivorIndex first = 0;

    /// <summary>
    /// Compares all four channels within 1e-4, so results such as 600/255 do not fail on float
    /// rounding.
    /// </summary>
    static void AssertColor(float r, float g, float b, float a, Color color) =>
        Assert.Equal(new[] { r, g, b, a }, new[] { color.r, color.g, color.b, color.a }, (x, y) => System.Math.Abs(x - y) < 1e-4);

    /// <summary>
    /// Opens character select on the first survivor and switches the header to the Skin tab,
    /// returning the panel whose rows hold the colour sliders.
    /// </summary>
    static LoadoutPanelController OpenSkinTab()
    {
        StandInGame.OpenCharacterSelect(first);
        GameObject.Find("SubheaderPanel (Overview, Skills, Loadout)").GetComponent<HGHeaderNavigationController>().ChooseHeader("Skin");
        return GameObject.Find("SkinPanel").GetComponent<LoadoutPanelController>();
    }

    [Fact]
    public void SectionsAreCleanedDisplayNamesWithNeutralDefaultsAndRange()
    {
        Host.Boot(false, false, "<color=#ff0000>Commando</color>", "Huntress", " Commando ", "[Loader]", "\"Ban\\ndit's\"");
        var entries = Main.survivorConfig.entries.Values.ToList();

        Assert.Equal(new[] { "Commando", "Huntress", "Commando_1", "Loader", "Bandits" }, entries.Select(e => e.R.Definition.Section));
        Assert.All(entries, e => Assert.Equal("Red 255 Green 255 Blue 255", $"{e.R.Definition.Key} {e.R.Value} {e.G.Definition.Key} {e.G.Value} {e.B.Definition.Key} {e.B.Value}"));
        // Out-of-range writes are clamped: 1000 becomes the 765 ceiling (three times 255) and -5
        // becomes 0.
        entries[0].R.Value = 1000;
        entries[0].G.Value = -5;
        Assert.Equal((765f, 0f), (entries[0].R.Value, entries[0].G.Value));
    }

    [Fact]
    public void SkinTintFollowsTheEntriesAndBodyAndSkinPicks()
    {
        Host.Boot(false, false, "Commando", "Huntress");
        var updated = new List<SurvivorIndex>();
        Main.survivorConfig.OnSkinColorUpdated += updated.Add;
        var material = Host.SkinMaterial(first);
        var body = SurvivorCatalog.GetBodyIndexFromSurvivorIndex(first);

        // Green 0 out of 255 gives a green multiplier of 0 while red and blue stay at 1; only the
        // first survivor's material changes, and alpha 0.8 is kept.
        Main.survivorConfig.entries[first].G.Value = 0;
        AssertColor(1, 0, 1, 0.8f, material.color);
        AssertColor(1, 1, 1, 0.8f, Host.SkinMaterial((SurvivorIndex)1).color);
        // Blanking the colour first shows that the body-preference change reapplies the tint,
        // while alpha 0.3 is preserved.
        material.color = new Color(0, 0, 0, 0.3f);
        new GameObject("User").AddComponent<NetworkUser>().SetBodyPreference(body);
        AssertColor(1, 0, 1, 0.3f, material.color);
        material.color = new Color(0, 0, 0, 0.3f);
        new BodyLoadoutManager().SetSkinIndex(body, 0);
        AssertColor(1, 0, 1, 0.3f, material.color);
        new BodyLoadoutManager().SetSkinIndex((BodyIndex)0, 0);
        // Exactly three notifications are expected, all for the first survivor.
        Assert.Equal(new[] { first, first, first }, updated);
    }

    static Material Deploy(DeployableSlot slot, bool asProjectile)
    {
        var deployable = new GameObject("Deployable").AddComponent<Deployable>();
        // A projectile keeps its renderer on the ghost object, otherwise the renderer sits on the
        // deployable itself, so both lookups are exercised.
        var holder = asProjectile ? deployable.gameObject.AddComponent<ProjectileController>().ghost = new GameObject("Ghost") : deployable.gameObject;
        var material = new Material { color = new Color(1f, 1f, 1f, 0.5f) };
        holder.AddComponent<MeshRenderer>().materials = new[] { material };
        Host.Master(first, true).AddDeployable(deployable, slot);
        return material;
    }

    [Fact]
    public void DeployablesTakeTheOwnersColourInTheirSlotsOnly()
    {
        Host.Boot(false, false, "Engineer");
        // 510 is twice 255, so tinted materials expect a red multiplier of 2.
        Main.survivorConfig.entries[first].R.Value = 510;

        AssertColor(2, 1, 1, 0.5f, Host.Turret(first, true).color);
        AssertColor(1, 1, 1, 0.5f, Host.Turret(first, false).color);
        AssertColor(2, 1, 1, 0.5f, Deploy((DeployableSlot)15, true).color);
        AssertColor(2, 1, 1, 0.5f, Deploy(DeployableSlot.LoaderPylon, false).color);
        // Slot 5 stays untinted, so the owner's colour reaches only some slots.
        AssertColor(1, 1, 1, 0.5f, Deploy((DeployableSlot)5, false).color);
    }

    [Fact]
    public void SkinTabSlidersAndEntriesFollowEachOtherWithoutCompanions()
    {
        Host.Boot(false, false, "Commando", "Huntress");
        var entries = Main.survivorConfig.entries[first];
        var skin = OpenSkinTab();

        Assert.Equal(new[] { "LOADOUT_SKIN", "Red 255 255", "Green 255 255", "Blue 255 255" }, skin.rows.Select(Host.Describe));
        // 600.4 settles on the whole value 600 in both the row and the entry, and writing 100 to
        // the entry moves its slider too.
        skin.rows[1].rowPanelTransform.GetComponentInChildren<Slider>().value = 600.4f;
        entries.G.Value = 100;
        Assert.Equal(new[] { "Red 600 600", "Green 100 100" }, skin.rows.Skip(1).Take(2).Select(Host.Describe));
        Assert.Equal(600f, entries.R.Value);
        AssertColor(600 / 255f, 100 / 255f, 1, 0.8f, Host.SkinMaterial(first).color);
        var button = GameObject.Find("GenericMenuButton (Skin)");
        Assert.Equal("Skin", button.GetComponentInChildren<HGTextMeshProUGUI>().text);
        AssertColor(0.9f, 0.5f, 0.2f, 1, button.GetComponent<Image>().color);
        var light = GameObject.Find("Directional Light").GetComponent<Light>().color;
        // The scene light must stay grey, with all channels equal.
        Assert.True(light.r == light.g && light.g == light.b);
    }

    [Fact]
    public void LoadoutPanelLosesItsSkinRow()
    {
        Host.Boot(false, false, "Commando");
        StandInGame.OpenCharacterSelect(first);
        var loadout = GameObject.Find("LoadoutPanel");

        // Only the primary skill row and a single child remain once the skin row is taken out.
        Assert.Equal(new[] { "LOADOUT_SKILL_PRIMARY" }, loadout.GetComponent<LoadoutPanelController>().rows.Select(Host.Describe));
        Assert.Equal(1, loadout.transform.childCount);
    }

    [Fact]
    public void RiskOfOptionsGetsAStepSliderPerChannelPerSurvivor()
    {
        Host.Boot(true, false, "Commando", "Huntress");
        var entries = Main.survivorConfig.entries[first];

        // Three channel sliders for each of two survivors gives six, each spanning 0 to 765 in
        // steps of 1.
        Assert.Equal(6, ModSettingsManager.options.Count);
        Assert.Equal(new[] { entries.R, entries.G, entries.B }, ModSettingsManager.options.Take(3).Select(o => o.entry));
        Assert.All(ModSettingsManager.options, o => Assert.Equal((0f, 765f, 1f), (o.config.min, o.config.max, o.config.increment)));
    }

    [Fact]
    public void ScrollableLobbyUIAwakeHookRunsForTheLoadoutPanelOnly()
    {
        Host.Boot(false, true, "Commando");
        var skin = OpenSkinTab();

        // The hook records only LoadoutPanel although the skin panel was opened, yet the skin
        // panel still shows its three slider rows.
        Assert.Equal(new[] { "LoadoutPanel" }, UIHooks.panels.Select(p => p.name));
        Assert.Equal(3, skin.rows.Count(row => row.rowPanelTransform.GetComponentInChildren<Slider>()));
    }
}
