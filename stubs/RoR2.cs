// Stand-in for Risk of Rain 2 itself (RoR2), which no registry serves. Catalogs and Language hold what the host
// registers and give null (Language: the token) for what they don't know; a run, its stages, players, their
// masters, inventories and stats are plain objects the host moves on; the lobby's UI parts (buttons that take
// the pointer only while their layer is on top, input source filters, gamepad input events, glyphs) do what the
// game's do. Nothing is drawn and nothing goes over a network.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rewired;
using RoR2.Stats;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1
    }

    public enum EquipmentIndex
    {
        None = -1
    }

    public enum ArtifactIndex
    {
        None = -1
    }

    public enum BodyIndex
    {
        None = -1
    }

    public enum DifficultyIndex
    {
        Invalid = -1
    }

    public enum GameModeIndex
    {
        Invalid = -1
    }

    public enum TeamIndex
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2
    }

    public class ItemDef : ScriptableObject
    {
        public string nameToken;
        public bool hidden;
        public Sprite pickupIconSprite;
        public AssetReferenceT<Sprite> pickupIconSpriteReference;
    }

    public class EquipmentDef : ScriptableObject
    {
        public string nameToken;
        public Sprite pickupIconSprite;
        public AssetReferenceT<Sprite> pickupIconSpriteReference;
    }

    public class ArtifactDef : ScriptableObject
    {
        public string nameToken;
        public Sprite smallIconSelectedSprite;
        public AssetReferenceT<Sprite> smallIconSelectedReference;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string displayNameToken;
        public GameObject bodyPrefab;
    }

    public class SceneDef : ScriptableObject
    {
        public string baseSceneName;
        public string nameToken;
    }

    public class DifficultyDef
    {
        public string nameToken;
        public float scalingValue;
        public Sprite iconSprite;

        public Sprite GetIconSprite() => iconSprite;
    }

    public class GameEndingDef : ScriptableObject
    {
    }

    // The content of each catalog, in the order the host registered it: its index is its place.
    public static class ItemCatalog
    {
        public static readonly List<ItemDef> allItemDefs = new List<ItemDef>();

        public static ItemIndex Register(ItemDef def) => (ItemIndex)Catalog.Add(allItemDefs, def);

        public static ItemDef GetItemDef(ItemIndex index) => Catalog.Get(allItemDefs, (int)index);
    }

    public static class EquipmentCatalog
    {
        public static readonly List<EquipmentDef> equipmentDefs = new List<EquipmentDef>();

        public static EquipmentIndex Register(EquipmentDef def) => (EquipmentIndex)Catalog.Add(equipmentDefs, def);

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => Catalog.Get(equipmentDefs, (int)index);
    }

    public static class ArtifactCatalog
    {
        public static readonly List<ArtifactDef> artifactDefs = new List<ArtifactDef>();

        public static ArtifactIndex Register(ArtifactDef def) => (ArtifactIndex)Catalog.Add(artifactDefs, def);

        public static ArtifactDef GetArtifactDef(ArtifactIndex index) => Catalog.Get(artifactDefs, (int)index);
    }

    public static class BodyCatalog
    {
        public static readonly List<GameObject> allBodyPrefabs = new List<GameObject>();

        public static BodyIndex Register(GameObject prefab) => (BodyIndex)Catalog.Add(allBodyPrefabs, prefab);

        public static GameObject GetBodyPrefab(BodyIndex index) => Catalog.Get(allBodyPrefabs, (int)index);
    }

    public static class SurvivorCatalog
    {
        public static readonly List<SurvivorDef> allSurvivorDefs = new List<SurvivorDef>();

        public static void Register(SurvivorDef def) => Catalog.Add(allSurvivorDefs, def);

        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => body ? allSurvivorDefs.FirstOrDefault(def => def.bodyPrefab == body) : null;
    }

    public static class SceneCatalog
    {
        // The stages of a loop, in order.
        public static readonly List<SceneDef> allSceneDefs = new List<SceneDef>();

        public static SceneDef mostRecentSceneDef { get; internal set; }

        public static void Register(SceneDef def) => Catalog.Add(allSceneDefs, def);

        public static SceneDef GetSceneDefFromSceneName(string name) => allSceneDefs.FirstOrDefault(def => def.baseSceneName == name);

        internal static SceneDef NextAfter(SceneDef scene) => allSceneDefs[(allSceneDefs.IndexOf(scene) + 1) % allSceneDefs.Count];
    }

    public static class DifficultyCatalog
    {
        public static readonly List<DifficultyDef> difficultyDefs = new List<DifficultyDef>();

        public static DifficultyIndex Register(DifficultyDef def) => (DifficultyIndex)Catalog.Add(difficultyDefs, def);

        public static DifficultyDef GetDifficultyDef(DifficultyIndex index) => Catalog.Get(difficultyDefs, (int)index);
    }

    internal static class Catalog
    {
        public static int Add<T>(List<T> list, T def)
        {
            list.Add(def);
            return list.Count - 1;
        }

        public static T Get<T>(List<T> list, int index) where T : class => index >= 0 && index < list.Count ? list[index] : null;
    }

    public static class Language
    {
        // The strings of the game's language, by token.
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetString(string token, string value) => strings[token] = value;

        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string value) ? value : token;

        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }

    public struct PlatformID
    {
        public ulong ID;

        public PlatformID(ulong id)
        {
            ID = id;
        }
    }

    public struct NetworkUserId : IEquatable<NetworkUserId>
    {
        public ulong value;
        public string strValue;
        public byte subId;

        public NetworkUserId(ulong value, byte subId)
        {
            this.value = value;
            strValue = null;
            this.subId = subId;
        }

        public PlatformID steamId => new PlatformID(value);

        public bool Equals(NetworkUserId other) => value == other.value && strValue == other.strValue && subId == other.subId;

        public override bool Equals(object other) => other is NetworkUserId id && Equals(id);

        public override int GetHashCode() => (value, strValue, subId).GetHashCode();
    }

    public struct NetworkPlayerName
    {
        public PlatformID playerId;
        public string nameOverride;

        // The name given, or the one the platform has for the id; "???" while it has none.
        public string GetResolvedName()
        {
            if (nameOverride != null)
            {
                return nameOverride;
            }
            return PlatformSystems.playerNames.TryGetValue(playerId.ID, out string name) ? name : "???";
        }
    }

    public class LobbyManager
    {
        public bool isInLobby;
        public bool ownsLobby;
    }

    public static class PlatformSystems
    {
        public static LobbyManager lobbyManager = new LobbyManager();

        /// <summary>
        /// Always false in this stub, whereas the game decides by the platform it runs on.
        /// </summary>
        public static bool ShouldUseEpicOnlineSystems => false;

        // The names the platform has for players' ids.
        public static readonly Dictionary<ulong, string> playerNames = new Dictionary<ulong, string>();
    }

    public class NetworkUser : MonoBehaviour
    {
        private static readonly List<NetworkUser> instances = new List<NetworkUser>();

        public static ReadOnlyCollection<NetworkUser> readOnlyInstancesList { get; } = instances.AsReadOnly();

        public NetworkUserId id;
        public string userName;
        public BodyIndex bodyIndexPreference;
        public uint lunarCoins;

        private void OnEnable() => instances.Add(this);

        private void OnDisable() => instances.Remove(this);
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemIndex, int> counts = new Dictionary<ItemIndex, int>();

        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();

        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;

        public int GetItemCountPermanent(ItemIndex item) => counts.TryGetValue(item, out int count) ? count : 0;

        public void GiveItem(ItemIndex item, int count = 1)
        {
            if (count <= 0)
            {
                return;
            }
            if (!itemAcquisitionOrder.Contains(item))
            {
                itemAcquisitionOrder.Add(item);
            }
            counts[item] = GetItemCountPermanent(item) + count;
        }

        public void SetEquipmentIndex(EquipmentIndex equipment) => currentEquipmentIndex = equipment;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public uint money;
        public uint voidCoins;

        public Inventory inventory => GetComponent<Inventory>();
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> all = new List<PlayerCharacterMasterController>();

        public static ReadOnlyCollection<PlayerCharacterMasterController> instances { get; } = all.AsReadOnly();

        public NetworkUser networkUser;

        public CharacterMaster master => GetComponent<CharacterMaster>();

        private void OnEnable() => all.Add(this);

        private void OnDisable() => all.Remove(this);
    }

    public class TeamManager : MonoBehaviour
    {
        private const uint MAX_LEVEL = 99;

        public static TeamManager instance { get; private set; }

        private readonly Dictionary<TeamIndex, ulong> experience = new Dictionary<TeamIndex, ulong>();

        private void OnEnable() => instance = this;

        public ulong GetTeamExperience(TeamIndex team) => experience.TryGetValue(team, out ulong value) ? value : 0;

        public void SetTeamExperience(TeamIndex team, ulong value) => experience[team] = value;

        public void GiveTeamExperience(TeamIndex team, ulong value) => experience[team] = GetTeamExperience(team) + value;

        public uint GetTeamLevel(TeamIndex team) => FindLevelForExperience(GetTeamExperience(team));

        // The experience that reaches a level: 20 for the second, each level after that 1.55 times the one before.
        public static ulong GetExperienceForLevel(uint level) => (ulong)Math.Max(20.0 * (1 - Math.Pow(1.55, level - 1.0)) / (1 - 1.55), 0);

        public static uint FindLevelForExperience(ulong experience)
        {
            uint level = 1;
            while (level < MAX_LEVEL && GetExperienceForLevel(level + 1) <= experience)
            {
                level++;
            }
            return level;
        }
    }

    public static class RunArtifactManager
    {
        // The artifacts on in the lobby and the run.
        public static readonly List<ArtifactIndex> enabledArtifacts = new List<ArtifactIndex>();
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public static event Action<Run> onRunStartGlobal;

        public static event Action<Run, GameEndingDef> onServerGameOver;

        public int stageClearCount;
        public DifficultyIndex selectedDifficulty;
        public GameModeIndex gameModeIndex;
        public SceneDef nextStageScene;
        private float stopwatch;

        /// <summary>
        /// A loop here spans as many stages as the host registered, so 10 stages cleared with 4
        /// scenes gives 2, while the game counts five stages to a loop.
        /// </summary>
        public int loopClearCount => stageClearCount / SceneCatalog.allSceneDefs.Count;

        public float GetRunStopwatch() => stopwatch;

        public void SetRunStopwatch(float seconds) => stopwatch = seconds;

        // The monsters' level: 1, going up with the minutes, the stages cleared and the difficulty.
        public float ambientLevel
        {
            get
            {
                float scaling = DifficultyCatalog.GetDifficultyDef(selectedDifficulty)?.scalingValue ?? 1f;
                double players = Math.Pow(Math.Max(1, PlayerCharacterMasterController.instances.Count), 0.2);
                double coefficient = (1 + 0.0506 * scaling * players * stopwatch / 60) * Math.Pow(1.15, stageClearCount);
                return (float)Math.Min((coefficient - 1) / 0.33 + 1, 99);
            }
        }

        // Every player of the lobby gets a master, then the run has started.
        private void Awake()
        {
            instance = this;
            gameObject.AddComponent<TeamManager>();
            foreach (NetworkUser user in NetworkUser.readOnlyInstancesList.ToList())
            {
                GameObject master = new GameObject(user.userName + " master");
                master.transform.SetParent(transform, false);
                master.AddComponent<CharacterMaster>();
                master.AddComponent<Inventory>();
                master.AddComponent<PlayerStatsComponent>();
                master.AddComponent<PlayerCharacterMasterController>().networkUser = user;
            }
            nextStageScene = SceneCatalog.allSceneDefs.FirstOrDefault();
            onRunStartGlobal?.Invoke(this);
        }

        // The run moves on: the scene it was heading to starts, and the one after it is the next.
        public void AdvanceStage()
        {
            if (Stage.instance)
            {
                stageClearCount++;
                Destroy(Stage.instance.gameObject);
            }
            SceneDef scene = nextStageScene;
            // Stages follow the catalog's order in this stub, wrapping from the last back to the
            // first, while the game picks the next stage at random among the current scene's
            // destinations and loads it as a Unity scene.
            nextStageScene = SceneCatalog.NextAfter(scene);
            SceneCatalog.mostRecentSceneDef = scene;
            GameObject stage = new GameObject(scene.baseSceneName);
            stage.SetActive(false);
            stage.transform.SetParent(transform, false);
            stage.AddComponent<Stage>();
            stage.SetActive(true);
        }

        /// <summary>
        /// Only the event is raised in this stub, while the game's BeginGameOver does more to end
        /// the run than notify listeners.
        /// </summary>
        public void BeginGameOver(GameEndingDef gameEndingDef) => onServerGameOver?.Invoke(this, gameEndingDef);

        private void OnDisable()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }

        public static event Action<Stage> onStageStartGlobal;

        private void Awake()
        {
            instance = this;
            onStageStartGlobal?.Invoke(this);
        }
    }

    public class PreGameController : MonoBehaviour
    {
        public static PreGameController instance { get; private set; }

        public GameModeIndex gameModeIndex;
        public DifficultyIndex selectedDifficulty;

        private void OnEnable() => instance = this;

        private void OnDisable()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        // Leaves the lobby (and its UI) for a run of its difficulty and game mode, at its first stage.
        public void StartRun()
        {
            GameObject run = new GameObject("Run");
            run.SetActive(false);
            Run component = run.AddComponent<Run>();
            component.selectedDifficulty = selectedDifficulty;
            component.gameModeIndex = gameModeIndex;
            Destroy(transform.root.gameObject);
            run.SetActive(true);
            component.AdvanceStage();
        }
    }

    // What a console command was given; the pause command takes nothing.
    public struct ConCommandArgs
    {
    }

    public static class PauseManager
    {
        /// <summary>
        /// Only this flag flips when the command runs in this stub, while the game's command also
        /// opens or closes its pause screen.
        /// </summary>
        public static bool isPaused { get; private set; }

        // The pause console command, the Escape key.
        public static void CCTogglePause(ConCommandArgs args) => On.RoR2.PauseManager.RunCCTogglePause(args, a => isPaused = !isPaused);
    }

    public static class InstanceTracker
    {
        private static class Instances<T>
        {
            public static readonly List<T> list = new List<T>();
        }

        public static List<T> GetInstancesList<T>() => Instances<T>.list;

        public static void Add<T>(T instance) => Instances<T>.list.Add(instance);

        public static void Remove<T>(T instance) => Instances<T>.list.Remove(instance);
    }
}

