/*
 * Starts the plugin the way the mod loader would: points persistent data at a fresh temp folder,
 * marks Risk of Options as loaded, and adds ProperSave and the plugin to one GameObject. It then
 * checks the default settings, the lobby save hook and the three option names.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using ProperSave;
using ProperSaveMultiSave;
using RiskOfOptions;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        // Started as BepInEx starts it, the plugin binds its settings, hooks ProperSave and fills its page.
        [Fact]
        public void AwakeBindsTheSettingsHooksProperSaveAndAddsTheOptions()
        {
            // A unique folder keeps files from other runs out of this test, and it is deleted at
            // the end.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "multisave-start-" + System.Guid.NewGuid().ToString("N"));
            // Putting the Risk of Options GUID in the loader's plugin table makes that mod appear
            // to be loaded.
            Chainloader.PluginInfos[RiskOfOptionsCompat.GUID] = new PluginInfo { Metadata = new BepInPlugin(RiskOfOptionsCompat.GUID, "RiskOfOptions", "2.8.2") };
            GameObject manager = new GameObject("BepInEx_Manager");
            manager.AddComponent<ProperSavePlugin>();
            manager.AddComponent<ProperSaveMultiSave.ProperSaveMultiSave>();

            Assert.False(ProperSaveMultiSave.ProperSaveMultiSave.deleteOnRunEnd.Value);
            Assert.Equal(50, ProperSaveMultiSave.ProperSaveMultiSave.maxSaves.Value);
            Assert.Equal(1, ProperSaveMultiSave.ProperSaveMultiSave.stagesKept.Value);

            GameObject lobby = new GameObject("Lobby");
            lobby.AddComponent<PreGameController>().gameModeIndex = (GameModeIndex)0;
            // The save's game mode matches the lobby's mode 0. GetCurrentLobbySaveMetadata returns
            // that exact object, so the save picked through the hook is the one ProperSave
            // reports.
            SaveFileMetadata save = new SaveFileMetadata { FileName = "picked", Header = new SaveFileHeader { GameMode = (GameModeIndex)0, Users = new ProperSave.Data.HeaderUserData[0] } };
            SaveFileMetadata.SavesMetadata.Add(save);
            ProperSaveHooks.Select(save);
            Assert.Same(save, SaveFileMetadata.GetCurrentLobbySaveMetadata());

            // The options must appear in exactly this order.
            Assert.Equal(new[] { "Delete when the run ends", "Max saves", "Stages kept per run" }, ModSettingsManager.Options.Select(option => option.Name));
            Directory.Delete(Application.persistentDataPath, true);
        }
    }
}
