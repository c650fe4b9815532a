// Stand-in for ProperSave, the mod this plugin is built on, which no registry serves. It does the work the plugin
// rests on: saves in a folder of the host's data folder through a Zio PhysicalFileSystem, each a header then a body
// written with BinaryWriter and read back from those bytes; a save at every stage start into the save the lookup
// gives (a new file when none); loading the save the lookup gives when Load is pressed; deleting the current save at
// game over; and the lobby's Load button with its tooltip and gamepad action. The methods the plugin hooks run
// through the hooks recorded on them (MonoMod stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using BepInEx;
using MonoMod.RuntimeDetour;
using ProperSave.Data;
using ProperSave.SaveData;
using ProperSave.Utils;
using Rewired;
using RoR2;
using RoR2.Stats;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zio;
using Zio.FileSystems;

namespace ProperSave
{
    [BepInPlugin(GUID, "ProperSave", "2.12.0")]
    public class ProperSavePlugin : BaseUnityPlugin
    {
        public const string GUID = "com.KingEnderBrine.ProperSave";

        public static FileSystem SavesFileSystem { get; private set; }
        public static UPath SavesPath { get; private set; }
        public static SaveFileMetadata CurrentSave { get; internal set; }

        // What the game's content was when it started, so a save made with other content is known.
        public static string ContentHash { get; private set; }