namespace RoR2.Stats
{
    public class StatDef
    {
        public static readonly List<StatDef> allStatDefs = new List<StatDef>();

        public static readonly StatDef totalKills = Register("totalKills");
        public static readonly StatDef totalEliteKills = Register("totalEliteKills");
        public static readonly StatDef totalDamageDealt = Register("totalDamageDealt");
        public static readonly StatDef totalDamageTaken = Register("totalDamageTaken");
        public static readonly StatDef goldCollected = Register("goldCollected");
        public static readonly StatDef totalPurchases = Register("totalPurchases");

        public int index;
        public string name;

        private static StatDef Register(string name)
        {
            StatDef def = new StatDef { index = allStatDefs.Count, name = name };
            allStatDefs.Add(def);
            return def;
        }
    }

    public class StatSheet
    {
        // A value for every stat, by its index.
        public readonly ulong[] fields = new ulong[StatDef.allStatDefs.Count];

        public void PushStatValue(StatDef def, ulong value) => fields[def.index] += value;
    }

    public class PlayerStatsComponent : MonoBehaviour
    {
        public readonly StatSheet currentStats = new StatSheet();

        public static StatSheet FindMasterStatSheet(CharacterMaster master) => master ? master.GetComponent<PlayerStatsComponent>()?.currentStats : null;
    }
}

