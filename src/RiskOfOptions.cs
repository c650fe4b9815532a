/*
 * Fills the Risk of Options page with a description, an icon read from disk when one is found, and
 * one option for each of the three settings. The options wrap the plugin's own config entries, so
 * a change made on the page is a change to the config. The field and slider limits repeat the
 * ranges those entries were bound with.
 */
using BepInEx.Bootstrap;
using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;
using System.IO;
using UnityEngine;

namespace ProperSaveMultiSave
{
    /// <summary>
    /// The settings page on Risk of Options, the saves themselves are managed from the save list in the lobby.
    /// </summary>
    static class RiskOfOptionsCompat
    {
        public const string GUID = "com.rune580.riskofoptions";

        private const string ICON_FILE = "icon.png";

        /// <summary>
        /// True only when the loaded plugins include Risk of Options.
        /// </summary>
        public static bool Enabled => Chainloader.PluginInfos.ContainsKey(GUID);

        /// <summary>
        /// NoInlining keeps this body out of the caller, so the Risk of Options types are only
        /// resolved when Init actually runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Init(string pluginLocation)
        {
            ModSettingsManager.SetModDescription("Keeps a save of every run instead of one for every group of players, and lets you pick, export, import and delete them in the lobby.");
            var icon = LoadIcon(pluginLocation);
            // A missing or unreadable icon comes back as null and is skipped, so no icon is set.
            if (icon)
            {
                ModSettingsManager.SetModIcon(icon);
            }

            ModSettingsManager.AddOption(new CheckBoxOption(ProperSaveMultiSave.deleteOnRunEnd));
            // Min and Max repeat the 0 to MAX_SAVES range of the config entry.
            ModSettingsManager.AddOption(new IntFieldOption(ProperSaveMultiSave.maxSaves, new IntFieldConfig
            {
                Min = 0,
                Max = ProperSaveMultiSave.MAX_SAVES
            }));
            ModSettingsManager.AddOption(new IntSliderOption(ProperSaveMultiSave.stagesKept, new IntSliderConfig
            {
                min = 1,
                max = ProperSaveMultiSave.MAX_STAGES_KEPT
            }));
        }

        /// <summary>
        /// The icon next to the mod's name, looked for next to the plugin and one folder up.
        /// </summary>
        private static Sprite LoadIcon(string pluginLocation)
        {
            var pluginDirectory = Path.GetDirectoryName(pluginLocation);
            var icon = Path.Combine(pluginDirectory, ICON_FILE);
            if (!File.Exists(icon))
            {
                // Falls back to the parent folder, for example from plugins/Mod/bin/ to
                // plugins/Mod/icon.png.
                icon = Path.Combine(Path.GetDirectoryName(pluginDirectory), ICON_FILE);
            }
            if (!File.Exists(icon))
            {
                return null;
            }

            // The 2 by 2 size doesn't matter, because LoadImage resizes the texture to the image
            // it reads.
            var texture = new Texture2D(2, 2);
            if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(icon)))
            {
                return null;
            }
            // The sprite covers the whole texture, with its pivot at the centre.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