        private void Awake()
        {
            SavesFileSystem = new PhysicalFileSystem();
            SavesPath = SavesFileSystem.ConvertPathFromInternal(Path.Combine(Application.persistentDataPath, "ProperSave", "Saves"));
            SavesFileSystem.CreateDirectory(SavesPath);
            string content = string.Join("|", ItemCatalog.allItemDefs.Select(def => def.name)
                .Concat(EquipmentCatalog.equipmentDefs.Select(def => def.name))
                .Concat(ArtifactCatalog.artifactDefs.Select(def => def.name))
                .Concat(BodyCatalog.allBodyPrefabs.Select(body => body.name)));
            using (MD5 md5 = MD5.Create())
            {
                ContentHash = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(content)));
            }
            LanguageConsts.Register();
            SaveFileMetadata.PopulateSavesMetadata();
            Run.onRunStartGlobal += Loading.OnRunStart;
            Stage.onStageStartGlobal += Saving.OnStageStart;
            Run.onServerGameOver += Saving.RunOnServerGameOver;
            On.RoR2.UI.CharacterSelectController.Awake += LobbyUI.CharacterSelectControllerAwake;
        }
    }

    public static class LanguageConsts
    {
        public const string PROPER_SAVE_TITLE_LOAD = "PROPER_SAVE_TITLE_LOAD";
        public const string PROPER_SAVE_TOOLTIP_LOAD_TITLE = "PROPER_SAVE_TOOLTIP_LOAD_TITLE";
        public const string PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_BODY = "PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_BODY";
        public const string PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_CHARACTER = "PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_CHARACTER";
        public const string PROPER_SAVE_TOOLTIP_LOAD_CONTENT_MISMATCH = "PROPER_SAVE_TOOLTIP_LOAD_CONTENT_MISMATCH";
        public const string PROPER_SAVE_TOOLTIP_LOAD_NO_SAVE = "PROPER_SAVE_TOOLTIP_LOAD_NO_SAVE";

        internal static void Register()
        {
            Language.SetString(PROPER_SAVE_TITLE_LOAD, "Load");
            Language.SetString(PROPER_SAVE_TOOLTIP_LOAD_TITLE, "Load the save");
            Language.SetString(PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_BODY, "Characters:\n{0}Stage: {2} ({1})\nTime: {3}\nDifficulty: {4}\n{5}");
            Language.SetString(PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_CHARACTER, "  {0}: {1}\n");
            Language.SetString(PROPER_SAVE_TOOLTIP_LOAD_CONTENT_MISMATCH, "<color=#FF0000>Made with other content, it may not load right</color>");
            Language.SetString(PROPER_SAVE_TOOLTIP_LOAD_NO_SAVE, "No save of these players");
        }
    }

    public class SaveFileMetadata
    {
        internal const string EXTENSION = ".bin";

        private static readonly MethodInfo lookup = typeof(SaveFileMetadata).GetMethod(nameof(GetCurrentLobbySaveMetadata));

        // Every save in the folder.
        public static List<SaveFileMetadata> SavesMetadata { get; } = new List<SaveFileMetadata>();

        public string FileName { get; set; }
        public SaveFileHeader Header { get; set; }

        // What the save holds, kept for the save being loaded.
        public SaveFile Body { get; set; }

        public UPath? FilePath => FileName == null ? (UPath?)null : ProperSavePlugin.SavesPath / (FileName + EXTENSION);

        public void ReadHeader()
        {
            try
            {
                using (Stream stream = ProperSavePlugin.SavesFileSystem.OpenFile(FilePath.Value, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    Header = SaveFileHeader.Read(reader);
                }
            }
            finally
            {
                ObjectBuffer.Clear();
            }
        }

        // The save this lobby loads from.
        public static SaveFileMetadata GetCurrentLobbySaveMetadata(NetworkUser exceptUser = null) =>
            Hook.Chain<Func<NetworkUser, SaveFileMetadata>>(lookup, FindLobbySave)(exceptUser);

        // The newest save whose players are the lobby's.
        private static SaveFileMetadata FindLobbySave(NetworkUser exceptUser)
        {
            List<NetworkUserId> users = NetworkUser.readOnlyInstancesList.Where(user => user != exceptUser).Select(user => user.id).ToList();
            return SavesMetadata
                .Where(save => save.Header != null && save.Header.Users.Length == users.Count && save.Header.Users.All(user => users.Contains(user.UserId.Load())))
                .OrderByDescending(save => save.Header.SaveDate)
                .FirstOrDefault();
        }

        // Every file of the folder that reads as a save.
        internal static void PopulateSavesMetadata()
        {
            SavesMetadata.Clear();
            foreach (UPath path in ProperSavePlugin.SavesFileSystem.EnumeratePaths(ProperSavePlugin.SavesPath, "*" + EXTENSION, SearchOption.TopDirectoryOnly, SearchTarget.File))
            {
                SaveFileMetadata save = new SaveFileMetadata { FileName = path.GetNameWithoutExtension() };
                try
                {
                    save.ReadHeader();
                    SavesMetadata.Add(save);
                }
                catch (Exception exception) when (exception is IOException || exception is InvalidDataException)
                {
                    Console.WriteLine($"[Warning:ProperSave] {path} is not a save: {exception.Message}");
                }
            }
        }
    }

    public class SaveFileHeader
    {
        private const string MAGIC = "ProperSave";

        public string SceneName;
        public int StageClearCount;
        public int Time;
        public DifficultyIndex Difficulty;
        public GameModeIndex GameMode;
        public HeaderUserData[] Users;
        public string ContentHash;
        public DateTime SaveDate;

        internal static SaveFileHeader FromRun(Run run) => new SaveFileHeader
        {
            SceneName = SceneCatalog.mostRecentSceneDef.baseSceneName,
            StageClearCount = run.stageClearCount,
            Time = (int)run.GetRunStopwatch(),
            Difficulty = run.selectedDifficulty,
            GameMode = run.gameModeIndex,
            Users = PlayerCharacterMasterController.instances.Select(HeaderUserData.Create).Where(user => user != null).ToArray(),
            ContentHash = ProperSavePlugin.ContentHash,
            SaveDate = DateTime.UtcNow
        };

        internal void Write(BinaryWriter writer)
        {
            writer.Write(MAGIC);
            writer.Write(SceneName);
            writer.Write(StageClearCount);
            writer.Write(Time);
            writer.Write((int)Difficulty);
            writer.Write((int)GameMode);
            writer.Write(Users.Length);
            foreach (HeaderUserData user in Users)
            {
                user.UserId.Write(writer);
                writer.Write((int)user.Body);
            }
            writer.Write(ContentHash);
            writer.Write(SaveDate.Ticks);
        }

        // The players' ids read go into the ObjectBuffer, where the body finds them.
        public static SaveFileHeader Read(BinaryReader reader)
        {
            if (reader.BaseStream.Length < MAGIC.Length + 1 || reader.ReadString() != MAGIC)
            {
                throw new InvalidDataException("This is not a ProperSave save");
            }
            SaveFileHeader header = new SaveFileHeader
            {
                SceneName = reader.ReadString(),
                StageClearCount = reader.ReadInt32(),
                Time = reader.ReadInt32(),
                Difficulty = (DifficultyIndex)reader.ReadInt32(),
                GameMode = (GameModeIndex)reader.ReadInt32(),
                Users = new HeaderUserData[reader.ReadInt32()]
            };
            for (int i = 0; i < header.Users.Length; i++)
            {
                header.Users[i] = new HeaderUserData { UserId = UserIDData.Read(reader), Body = (BodyIndex)reader.ReadInt32() };
                ObjectBuffer.Add(header.Users[i].UserId);
            }
            header.ContentHash = reader.ReadString();
            header.SaveDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            return header;
        }
    }

    public class SaveFile
    {
        public RunData RunData;
        public TeamData TeamData;
        public ArtifactsData RunArtifactsData;
        public List<PlayerData> PlayersData = new List<PlayerData>();

        internal static SaveFile FromRun(Run run)
        {
            SaveFile save = new SaveFile
            {
                RunData = new RunData { loopClearCount = run.loopClearCount, nextSceneName = run.nextStageScene.baseSceneName },
                TeamData = new TeamData { experience = (long)TeamManager.instance.GetTeamExperience(TeamIndex.Player) },
                RunArtifactsData = new ArtifactsData { artifacts = RunArtifactManager.enabledArtifacts.ToArray() }
            };
            foreach (PlayerCharacterMasterController controller in PlayerCharacterMasterController.instances.Where(c => c.networkUser))
            {
                CharacterMaster master = controller.master;
                Inventory inventory = master.inventory;
                save.PlayersData.Add(new PlayerData
                {
                    userId = new UserIDData(controller.networkUser.id),
                    lunarCoins = controller.networkUser.lunarCoins,
                    master = new MasterData
                    {
                        money = master.money,
                        voidCoins = master.voidCoins,
                        inventory = new InventoryData
                        {
                            // The stand-in's inventories hold no temporary items.
                            items = inventory.itemAcquisitionOrder.Select(item => new ItemData { itemIndex = item, count = inventory.GetItemCountPermanent(item) }).ToList(),
                            equipments = inventory.currentEquipmentIndex == EquipmentIndex.None ? new EquipmentSlotData[0]
                                : new[] { new EquipmentSlotData { sets = new[] { new EquipmentSetData { index = inventory.currentEquipmentIndex } } } }
                        }
                    },
                    statsFields = PlayerStatsComponent.FindMasterStatSheet(master).fields
                        .Select((value, index) => new StatFieldData { index = index, value = value })
                        .Where(field => field.value != 0).ToList()
                });
            }
            return save;
        }

        // Each player is written as their place among the header's users.
        internal void Write(BinaryWriter writer, SaveFileHeader header)
        {
            writer.Write(RunData.loopClearCount);
            writer.Write(RunData.nextSceneName);
            writer.Write(TeamData.experience);
            writer.Write(RunArtifactsData.artifacts.Length);
            foreach (ArtifactIndex artifact in RunArtifactsData.artifacts)
            {
                writer.Write((int)artifact);
            }
            writer.Write(PlayersData.Count);
            foreach (PlayerData player in PlayersData)
            {
                writer.Write(Array.FindIndex(header.Users, user => user.UserId.Load().Equals(player.userId.Load())));
                writer.Write(player.lunarCoins);
                writer.Write(player.master.money);
                writer.Write(player.master.voidCoins);
                writer.Write(player.master.inventory.items.Count);
                foreach (ItemData item in player.master.inventory.items)
                {
                    writer.Write((int)item.itemIndex);
                    writer.Write(item.count);
                    writer.Write(item.tempCount);
                }
                writer.Write(player.master.inventory.equipments.Length);
                foreach (EquipmentSlotData slot in player.master.inventory.equipments)
                {
                    writer.Write(slot.sets.Length);
                    foreach (EquipmentSetData set in slot.sets)
                    {
                        writer.Write((int)set.index);
                    }
                }
                writer.Write(player.statsFields.Count);
                foreach (StatFieldData field in player.statsFields)
                {
                    writer.Write(field.index);
                    writer.Write(field.value);
                }
            }
        }

        // Read after the header, whose players' ids are in the ObjectBuffer.
        public static SaveFile Read(BinaryReader reader)
        {
            SaveFile save = new SaveFile
            {
                RunData = new RunData { loopClearCount = reader.ReadInt32(), nextSceneName = reader.ReadString() },
                TeamData = new TeamData { experience = reader.ReadInt64() },
                RunArtifactsData = new ArtifactsData { artifacts = new ArtifactIndex[reader.ReadInt32()] }
            };
            for (int i = 0; i < save.RunArtifactsData.artifacts.Length; i++)
            {
                save.RunArtifactsData.artifacts[i] = (ArtifactIndex)reader.ReadInt32();
            }
            int players = reader.ReadInt32();
            for (int p = 0; p < players; p++)
            {
                PlayerData player = new PlayerData
                {
                    userId = ObjectBuffer.Get<UserIDData>(reader.ReadInt32()),
                    lunarCoins = reader.ReadUInt32(),
                    master = new MasterData { money = reader.ReadUInt32(), voidCoins = reader.ReadUInt32(), inventory = new InventoryData() }
                };
                int items = reader.ReadInt32();
                for (int i = 0; i < items; i++)
                {
                    player.master.inventory.items.Add(new ItemData { itemIndex = (ItemIndex)reader.ReadInt32(), count = reader.ReadInt32(), tempCount = reader.ReadInt32() });
                }
                player.master.inventory.equipments = new EquipmentSlotData[reader.ReadInt32()];
                for (int s = 0; s < player.master.inventory.equipments.Length; s++)
                {
                    EquipmentSetData[] sets = new EquipmentSetData[reader.ReadInt32()];
                    for (int i = 0; i < sets.Length; i++)
                    {
                        sets[i] = new EquipmentSetData { index = (EquipmentIndex)reader.ReadInt32() };
                    }
                    player.master.inventory.equipments[s] = new EquipmentSlotData { sets = sets };
                }
                int fields = reader.ReadInt32();
                for (int i = 0; i < fields; i++)
                {
                    player.statsFields.Add(new StatFieldData { index = reader.ReadInt32(), value = reader.ReadUInt64() });
                }
                save.PlayersData.Add(player);
            }
            return save;
        }

        // The run goes on from this save: its stage, time, experience, artifacts and each player's things.
        internal void Apply(Run run, SaveFileHeader header)
        {
            run.stageClearCount = header.StageClearCount;
            run.SetRunStopwatch(header.Time);
            run.nextStageScene = SceneCatalog.GetSceneDefFromSceneName(header.SceneName) ?? run.nextStageScene;
            TeamManager.instance.SetTeamExperience(TeamIndex.Player, (ulong)TeamData.experience);
            RunArtifactManager.enabledArtifacts.Clear();
            RunArtifactManager.enabledArtifacts.AddRange(RunArtifactsData.artifacts);
            foreach (PlayerData player in PlayersData)
            {
                PlayerCharacterMasterController controller = PlayerCharacterMasterController.instances
                    .FirstOrDefault(c => c.networkUser && c.networkUser.id.Equals(player.userId.Load()));
                if (!controller)
                {
                    continue;
                }
                controller.networkUser.lunarCoins = player.lunarCoins;
                CharacterMaster master = controller.master;
                master.money = player.master.money;
                master.voidCoins = player.master.voidCoins;
                foreach (ItemData item in player.master.inventory.items)
                {
                    master.inventory.GiveItem(item.itemIndex, item.count + item.tempCount);
                }
                foreach (EquipmentSetData set in player.master.inventory.equipments.SelectMany(slot => slot.sets))
                {
                    master.inventory.SetEquipmentIndex(set.index);
                }
                StatSheet stats = PlayerStatsComponent.FindMasterStatSheet(master);
                foreach (StatFieldData field in player.statsFields.Where(field => field.index < stats.fields.Length))
                {
                    stats.fields[field.index] = field.value;
                }
            }
        }
    }

    public static class Saving
    {
        private const BindingFlags ANY_STATIC = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        private static readonly MethodInfo saveGame = typeof(Saving).GetMethod(nameof(SaveGame), ANY_STATIC);
        private static readonly MethodInfo gameOver = typeof(Saving).GetMethod(nameof(RunOnServerGameOver), ANY_STATIC);

        // Every stage but the first one of a run is saved.
        internal static void OnStageStart(Stage stage)
        {
            if (Loading.FirstRunStage)
            {
                Loading.FirstRunStage = false;
                return;
            }
            SaveGame();
        }

        internal static void SaveGame() => Hook.Chain<Action>(saveGame, Save)();

        // The run is written into the save the lookup gives, or a new file; that file is then the current save.
        private static void Save()
        {
            Run run = Run.instance;
            SaveFileMetadata save = SaveFileMetadata.GetCurrentLobbySaveMetadata();
            SaveFileMetadata written = new SaveFileMetadata { FileName = save?.FileName ?? Guid.NewGuid().ToString() };
            SaveFileHeader header = SaveFileHeader.FromRun(run);
            using (Stream stream = ProperSavePlugin.SavesFileSystem.OpenFile(written.FilePath.Value, FileMode.Create, FileAccess.Write, FileShare.None))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                header.Write(writer);
                SaveFile.FromRun(run).Write(writer, header);
            }
            written.ReadHeader();
            int index = SaveFileMetadata.SavesMetadata.IndexOf(save);
            if (index >= 0)
            {
                SaveFileMetadata.SavesMetadata[index] = written;
            }
            else
            {
                SaveFileMetadata.SavesMetadata.Add(written);
            }
            ProperSavePlugin.CurrentSave = written;
        }

        internal static void RunOnServerGameOver(Run run, GameEndingDef ending) =>
            Hook.Chain<Action<Run, GameEndingDef>>(gameOver, DeleteCurrentSave)(run, ending);

        // The run is over, so is its save.
        private static void DeleteCurrentSave(Run run, GameEndingDef ending)
        {
            SaveFileMetadata save = ProperSavePlugin.CurrentSave;
            if (save == null)
            {
                return;
            }
            if (ProperSavePlugin.SavesFileSystem.FileExists(save.FilePath.Value))
            {
                ProperSavePlugin.SavesFileSystem.DeleteFile(save.FilePath.Value);
            }
            SaveFileMetadata.SavesMetadata.Remove(save);
            ProperSavePlugin.CurrentSave = null;
        }
    }

    public static class Loading
    {
        // The save Load was pressed for, until its run starts.
        internal static SaveFileMetadata pending;

        internal static bool FirstRunStage;

        // A run started by Load goes on from its save, which is the current one; any other has none yet.
        internal static void OnRunStart(Run run)
        {
            FirstRunStage = true;
            SaveFileMetadata save = pending;
            pending = null;
            ProperSavePlugin.CurrentSave = save;
            if (save == null)
            {
                return;
            }
            try
            {
                using (Stream stream = ProperSavePlugin.SavesFileSystem.OpenFile(save.FilePath.Value, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    SaveFileHeader.Read(reader);
                    save.Body = SaveFile.Read(reader);
                }
            }
            finally
            {
                ObjectBuffer.Clear();
            }
            save.Body.Apply(run, save.Header);
        }
    }

    public static class LobbyUI
    {
        private const BindingFlags ANY_STATIC = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        private static readonly MethodInfo description = typeof(LobbyUI).GetMethod(nameof(GetSaveDescription), ANY_STATIC);

        // The gamepad action that loads.
        public const string LOAD_ACTION = "UISubmenuDown";

        private static HGButton loadButton;
        private static TooltipProvider tooltip;

        // Adds the Load button, and with a gamepad the glyph of its action, to the lobby.
        internal static void CharacterSelectControllerAwake(On.RoR2.UI.CharacterSelectController.orig_Awake orig, CharacterSelectController self)
        {
            orig(self);
            UILayerKey layer = self.GetComponent<UILayerKey>();
            TMP_FontAsset font = self.GetComponentInChildren<TextMeshProUGUI>(true)?.font;

            GameObject button = new GameObject("[ProperSave] Load", typeof(RectTransform), typeof(Image));
            RectTransform rect = (RectTransform)button.transform;
            rect.SetParent(self.transform, false);
            rect.anchoredPosition = new Vector2(-160, 60);
            rect.sizeDelta = new Vector2(200, 56);
            loadButton = button.AddComponent<HGButton>();
            loadButton.requiredTopLayer = layer;
            loadButton.onClick.AddListener(Load);
            Label(rect, "Text", font);
            button.AddComponent<LanguageTextMeshController>().token = LanguageConsts.PROPER_SAVE_TITLE_LOAD;
            tooltip = button.AddComponent<TooltipProvider>();
            tooltip.titleToken = LanguageConsts.PROPER_SAVE_TOOLTIP_LOAD_TITLE;

            RectTransform hint = (RectTransform)new GameObject("[ProperSave] Load hint", typeof(RectTransform)).transform;
            hint.SetParent(self.transform, false);
            InputBindingDisplayController glyph = Label(hint, "Glyph", font).gameObject.AddComponent<InputBindingDisplayController>();
            glyph.actionName = LOAD_ACTION;
            glyph.axisRange = AxisRange.Positive;
            glyph.useExplicitInputSource = true;
            glyph.explicitInputSource = MPEventSystem.InputSource.Gamepad;
            Label(hint, "Label", font).gameObject.AddComponent<LanguageTextMeshController>().token = LanguageConsts.PROPER_SAVE_TITLE_LOAD;

            foreach (InputSourceFilter filter in self.GetComponents<InputSourceFilter>())
            {
                GameObject shown = filter.requiredInputSource == MPEventSystem.InputSource.Gamepad ? hint.gameObject : button;
                filter.objectsToFilter = filter.objectsToFilter.Append(shown).ToArray();
            }

            LoadInputEvent input = self.gameObject.AddComponent<LoadInputEvent>();
            input.actionName = LOAD_ACTION;
            input.requiredTopLayer = layer;
            input.actionEvent = new UnityEvent();
            input.actionEvent.AddListener(LoadOnInputEvent);
            self.gameObject.AddComponent<LobbyControls>();
            UpdateLobbyControls();
        }

        private static TextMeshProUGUI Label(Transform parent, string name, TMP_FontAsset font)
        {
            TextMeshProUGUI text = new GameObject(name, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            text.rectTransform.SetParent(parent, false);
            text.font = font;
            return text;
        }

        // Greys the button while no save fits the lobby, and describes the one that does.
        public static void UpdateLobbyControls()
        {
            if (!loadButton)
            {
                return;
            }
            SaveFileMetadata save = SaveFileMetadata.GetCurrentLobbySaveMetadata();
            loadButton.interactable = save != null;
            tooltip.overrideBodyText = save != null ? GetSaveDescription(save) : Language.GetString(LanguageConsts.PROPER_SAVE_TOOLTIP_LOAD_NO_SAVE);
        }

        public static void LoadOnInputEvent()
        {
            if (loadButton && loadButton.interactable)
            {
                Load();
            }
        }

        // Starts the run of the lobby's save.
        private static void Load()
        {
            SaveFileMetadata save = SaveFileMetadata.GetCurrentLobbySaveMetadata();
            PreGameController lobby = PreGameController.instance;
            if (save?.Header == null || !lobby)
            {
                return;
            }
            Loading.pending = save;
            lobby.selectedDifficulty = save.Header.Difficulty;
            lobby.gameModeIndex = save.Header.GameMode;
            lobby.StartRun();
        }

        internal static string GetSaveDescription(SaveFileMetadata save) =>
            Hook.Chain<Func<SaveFileMetadata, string>>(description, Describe)(save);

        // The players with their survivors, the scene, stage, time and difficulty of a save.
        private static string Describe(SaveFileMetadata save)
        {
            SaveFileHeader header = save.Header;
            string characters = string.Concat(header.Users.Select(user => Language.GetStringFormatted(LanguageConsts.PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_CHARACTER,
                new NetworkPlayerName { playerId = user.UserId.Load().steamId }.GetResolvedName(),
                Language.GetString(SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.GetBodyPrefab(user.Body))?.displayNameToken))));
            SceneDef scene = SceneCatalog.GetSceneDefFromSceneName(header.SceneName);
            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(header.Difficulty);
            return Language.GetStringFormatted(LanguageConsts.PROPER_SAVE_TOOLTIP_LOAD_DESCRIPTION_BODY, characters,
                scene ? Language.GetString(scene.nameToken) : header.SceneName, header.StageClearCount + 1,
                TimeSpan.FromSeconds(header.Time).ToString(@"hh\:mm\:ss"), difficulty != null ? Language.GetString(difficulty.nameToken) : "",
                header.ContentHash != ProperSavePlugin.ContentHash ? Language.GetString(LanguageConsts.PROPER_SAVE_TOOLTIP_LOAD_CONTENT_MISMATCH) : "");
        }

        // Keeps the Load button up to date with the lobby.
        private class LobbyControls : MonoBehaviour
        {
            private void Update() => UpdateLobbyControls();
        }
    }

    // ProperSave's own gamepad action in the lobby.
    public class LoadInputEvent : HGGamepadInputEvent
    {
    }
}