namespace RoR2.Networking
{
    // The game's networking, of which the plugin names the namespace and calls nothing; there is no network here.
    internal static class NetworkSession
    {
    }
}

namespace RoR2.ContentManagement
{
    // An asset given directly, or loaded by its address from what the host registered.
    public class AssetOrDirectReference<T> where T : UnityEngine.Object
    {
        public static AssetOrDirectReference<T> GetNewInstance(AssetReferenceT<T> address, bool loadOnStart, T directRef,
            Action<T> onValidReferenceDiscovered, Action<T> onValidReferenceLost)
        {
            T result = directRef;
            if (!result && address != null && Addressables.assets.TryGetValue(address.AssetGUID, out UnityEngine.Object asset))
            {
                result = asset as T;
            }
            // The asset is looked up at once and the callback runs before this returns, while the
            // game loads an address asynchronously and calls back once the load ends; the instance
            // returned here holds nothing, and onValidReferenceLost is never called.
            if (loadOnStart && result)
            {
                onValidReferenceDiscovered?.Invoke(result);
            }
            return new AssetOrDirectReference<T>();
        }
    }
}

namespace RoR2.UI
{
    public class CharacterSelectController : MonoBehaviour
    {
        private void Awake() => On.RoR2.UI.CharacterSelectController.RunAwake(this, self => { });
    }

