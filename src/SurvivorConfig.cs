/*
 * Creates one Red/Green/Blue config triple for each survivor, stores them in entries keyed by
 * survivor index, and writes the resulting color onto the default materials of every skin of that
 * survivor's body. Recoloring happens when a value changes, when a player picks a body and when a
 * skin is chosen, and each run raises OnSkinColorUpdated so that UI can sync its sliders. The
 * constructor also installs the game hooks and creates Deployables, so it relies on the catalogs
 * already being loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using RoR2;
using RoR2.Loadout;
using UnityEngine;

namespace SkinTuning 
{
    public class SurvivorConfig
    {
        /// <summary>
        /// A value of 255 maps to a multiplier of 1, which leaves the material's color as it is;
        /// larger values push components above 1.
        /// </summary>
        public const float threshold = 255f;

        public const float min = 0f;
        /// <summary>
        /// A max of 765 lets each channel go up to three times the base color.
        /// </summary>
        public const float max = threshold * 3;

        public event Action<SurvivorIndex> OnSkinColorUpdated;

        public readonly Dictionary<SurvivorIndex, ColorEntry> entries = new();

        public SurvivorConfig(ConfigFile config)
        {
            var range = new AcceptableValueRange<float>(min, max);

            foreach (var survivor in SurvivorCatalog.orderedSurvivorDefs)
            {
                Debug.Log(survivor.displayNameToken);
                // The section name is the localized display name with escape sequences,
                // backslashes, quotes, brackets and rich-text tags stripped out.
                var name = RemoveColorTags(Language.GetString(survivor.displayNameToken).Trim().Replace("\\n", "").Replace("\\t", "").Replace("\\", "").Replace("\"", "").Replace("'", "").Replace("[", "").Replace("]", ""));
                // Two survivors whose cleaned names match get separate sections.
                name = HandleDupeSurvivors(config, name);
                var survivorIndex = survivor.survivorIndex;
                var bodyIndex = SurvivorCatalog.GetBodyIndexFromSurvivorIndex(survivorIndex);

                ConfigEntry<float> Value(string color)
                {
                    var description = $"How {color.ToLower()} the skin color is for {name}." + $" Going over {threshold} will make the skin incandescent.";

                    // The default of 255 means a survivor with no saved value keeps its normal
                    // look.
                    var entry = config.Bind(
                        name,
                        color,
                        threshold,
                        new ConfigDescription(description, range)
                        );

                    // Any change to the value, whether from the file or from a menu, recolors the
                    // survivor immediately.
                    entry.SettingChanged += (_, _) => UpdateSkinColor(survivorIndex, bodyIndex);

                    return entry;
                }

                entries[survivorIndex] = new ColorEntry(
                    Value("Red"),
                    Value("Green"),
                    Value("Blue")
                );
            }

            On.RoR2.NetworkUser.SetBodyPreference += OnBodyChanged;
            On.RoR2.Loadout.BodyLoadoutManager.SetSkinIndex += OnSkinChanged;
            new Deployables();
        }

        void OnBodyChanged(On.RoR2.NetworkUser.orig_SetBodyPreference orig, NetworkUser self, BodyIndex bodyIndex)
        {
            orig(self, bodyIndex);
            UpdateSkinColor(bodyIndex);
        }

        public void OnSkinChanged(On.RoR2.Loadout.BodyLoadoutManager.orig_SetSkinIndex orig, BodyLoadoutManager self, BodyIndex bodyIndex, uint skinIndex) 
        { 
            orig(self, bodyIndex, skinIndex);
            UpdateSkinColor(bodyIndex);
        }

        /// <summary>
        /// Survivors with no entry are skipped without raising the event. Only each renderer info's
        /// defaultMaterial is recolored, and its own alpha is kept.
        /// </summary>
        public void UpdateSkinColor(SurvivorIndex survivorIndex, BodyIndex bodyIndex)
        {
            if (!entries.ContainsKey(survivorIndex))
                return;

            var color = (Color)entries[survivorIndex];
            foreach(var skinDef in SkinCatalog.GetBodySkinDefs(bodyIndex)) 
            {
                foreach (var rendererInfo in skinDef.rendererInfos)
                {
                    if (rendererInfo.defaultMaterial != null)
                    {
                        rendererInfo.defaultMaterial.color = new Color(color.r, color.g, color.b, rendererInfo.defaultMaterial.color.a);
                    }
                }
            }

            OnSkinColorUpdated?.Invoke(survivorIndex);
        }

        /// <summary>
        /// Used by the hooks, which only know the body; the survivor index is looked up from it.
        /// </summary>
        public void UpdateSkinColor(BodyIndex bodyIndex)
        {
            UpdateSkinColor(SurvivorCatalog.GetSurvivorIndexFromBodyIndex(bodyIndex), bodyIndex);
        }

        public string HandleDupeSurvivors(ConfigFile config, string name)
        {
            var result = name;
            int i = 0;
            // If "Name" is already a section of a bound entry, this tries "Name_1", then "Name_2",
            // and so on, until it finds an unused one. Survivors bound earlier in the constructor
            // loop count as taken.
            while (config.Keys.Any(configDefinition => configDefinition.Section == result))
                result = $"{name}_{i += 1}";

            return result;
        }

        private string RemoveColorTags(string input)
        {
            // The non-greedy match removes each <...> tag separately and keeps the text between
            // tags.
            return Regex.Replace(input, "<.*?>", string.Empty);
        }

        public record struct ColorEntry(ConfigEntry<float> R, ConfigEntry<float> G, ConfigEntry<float> B)
        {
            /// <summary>
            /// All four components are divided by 255, so (510, 255, 0) becomes (2, 1, 0, 1).
            /// </summary>
            public static implicit operator Color(ColorEntry entry) => new Color(entry.R.Value, entry.G.Value, entry.B.Value, threshold) / threshold;
        }
    }
}
