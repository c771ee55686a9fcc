// Stand-in for the game (RoR2, HG): its catalogs, the objects and methods that the plug-in uses,
// and StandInGame, the game's own steps that the host drives. Hooked methods run through On.Hooks;
// their own bodies do only what the plug-in can see.
using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RoR2.UI;
using ScrollableLobbyUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Hooks = On.Hooks;
using OnLPC = On.RoR2.UI.LoadoutPanelController;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum SurvivorIndex { None = -1 }
    public enum DeployableSlot { EngiMine, EngiTurret, LoaderPylon, EngiSpiderMine }

    public static class RoR2Application
    {
        public static Action onLoad;
    }

    public class SurvivorDef
    {
        public SurvivorIndex survivorIndex;
        public string displayNameToken;
    }

    public static class SurvivorCatalog
    {
        internal static readonly List<SurvivorDef> survivors = new();
        internal static readonly List<BodyIndex> bodies = new();
        public static IEnumerable<SurvivorDef> orderedSurvivorDefs => survivors;
        public static SurvivorIndex GetSurvivorIndexFromBodyIndex(BodyIndex bodyIndex) => (SurvivorIndex)bodies.IndexOf(bodyIndex);
        public static BodyIndex GetBodyIndexFromSurvivorIndex(SurvivorIndex survivorIndex) => survivorIndex >= 0 && (int)survivorIndex < bodies.Count ? bodies[(int)survivorIndex] : BodyIndex.None;
    }

    public class SkinDef
    {
        public RendererInfo[] rendererInfos;
        public struct RendererInfo { public Material defaultMaterial; }
    }

    public static class SkinCatalog
    {
        internal static readonly Dictionary<BodyIndex, SkinDef[]> skins = new();
        public static SkinDef[] GetBodySkinDefs(BodyIndex bodyIndex) => skins.TryGetValue(bodyIndex, out var defs) ? defs : new SkinDef[0];
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new();
        public static string GetString(string token) => strings.TryGetValue(token, out var s) ? s : token;
    }

    public static class ColorExtensions
    {
        public static Color AlphaMultiplied(this Color color, float multiplier) => new(color.r, color.g, color.b, color.a * multiplier);
    }

    public class UserProfile { }
    public class PlayerCharacterMasterController : MonoBehaviour { }
    public class Deployable : MonoBehaviour { }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class NetworkUser : MonoBehaviour
    {
        /// <summary>
        /// The own body does nothing here, where the game records the user's chosen body.
        /// </summary>
        public void SetBodyPreference(BodyIndex bodyIndex) => Hooks.Chain<On.RoR2.NetworkUser.orig_SetBodyPreference>((self, body) => { })(this, bodyIndex);
    }

    public class CharacterMaster : MonoBehaviour
    {
        public BodyIndex backupBodyIndex;
        public PlayerCharacterMasterController playerCharacterMasterController;
        /// <summary>
        /// The own body does nothing once the hooks are through, where the game adds the deployable
        /// to the master's list and sets the master as its owner.
        /// </summary>
        public void AddDeployable(Deployable deployable, DeployableSlot slot) => Hooks.Chain<On.RoR2.CharacterMaster.orig_AddDeployable>((self, d, s) => { })(this, deployable, slot);
    }

    public static class StandInGame
    {
        /// <summary>A new game process: the stand-ins' static state emptied, then the game's own
        /// language string and the slider prefab registered.</summary>
        public static void Start()
        {
            Hooks.Clear();
            Chainloader.PluginInfos.Clear();
            RoR2Application.onLoad = null;
            SurvivorCatalog.survivors.Clear();
            SurvivorCatalog.bodies.Clear();
            SkinCatalog.skins.Clear();
            Language.strings.Clear();
            ModSettingsManager.options.Clear();
            UIHooks.panels.Clear();
            Language.strings["LOADOUT_SKIN"] = "Skin";

            var prefab = new GameObject("SettingsEntryButton, Slider");
            prefab.AddComponent<HGButton>();
            var settings = prefab.AddComponent<SettingsSlider>();
            settings.nameLabel = prefab.transform.AddChild("NameLabel").gameObject.AddComponent<LanguageTextMeshController>();
            var control = prefab.transform.AddChild("SliderControl").gameObject;
            control.AddComponent<RectTransform>();
            settings.slider = control.AddComponent<Slider>();
            settings.valueText = prefab.transform.AddChild("ValueText").gameObject.AddComponent<HGTextMeshProUGUI>();
            Addressables.assets["RoR2/Base/UI/SettingsEntryButton, Slider.prefab"] = prefab;
            GameObject.scene.Clear();
        }

        /// <summary>A survivor for each display name, with its own body (those below 100 are
        /// monsters'), one skin of one material, and its name string.</summary>
        public static void LoadSurvivors(params string[] displayNames)
        {
            foreach (var displayName in displayNames)
            {
                var index = SurvivorCatalog.survivors.Count;
                var body = (BodyIndex)(100 + index);
                Language.strings[$"SURVIVOR{index}_NAME"] = displayName;
                SurvivorCatalog.survivors.Add(new SurvivorDef { survivorIndex = (SurvivorIndex)index, displayNameToken = $"SURVIVOR{index}_NAME" });
                SurvivorCatalog.bodies.Add(body);
                var material = new Material { color = new Color(1f, 1f, 1f, 0.8f) };
                SkinCatalog.skins[body] = new[] { new SkinDef { rendererInfos = new[] { new SkinDef.RendererInfo { defaultMaterial = material } } } };
            }
        }

        /// <summary>Builds the character-select screen for the survivor and wakes it, then shows the
        /// survivor's info and the first header, as the screen does when it opens.</summary>
        public static CharacterSelectController OpenCharacterSelect(SurvivorIndex survivor)
        {
            var root = new GameObject("CharacterSelectUI");
            root.SetActive(false);
            var select = root.AddComponent<CharacterSelectController>();
            var loadout = root.transform.AddChild("LoadoutPanel").gameObject;
            loadout.AddComponent<LoadoutPanelController>().currentDisplayData.bodyIndex = SurvivorCatalog.GetBodyIndexFromSurvivorIndex(survivor);
            loadout.AddComponent<VerticalLayoutGroup>();
            var info = (select.activeSurvivorInfoPanel = root.transform.AddChild("SurvivorInfoPanel").gameObject).transform;
            select.primaryColorImages = new[] { info.AddChild("Color").gameObject.AddComponent<Image>() };
            select.primaryColorImages[0].color = new Color(0.9f, 0.5f, 0.2f);
            var subheader = info.AddChild("SubheaderPanel (Overview, Skills, Loadout)");
            var button = subheader.AddChild("GenericMenuButton (Loadout)").gameObject;
            button.AddComponent<Image>();
            var text = button.transform.AddChild("ButtonText").gameObject.AddComponent<HGTextMeshProUGUI>();
            text.text = "Loadout";
            var navigation = subheader.gameObject.AddComponent<HGHeaderNavigationController>();
            navigation.headers = new[] { new HGHeaderNavigationController.Header { headerName = "Loadout", headerButton = button.AddComponent<HGButton>(), headerRoot = loadout, tmpHeaderText = text } };
            root.transform.AddChild("Directional Light").gameObject.AddComponent<Light>().color = new Color(1f, 0.9f, 0.6f);

            root.SetActive(true);
            select.UpdateSurvivorInfoPanel();
            navigation.ChooseHeader("Loadout");
            return select;
        }
    }
}