    public class MPEventSystem : EventSystem
    {
        public enum InputSource
        {
            MouseAndKeyboard,
            Gamepad
        }

        // RewiredConsts' UISubmit.
        private const int SUBMIT_ACTION = 14;

        public InputSource currentInputSource;
        public Player player = new Player();

        // With a gamepad the submit button clicks the selected button, or starts typing in an input field.
        private void Update()
        {
            if (currentInputSource == InputSource.Gamepad && player.GetButtonDown(SUBMIT_ACTION))
            {
                currentSelectedGameObject?.GetComponent<IPointerClickHandler>()?.OnPointerClick(new PointerEventData());
            }
        }
    }

    public static class MPEventSystemManager
    {
        public static MPEventSystem primaryEventSystem;
    }

    public class MPEventSystemLocator : MonoBehaviour
    {
        public MPEventSystem eventSystem => MPEventSystemManager.primaryEventSystem;
    }

    public class UILayer : ScriptableObject
    {
        public int priority;
    }

    // A layer of the UI: only the topmost one open takes input.
    [RequireComponent(typeof(MPEventSystemLocator))]
    public class UILayerKey : MonoBehaviour
    {
        public UILayer layer;
        /// <summary>
        /// Neither event is ever invoked in this stub, whereas the game's UILayerKey fires them as
        /// the key gains or loses the top layer.
        /// </summary>
        public UnityEvent onBeginRepresentTopLayer;
        public UnityEvent onEndRepresentTopLayer;