namespace ProperSave.Data
{
    public class UserIDData
    {
        public ulong value;
        public string strValue;
        public byte subId;

        public UserIDData(NetworkUserId id)
        {
            value = id.value;
            strValue = id.strValue;
            subId = id.subId;
        }

        public NetworkUserId Load() => new NetworkUserId { value = value, strValue = strValue, subId = subId };

        internal void Write(BinaryWriter writer)
        {
            writer.Write(value);
            writer.Write(strValue ?? "");
            writer.Write(subId);
        }

        internal static UserIDData Read(BinaryReader reader)
        {
            UserIDData id = new UserIDData(default) { value = reader.ReadUInt64(), strValue = reader.ReadString(), subId = reader.ReadByte() };
            id.strValue = id.strValue.Length == 0 ? null : id.strValue;
            return id;
        }
    }

    public class HeaderUserData
    {
        public UserIDData UserId;
        public BodyIndex Body;

        // A player of the run and the survivor they play, if they are someone's.
        public static HeaderUserData Create(PlayerCharacterMasterController controller) => controller.networkUser
            ? new HeaderUserData { UserId = new UserIDData(controller.networkUser.id), Body = controller.networkUser.bodyIndexPreference }
            : null;
    }
}

namespace ProperSave.SaveData
{
    public class RunData
    {
        public int loopClearCount;
        public string nextSceneName;
    }

