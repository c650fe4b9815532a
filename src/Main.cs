/*
 * Entry point of the plugin. Awake binds three settings into static entries, then checks that the
 * ProperSave hooks can be installed, and only when they can does it start the save library, the
 * lobby button, the popup and, if Risk of Options is loaded, its settings page. The settings are
 * bound before that check, so they exist in the config file even when the mod stays off.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using ProperSave;
using System;

namespace ProperSaveMultiSave
{
    /// <summary>
    /// Keeps a save of its own for every run instead of it all being filled into the one save of the
    /// lobby, and lets that be picked out, imported, exported and deleted.
    /// </summary>
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    [BepInDependency(PROPER_SAVE_GUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(RiskOfOptionsCompat.GUID, BepInDependency.DependencyFlags.SoftDependency)]
    public class ProperSaveMultiSave : BaseUnityPlugin
    {
        public const string PLUGIN_GUID = "sytara.ProperSaveMultiSave";
        public const string PLUGIN_AUTHOR = "sytara";
        public const string PLUGIN_NAME = "ProperSaveMultiSave";
        public const string PLUGIN_VERSION = "1.0.0";

        public const string PROPER_SAVE_GUID = "com.KingEnderBrine.ProperSave";

        /// <summary>
        /// Upper bounds of the two ranged settings, also used as the limits on the Risk of Options
        /// page.
        /// </summary>
        public const int MAX_SAVES = 500;
        public const int MAX_STAGES_KEPT = 20;

        /// <summary>
        /// Static so other code can reach the settings without the plugin instance; the Risk of
        /// Options page wraps these same entries.
        /// </summary>
        public static ConfigEntry<bool> deleteOnRunEnd;
        public static ConfigEntry<int> maxSaves;
        public static ConfigEntry<int> stagesKept;

        public void Awake()
        {
            Log.Init(Logger);

            deleteOnRunEnd = Config.Bind("Saves", "Delete when the run ends", false,
                "Deletes the save of a run once it is over, by dying or by winning. That is what ProperSave does " +
                "on its own, with this off the save stays and the run can be loaded again from its last stage");
            // AcceptableValueRange keeps the value within 0 to MAX_SAVES.
            maxSaves = Config.Bind("Saves", "Max saves", 50, new ConfigDescription(
                "How many saves are kept at most, the oldest ones are deleted first. The save of the run that " +
                "is going on and favorites are never deleted. 0 keeps all of them",
                new AcceptableValueRange<int>(0, MAX_SAVES)));
            // The lowest allowed value is 1, so each run keeps at least its newest stage.
            stagesKept = Config.Bind("Saves", "Stages kept per run", 1, new ConfigDescription(
                "How many stages of a run are kept as saves of their own. 1 only keeps the newest one, like ProperSave. " +
                "With more you can go back to an earlier stage of the run, the oldest go first. Favorites are " +
                "never deleted",
                new AcceptableValueRange<int>(1, MAX_STAGES_KEPT)));

            // When the hooks fail, Awake returns early and none of the later Init calls run.
            if (!ProperSaveHooks.Init())
            {
                // "?" stands in the log when the loaded plugins don't list ProperSave.
                var version = Chainloader.PluginInfos.TryGetValue(PROPER_SAVE_GUID, out var proper)
                    ? proper.Metadata.Version.ToString() : "?";
                Log.Error($"This version of ProperSave ({version}) isn't one this mod knows, it stays off");
                return;
            }

            SaveLibrary.Init();
            LobbyButton.Init();
            SavePopup.Init();
            // Init is only reached when the soft dependency is loaded, so the Risk of Options
            // types aren't needed otherwise.
            if (RiskOfOptionsCompat.Enabled)
            {
                RiskOfOptionsCompat.Init(Info.Location);
            }
        }
    }
}