        /// <summary>
        /// Keys of equal priority all count as on top at once in this stub, whereas the game marks
        /// a single key per event system as the top one.
        /// </summary>
        public bool representsTopLayer => isActiveAndEnabled && layer
            && !InstanceTracker.GetInstancesList<UILayerKey>().Any(other => other.layer && other.layer.priority > layer.priority);

        private void OnEnable() => InstanceTracker.Add(this);

        private void OnDisable() => InstanceTracker.Remove(this);
    }

    [RequireComponent(typeof(MPEventSystemLocator))]
    public class MPButton : Button
    {
        public UILayerKey requiredTopLayer;
        public bool defaultFallbackButton;
        public UnityEvent onSelect;

        private bool TakesInput => !requiredTopLayer || requiredTopLayer.representsTopLayer;

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (TakesInput)
            {
                base.OnPointerClick(eventData);
            }
        }

        public override void OnSelect() => onSelect?.Invoke();
    }

    public class HGButton : MPButton
    {
        public string hoverToken;
    }

    // Shows its objects only while its input source is the one used.
    [RequireComponent(typeof(MPEventSystemLocator))]
    public class InputSourceFilter : MonoBehaviour
    {
        public MPEventSystem.InputSource requiredInputSource;
        public GameObject[] objectsToFilter = new GameObject[0];

        private void Update()
        {
            MPEventSystem eventSystem = GetComponent<MPEventSystemLocator>().eventSystem;
            bool show = eventSystem && eventSystem.currentInputSource == requiredInputSource;
            foreach (GameObject o in objectsToFilter.Where(o => o && o.activeSelf != show))
            {
                o.SetActive(show);
            }
        }
    }

    // A gamepad button's action while its layer is on top, with objects shown while it can be pressed.
    [RequireComponent(typeof(MPEventSystemLocator))]
    public class HGGamepadInputEvent : MonoBehaviour
    {
        public string actionName;
        public UILayerKey requiredTopLayer;
        public GameObject[] enabledObjectsIfActive = new GameObject[0];
        public UnityEvent actionEvent;

        private void Update()
        {
            MPEventSystem eventSystem = GetComponent<MPEventSystemLocator>().eventSystem;
            bool active = eventSystem && eventSystem.currentInputSource == MPEventSystem.InputSource.Gamepad
                && (!requiredTopLayer || requiredTopLayer.representsTopLayer);
            foreach (GameObject o in enabledObjectsIfActive.Where(o => o && o.activeSelf != active))
            {
                o.SetActive(active);
            }
            if (active && eventSystem.player.GetButtonDown(actionName))
            {
                actionEvent?.Invoke();
            }
        }
    }

    public static class Glyphs
    {
        // The gamepad binding of each action, by its name.
        public static readonly Dictionary<string, string> bindings = new Dictionary<string, string>();

        // The binding of an action, or of one direction of it.
        public static string GetGlyphString(MPEventSystem eventSystem, string actionName, AxisRange axisRange = AxisRange.Full)
        {
            // The eventSystem argument is ignored here and an action with no binding shows its own
            // name, while the game chooses the glyph for that event system's current input source.
            string binding = actionName != null && bindings.TryGetValue(actionName, out string found) ? found : actionName;
            // Bracketed text is given for the glyph in this stub, so a binding of X gives "[X]",
            // or "[X+]" and "[X-]" for one direction, while the game returns a TextMeshPro sprite
            // tag.
            return axisRange == AxisRange.Full ? $"[{binding}]" : $"[{binding}{(axisRange == AxisRange.Positive ? "+" : "-")}]";
        }
    }

    // Writes the glyph of an action into its text.
    public class InputBindingDisplayController : MonoBehaviour
    {
        public string actionName;
        public AxisRange axisRange;
        public bool useExplicitInputSource;
        public MPEventSystem.InputSource explicitInputSource;

        private void Update()
        {
            TMPro.TextMeshProUGUI text = GetComponent<TMPro.TextMeshProUGUI>();
            if (text)
            {
                // useExplicitInputSource and explicitInputSource are ignored in this stub, while
                // the game's controller uses them to show one input source's glyph whatever source
                // is in use.
                text.text = Glyphs.GetGlyphString(MPEventSystemManager.primaryEventSystem, actionName, axisRange);
            }
        }
    }

    // Keeps its text in the game's language.
    public class LanguageTextMeshController : MonoBehaviour
    {
        private string tokenValue;

        public string token
        {
            get => tokenValue;
            set
            {
                tokenValue = value;
                OnEnable();
            }
        }

        private void OnEnable()
        {
            TMPro.TextMeshProUGUI text = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            if (text && tokenValue != null)
            {
                text.text = Language.GetString(tokenValue);
            }
        }
    }

    public class TooltipProvider : MonoBehaviour
    {
        public string titleToken;
        public string overrideBodyText;

        public string titleText => Language.GetString(titleToken);

        public string bodyText => overrideBodyText;
    }
}