namespace RoR2.Loadout
{
    public class BodyLoadoutManager
    {
        /// <summary>
        /// The own body does nothing here, where the game stores the skin choice for that body in
        /// the loadout.
        /// </summary>
        public void SetSkinIndex(BodyIndex bodyIndex, uint skinIndex) => Hooks.Chain<On.RoR2.Loadout.BodyLoadoutManager.orig_SetSkinIndex>((self, body, skin) => { })(this, bodyIndex, skinIndex);
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghost;
    }
}

namespace RoR2.UI
{
    public class HGButton : MonoBehaviour
    {
        public bool updateTextOnHover = true;
    }

    public class HGTextMeshProUGUI : TMPro.TextMeshProUGUI { }

    public class LanguageTextMeshController : MonoBehaviour
    {
        public string token;
    }

    public class SettingsSlider : MonoBehaviour
    {
        public LanguageTextMeshController nameLabel;
        public Slider slider;
        public TMPro.TextMeshProUGUI valueText;
    }

    public class HGHeaderNavigationController : MonoBehaviour
    {
        public Header[] headers;

        public struct Header
        {
            public string headerName;
            public HGButton headerButton;
            public GameObject headerRoot;
            public TMPro.TextMeshProUGUI tmpHeaderText;
        }

        public void ChooseHeader(string headerName)
        {
            foreach (var header in headers)
                header.headerRoot.SetActive(header.headerName == headerName);
        }
    }