    public class TeamData
    {
        public long experience;
    }

    public class ArtifactsData
    {
        public ArtifactIndex[] artifacts;
    }

    public class PlayerData
    {
        public UserIDData userId;
        public uint lunarCoins;
        public MasterData master;
        public List<StatFieldData> statsFields = new List<StatFieldData>();
    }

    public class MasterData
    {
        public uint money;
        public uint voidCoins;
        public InventoryData inventory;
    }

    public class InventoryData
    {
        public List<ItemData> items = new List<ItemData>();
        public EquipmentSlotData[] equipments;
    }

    public class ItemData
    {
        public ItemIndex itemIndex;
        public int count;
        public int tempCount;
    }

    public class EquipmentSlotData
    {
        public EquipmentSetData[] sets;
    }

    public class EquipmentSetData
    {
        public EquipmentIndex index;
    }

    public class StatFieldData
    {
        public int index;
        public ulong value;
    }
}

namespace ProperSave.Utils
{
    // The objects read so far from a file, for the parts that refer back to them.
    public static class ObjectBuffer
    {
        private static readonly List<object> objects = new List<object>();

        internal static void Add(object o) => objects.Add(o);

        internal static T Get<T>(int index) => (T)objects[index];

        public static void Clear() => objects.Clear();
    }
}
