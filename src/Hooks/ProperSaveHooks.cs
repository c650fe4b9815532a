using MonoMod.RuntimeDetour;
using ProperSave;
using ProperSave.Data;
using ProperSave.SaveData;
using RoR2;
using RoR2.Networking;
using RoR2.Stats;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ProperSaveMultiSave
{
    /// <summary>
    /// The hooks on ProperSave itself. The save ProperSave loads and writes is replaced by the one that has
    /// been picked, and listeners are told when the current run is saved.
    /// </summary>
    static class ProperSaveHooks
    {
        private const BindingFlags ANY_STATIC = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        private static Hook getSaveHook;
        private static Hook saveGameHook;
        private static Hook gameOverHook;
        private static Hook tooltipHook;
        private static bool saving;

        /// <summary>
        /// The save that has been picked, `null` to use the one ProperSave picks.
        /// </summary>
        public static SaveFileMetadata Selected { get; private set; }

        /// <summary>
        /// Raised with the current save right before the current run is saved.
        /// </summary>
        public static event Action<SaveFileMetadata> onSaving;

        /// <summary>
        /// The current run has been saved into a save of its own.
        /// </summary>
        public static event Action<SaveFileMetadata> onSaved;

        /// <summary>
        /// Hooks the save lookup, saving and game over of ProperSave. They are looked up first, since some
        /// versions may not have them.
        /// </summary>
        /// <returns>If all of them are there and the hooks were put.</returns>
        public static bool Init()
        {
            var lookup = typeof(SaveFileMetadata).GetMethod("GetCurrentLobbySaveMetadata", ANY_STATIC);
            var saveGame = typeof(Saving).GetMethod("SaveGame", ANY_STATIC);
            var gameOver = typeof(Saving).GetMethod("RunOnServerGameOver", ANY_STATIC);
            // All three are required, and nothing is hooked unless every one is found, so no
            // partial set of hooks is ever put. The tooltip hook below is optional.
            if (lookup == null || saveGame == null || gameOver == null)
            {
                return false;
            }

            getSaveHook = new Hook(lookup, new Func<Func<NetworkUser, SaveFileMetadata>, NetworkUser, SaveFileMetadata>(GetCurrentLobbySaveMetadata));
            saveGameHook = new Hook(saveGame, new Action<Action>(SaveGame));
            gameOverHook = new Hook(gameOver, new Action<Action<Run, GameEndingDef>, Run, GameEndingDef>(RunOnServerGameOver));

            // the description of every save on ProperSave's Load tooltip
            var tooltip = typeof(LobbyUI).GetMethod("GetSaveDescription", ANY_STATIC);
            if (tooltip != null)
            {
                tooltipHook = new Hook(tooltip, new Func<Func<SaveFileMetadata, string>, SaveFileMetadata, string>(GetSaveDescription));
            }
            else
            {
                Log.Warning("ProperSave's Load tooltip can't be found, it shows the names the way ProperSave does");
            }

            // a run that's actually starting isn't the one that was being looked at
            Run.onRunStartGlobal += _ => Selected = null;
            return true;
        }

        public static void Select(SaveFileMetadata save) => Selected = save;

        /// <summary>
        /// This is false outside the pre-game lobby, because there is no PreGameController there.
        /// </summary>
        public static bool FitsLobby(SaveFileMetadata save) => save != null && save.Header != null
            && PreGameController.instance && save.Header.GameMode == PreGameController.instance.gameModeIndex;

        /// <summary>
        /// ProperSave's description of a save, with the players named the way this mod knows them.
        /// </summary>
        private static string GetSaveDescription(Func<SaveFileMetadata, string> orig, SaveFileMetadata save)
        {
            try
            {
                var header = save.Header;
                var characters = new System.Text.StringBuilder();
                for (var i = 0; i < header.Users.Length; i++)
                {
                    var user = header.Users[i];
                    // Players are numbered from 1.
                    characters.Append(Language.GetStringFormatted(LanguageConsts.PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_CHARACTER,
                        PlayerNames.Of(save, user, i + 1), Format.SurvivorName(user.Body)));
                }
                var difficulty = DifficultyCatalog.GetDifficultyDef(header.Difficulty);
                // The stage shown starts at 1, so 0 stages cleared reads as stage 1. An unknown
                // difficulty shows as empty, and the mismatch note appears only when the content
                // hash differs.
                return Language.GetStringFormatted(LanguageConsts.PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_BODY,
                    characters.ToString(), Format.SceneName(header.SceneName), (header.StageClearCount + 1).ToString(),
                    Format.RunTime(header.Time), difficulty != null ? Language.GetString(difficulty.nameToken) : "",
                    header.ContentHash != ProperSavePlugin.ContentHash ? Language.GetString(LanguageConsts.PROPER_SAVE_TOOLTIP_LOAD_CONTENT_MISMATCH) : "");
            }
            catch (Exception exception)
            {
                Log.Warning($"Could not write the tooltip of the save: {exception.Message}");
                // On any failure, such as a missing header, ProperSave's own description is shown.
                return orig(save);
            }
        }

        /// <summary>
        /// Which save the game loads from and saves into. While ProperSave is saving it's the current save,
        /// otherwise it's the picked one as long as it still exists and fits the lobby.
        /// </summary>
        private static SaveFileMetadata GetCurrentLobbySaveMetadata(Func<NetworkUser, SaveFileMetadata> orig,
            NetworkUser exceptUser)
        {
            // while saving, the save written is the current run's own one
            if (saving)
            {
                return ProperSavePlugin.CurrentSave;
            }

            if (Selected != null)
            {
                // A pick that is no longer in ProperSave's list, or that is for another game mode,
                // falls back to ProperSave's choice and is cleared for good.
                if (SaveFileMetadata.SavesMetadata.Contains(Selected) && FitsLobby(Selected))
                {
                    return Selected;
                }

                // the save it points at is gone, nothing new has been picked
                Selected = null;
            }

            return orig(exceptUser);
        }

        /// <summary>
        /// Lets listeners know before the current run is saved, and after it has been saved into a new save.
        /// </summary>
        private static void SaveGame(Action orig)
        {
            // Taken before orig runs, so the comparison below can tell whether ProperSave moved
            // the run into another save.
            var before = ProperSavePlugin.CurrentSave;
            // A failing listener is logged and the save still goes ahead.
            try
            {
                onSaving?.Invoke(before);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            // The lookup hook checks this flag, so the save being written is the run's current one
            // and not the picked one. It's reset in finally, since a stuck flag would make every
            // later lookup return the current save.
            saving = true;
            try
            {
                orig();
            }
            finally
            {
                saving = false;
            }

            // the run has been saved into another save than before
            var after = ProperSavePlugin.CurrentSave;
            // This is a reference comparison. onSaved is raised only when the run ended up in a
            // different save object, never when it rewrote the same one or when no current save is
            // left.
            if (after != null && after != before)
            {
                // and that's when the run was last saved, which is what sorting by date means
                if (after.Header != null)
                {
                    // Only a save that is new to the run gets its date set here, in UTC.
                    after.Header.SaveDate = DateTime.UtcNow;
                }
                try
                {
                    onSaved?.Invoke(after);
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }

        /// <summary>
        /// The run's save is only deleted when the setting says so and it isn't a favorite.
        /// </summary>
        private static void RunOnServerGameOver(Action<Run, GameEndingDef> orig, Run run, GameEndingDef ending)
        {
            var save = ProperSavePlugin.CurrentSave;
            var keep = !ProperSaveMultiSave.deleteOnRunEnd.Value || SaveLibrary.IsFavorite(save);
            // When the save is kept, ProperSave's own game-over handler is not run at all.
            if (keep)
            {
                return;
            }

            // The library is told about the deletion only after ProperSave's handler has returned.
            orig(run, ending);
            if (save != null)
            {
                SaveLibrary.OnRunEndDeleted(save);
            }
        }
    }
}