    public class CharacterSelectController : MonoBehaviour
    {
        public GameObject activeSurvivorInfoPanel;
        public Image[] primaryColorImages;

        void Awake() => Hooks.Chain<On.RoR2.UI.CharacterSelectController.orig_Awake>(self => { })(this);
        /// <summary>
        /// The own body does nothing here, so only hooks change the info panel, which the game
        /// fills for the current survivor.
        /// </summary>
        public void UpdateSurvivorInfoPanel() => Hooks.Chain<On.RoR2.UI.CharacterSelectController.orig_UpdateSurvivorInfoPanel>(self => { })(this);
    }

    public class LoadoutPanelController : MonoBehaviour
    {
        public DisplayData currentDisplayData;
        public readonly List<Row> rows = new();

        public struct DisplayData { public BodyIndex bodyIndex; }

        void Awake() => Hooks.Chain<OnLPC.orig_Awake>(self => { })(this);
        void OnEnable() => Hooks.Chain<OnLPC.orig_OnEnable>(self => { })(this);

        /// <summary>
        /// Builds one primary-skill row and then the skin row; the game builds one row per skill
        /// slot before the skin row.
        /// </summary>
        public void Rebuild() => Hooks.Chain<OnLPC.orig_Rebuild>(self =>
        {
            self.DestroyRows();
            var skills = new Row(self, self.currentDisplayData.bodyIndex, "LOADOUT_SKILL_PRIMARY");
            skills.FinishSetup();
            self.rows.Add(skills);
            self.rows.Add(Row.FromSkin(self, self.currentDisplayData.bodyIndex));
        })(this);

        public void DestroyRows()
        {
            foreach (var row in rows) row.Dispose();
            rows.Clear();
        }

        public class Row : IDisposable
        {
            public Transform rowPanelTransform, buttonContainerTransform;
            public RectTransform choiceHighlightRect;
            public UserProfile userProfile;

            public Row(LoadoutPanelController owner, BodyIndex bodyIndex, string titleToken) =>
                Hooks.Chain<OnLPC.Row.orig_ctor>((self, o, b, title) => self.Build(o, title))(this, owner, bodyIndex, titleToken);

            void Build(LoadoutPanelController owner, string titleToken)
            {
                rowPanelTransform = owner.transform.AddChild("Row");
                rowPanelTransform.AddChild("Panel");
                rowPanelTransform.AddChild("SlotLabel").gameObject.AddComponent<LanguageTextMeshController>().token = titleToken;
                buttonContainerTransform = rowPanelTransform.AddChild("ButtonContainer");
                buttonContainerTransform.gameObject.AddComponent<HorizontalLayoutGroup>();
                buttonContainerTransform.AddChild("Spacer");
                choiceHighlightRect = rowPanelTransform.AddChild("ChoiceHighlightRect").gameObject.AddComponent<RectTransform>();
            }

            public static Row FromSkin(LoadoutPanelController owner, BodyIndex bodyIndex)
            {
                var row = new Row(owner, bodyIndex, "LOADOUT_SKIN");
                row.FinishSetup();
                return row;
            }

            public void FinishSetup(bool addWIPIcons = false) => Hooks.Chain<OnLPC.Row.orig_FinishSetup>((self, wip) => { })(this, addWIPIcons);
            public void Dispose() => UnityEngine.Object.Destroy(rowPanelTransform.gameObject);
        }
    }
}

namespace HG
{
    public static class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, ref T value)
        {
            Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = value;
        }
    }
}
