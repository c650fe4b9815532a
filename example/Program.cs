// The example host of the plugin: it does the part of the game and of BepInEx around it and no more. It makes a data
// folder, registers a little game content, loads ProperSave and the plugin as BepInEx does and puts one local player
// in a lobby. Then it reads commands, one a line, and runs a frame after each (see `help`).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using ProperSave;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.Stats;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Static state shared by all commands: Main sets up the event system and the lobby once, then
    /// each command reads or changes the lobby, the game mode, the hovered part, the next id and
    /// the game-over flag, and a frame runs after it.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Printed for any first word the switch in Command does not know; an empty line prints
        /// nothing, and quit is handled by the loop in Main before Command is reached.
        /// </summary>
        private const string HELP = "join NAME | split | mode NAME | run [DIFFICULTY] | stage | gameover | lobby | show | click TEXT | hover TEXT | "
            + "drag TEXT onto TEXT | type TEXT | write TEXT | pause | gamepad | mouse | press ACTION | tooltip | load | options | set \"SETTING\" VALUE | owner yes|no | quit";

        /// <summary>
        /// Only metadata goes into PluginInfos for this GUID, with no Location, so the plugin list
        /// holds RiskOfOptions although nothing is loaded for it.
        /// </summary>
        private const string RISK_OF_OPTIONS_GUID = "com.rune580.riskofoptions";

        // The local player's platform id; players who join get the ones after it.
        private const ulong LOCAL_ID = 76561198000000001;

        /// <summary>
        /// The position in this array is the GameModeIndex: the mode command turns a name into its
        /// position and UpdateLobbyTitle turns the index back into a name, so the order here must
        /// stay as it is.
        /// </summary>
        private static readonly string[] GAME_MODES = { "ClassicRun", "InfiniteTowerRun", "EclipseRun" };

        /// <summary>
        /// Used by the lobby title; RegisterContent fills its characters once at start.
        /// </summary>
        private static readonly TMP_FontAsset font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        private static MPEventSystem eventSystem;
        /// <summary>
        /// The lobby object, replaced each time ShowLobby runs; Everything and the tooltip and load
        /// commands search under it.
        /// </summary>
        private static GameObject lobby;
        /// <summary>
        /// The title text of the current lobby, rewritten after every command by UpdateLobbyTitle.
        /// </summary>
        private static TextMeshProUGUI lobbyTitle;
        /// <summary>
        /// Kept apart from the PreGameController so that a new lobby made by ShowLobby gets the
        /// mode chosen before.
        /// </summary>
        private static GameModeIndex gameMode;
        /// <summary>
        /// The part the pointer last entered; Hover sends it exit events before entering another.
        /// </summary>
        private static GameObject hovered;
        /// <summary>
        /// The id the next Join hands out: the first Join, for Mira, gets LOCAL_ID and each later
        /// one the next number.
        /// </summary>
        private static ulong nextId = LOCAL_ID;
        /// <summary>
        /// Set by gameover and cleared by ShowLobby; while it is set, stage and gameover refuse,
        /// even though Run.instance still exists.
        /// </summary>
        private static bool gameOver;

        public static void Main(string[] args)
        {
            // The first argument names the data folder; without one it is example-data under the
            // current directory, made absolute.
            Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "example-data");
            Directory.CreateDirectory(Application.persistentDataPath);
            // Content and language strings are registered before the event system and the plugins
            // are made, so the catalogs are filled when the plugin components start.
            RegisterContent();

            eventSystem = new GameObject("EventSystem").AddComponent<MPEventSystem>();
            // Made the primary event system before the lobby is built, so UI parts made later find
            // it.
            MPEventSystemManager.primaryEventSystem = eventSystem;

            // BepInEx: the plugins there are, then each loaded onto its manager object, ProperSave first.
            Chainloader.PluginInfos[RISK_OF_OPTIONS_GUID] = new PluginInfo { Metadata = new BepInPlugin(RISK_OF_OPTIONS_GUID, "RiskOfOptions", "2.8.2") };
            // One object carries both plugin components.
            GameObject manager = new GameObject("BepInEx_Manager");
            foreach (Type plugin in new[] { typeof(ProperSavePlugin), typeof(ProperSaveMultiSave.ProperSaveMultiSave) })
            {
                // The GUID, name and version come from the BepInPlugin attribute on the plugin
                // class.
                BepInPlugin metadata = plugin.GetCustomAttribute<BepInPlugin>();
                // Location is the assembly's file; the options command looks for icon.png in its
                // folder.
                Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata, Location = plugin.Assembly.Location };
                // The entry is filled before the component is added, so the plugin's PluginInfos
                // entry is there from the moment the component exists.
                manager.AddComponent(plugin);
            }

            // The first user added; the split command treats the first user in
            // NetworkUser.readOnlyInstancesList as the local one.
            Join("Mira");
            ShowLobby();
            // One frame runs before the first command is read.
            PlayerLoop.RunFrame();

            string line;
            // Stops at the end of input or at a line that is quit once trimmed.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // When commands come from a file or a pipe, each is echoed after a > mark, so the
                // output reads as a transcript.
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + line);
                }
                // A command that throws prints the exception and the loop goes on; the frame after
                // it still runs.
                try
                {
                    Command(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine($"error: {e}");
                }
                PlayerLoop.RunFrame();
                // Pressed and held are emptied after the frame, so an action given by press lasts
                // exactly one frame.
                eventSystem.player.pressed.Clear();
                eventSystem.player.held.Clear();
            }
        }

        private static void Command(string line)
        {
            // Words are split on white space, but a quoted part is one word without its quotes:
            // set "Some name" 5 gives set, Some name and 5.
            List<string> words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
            // The raw text after the first space, quotes kept, for commands that take the whole
            // rest; it is empty for a one-word line.
            string rest = words.Count > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
            switch (words.FirstOrDefault())
            {
                // An empty line does nothing, not even the title update at the end.
                case null:
                    return;
                case "join":
                    Join(rest);
                    break;
                case "split":
                    NetworkUser local = NetworkUser.readOnlyInstancesList[0];
                    // The new user shares the local id and name; its sub-id is how many users
                    // already have that id, so the first split gets 1 and the second gets 2.
                    AddUser(local.userName, local.id.value, (byte)NetworkUser.readOnlyInstancesList.Count(user => user.id.value == local.id.value));
                    break;
                case "mode":
                    // Names match without case; an unknown name gives -1.
                    int mode = Array.FindIndex(GAME_MODES, name => name.Equals(rest, StringComparison.OrdinalIgnoreCase));
                    // The checks are chained with &&, so only the first failed one prints;
                    // PreGameController.instance turns into a bool through Unity's object test,
                    // false when there is no lobby controller.
                    if (Needs(mode >= 0, "The game modes are " + string.Join(", ", GAME_MODES)) && Needs(PreGameController.instance, "Go to the lobby first"))
                    {
                        // Kept in gameMode too, so a later lobby starts with the same mode.
                        gameMode = (GameModeIndex)mode;
                        PreGameController.instance.gameModeIndex = gameMode;
                    }
                    break;
                case "run":
                    if (Needs(PreGameController.instance, "Go to the lobby first"))
                    {
                        StartRun(rest);
                    }
                    break;
                case "stage":
                    if (Needs(Run.instance && !gameOver, "No run is going on"))
                    {
                        Stage();
                    }
                    break;
                case "gameover":
                    if (Needs(Run.instance && !gameOver, "No run is going on"))
                    {
                        // The flag is set before BeginGameOver is called, and the ending passed is
                        // a new, empty GameEndingDef.
                        gameOver = true;
                        Run.instance.BeginGameOver(ScriptableObject.CreateInstance<GameEndingDef>());
                    }
                    break;
                case "lobby":
                    ShowLobby();
                    break;
                case "show":
                    Show();
                    break;
                case "click":
                    Click(rest);
                    break;
                case "hover":
                    Hover(rest);
                    break;
                case "drag":
                    // The last " onto " splits the text, so the first name may itself hold that
                    // word; the 6 below is the length of " onto ". For Syringe onto Slot 2 the
                    // parts are Syringe and Slot 2, and onto > 0 needs a non-empty first name.
                    int onto = rest.LastIndexOf(" onto ", StringComparison.Ordinal);
                    if (Needs(onto > 0, "drag TEXT onto TEXT"))
                    {
                        Drag(rest.Substring(0, onto), rest.Substring(onto + 6));
                    }
                    break;
                case "type":
                case "write":
                    // The first focused field in drawing order is used.
                    TMP_InputField field = Everything().Select(o => o.GetComponent<TMP_InputField>()).FirstOrDefault(f => f && f.isFocused);
                    if (Needs(field, "No input field is focused"))
                    {
                        // Both commands call Type with the rest; only type then calls Submit.
                        field.Type(rest);
                        if (words[0] == "type")
                        {
                            field.Submit();
                        }
                    }
                    break;
                case "pause":
                    // Toggles pause as the console command would, with empty arguments.
                    PauseManager.CCTogglePause(new ConCommandArgs());
                    break;
                case "gamepad":
                case "mouse":
                    // The lobby's two InputSourceFilter components each name one of these sources.
                    eventSystem.currentInputSource = words[0] == "gamepad" ? MPEventSystem.InputSource.Gamepad : MPEventSystem.InputSource.MouseAndKeyboard;
                    break;
                case "press":
                    // A number is used as the action id directly; otherwise the name is looked up
                    // in the mapping, and an unknown name gives -1. With RegisterContent's table,
                    // press UISubmit and press 14 are the same.
                    int action = int.TryParse(rest, out int id) ? id : Rewired.ReInput.mapping.GetAction(rest)?.id ?? -1;
                    // Both held and pressed get the action, and Main clears them after the next
                    // frame.
                    eventSystem.player.held.Add(action);
                    eventSystem.player.pressed.Add(action);
                    break;
                case "tooltip":
                    if (Needs(PreGameController.instance, "Go to the lobby first"))
                    {
                        // Takes the first tooltip under the lobby, inactive objects included.
                        TooltipProvider tooltip = lobby.GetComponentInChildren<TooltipProvider>(true);
                        Console.WriteLine(tooltip.titleText);
                        Console.WriteLine(tooltip.bodyText);
                    }
                    break;
                case "load":
                    if (Needs(PreGameController.instance, "Go to the lobby first"))
                    {
                        // Unlike click, the button is found by its object name, inactive ones
                        // included, and it is clicked without checking interactable.
                        lobby.GetComponentsInChildren<HGButton>(true).First(o => o.name == "[ProperSave] Load").OnPointerClick(new PointerEventData());
                    }
                    break;
                case "options":
                    Options();
                    break;
                case "set":
                    // Needs at least a name and a value; the name is matched without case against
                    // every option's Name, and words[1] is already free of its quotes.
                    BaseOption option = words.Count > 2 ? ModSettingsManager.Options.FirstOrDefault(o => o.Name.Equals(words[1], StringComparison.OrdinalIgnoreCase)) : null;
                    if (Needs(option != null, "set \"SETTING\" VALUE, the settings are " + string.Join(", ", ModSettingsManager.Options.Select(o => $"\"{o.Name}\""))))
                    {
                        // Only format and overflow errors from SetValue are reported here, with
                        // the option's range; any other error goes on to Main. The value is
                        // printed afterwards either way.
                        try
                        {
                            option.SetValue(words[2]);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            Console.WriteLine($"{words[2]} is not a value of {option.Name} ({option.Range})");
                        }
                        Console.WriteLine($"{option.Name}: {option.Entry.BoxedValue}");
                    }
                    break;
                case "owner":
                    // The lobby is marked as joined; only the exact word yes gives ownership, and
                    // any other rest takes it away.
                    PlatformSystems.lobbyManager.isInLobby = true;
                    PlatformSystems.lobbyManager.ownsLobby = rest == "yes";
                    break;
                default:
                    Console.WriteLine(HELP);
                    break;
            }
            // Runs after every command except an empty line, so the title keeps up with joins,
            // splits and mode changes.
            UpdateLobbyTitle();
        }

        // Says what is wrong with a command when it can't be done.
        private static bool Needs(bool condition, string message)
        {
            if (!condition)
            {
                Console.WriteLine(message);
            }
            // Returning the condition lets a caller write if (Needs(...)) and chain checks with
            // &&.
            return condition;
        }

        // The game's content: scenes, survivors, items (one hidden), equipment, artifacts and difficulties, with
        // their English names and blank icons. Items' icons are loaded by address, the others' are given directly.
        private static void RegisterContent()
        {
            // Printable ASCII, 32 to 126 (95 characters), plus three symbols go into the shared
            // font.
            foreach (char c in Enumerable.Range(32, 95).Select(c => (char)c).Concat("★▼►"))
            {
                font.characters.Add(c);
            }
            foreach ((string name, string english) in new[] { ("golemplains", "Titanic Plains"), ("goolake", "Abandoned Aqueduct"),
                ("frozenwall", "Rallypoint Delta"), ("dampcavesimple", "Abyssal Depths"), ("skymeadow", "Sky Meadow") })
            {
                // The scene's base name is its short name, such as golemplains; the English name
                // goes to the name token.
                SceneCatalog.Register(Def<SceneDef>(name, english, (def, token) => { def.baseSceneName = name; def.nameToken = token; }));
            }
            foreach (string name in new[] { "Commando", "Huntress", "Engineer" })
            {
                // Each survivor's body is registered in the same loop, so bodies and survivors are
                // registered in the same order; AddUser picks a BodyIndex by counting modulo the
                // number of survivors.
                GameObject body = new GameObject(name + "Body");
                BodyCatalog.Register(body);
                SurvivorCatalog.Register(Def<SurvivorDef>(name, name, (def, token) => { def.displayNameToken = token; def.bodyPrefab = body; }));
            }
            foreach ((string name, string english, bool hidden) in new[] { ("Syringe", "Soldier's Syringe", false), ("Hoof", "Paul's Goat Hoof", false),
                ("Bear", "Tougher Times", false), ("Mushroom", "Bustling Fungus", false), ("DrizzlePlayerHelper", "Drizzle Help", true) })
            {
                // The icon is stored under the address guid-NAME, which the item's
                // pickupIconSpriteReference then names.
                Addressables.assets["guid-" + name] = Icon(name);
                ItemCatalog.Register(Def<ItemDef>(name, english, (def, token) =>
                {
                    def.nameToken = token;
                    // Of the items here, only DrizzlePlayerHelper is hidden.
                    def.hidden = hidden;
                    def.pickupIconSpriteReference = new AssetReferenceT<Sprite>("guid-" + name);
                }));
            }
            foreach ((string name, string english) in new[] { ("Fruit", "Foreign Fruit"), ("CritOnUse", "Ocular HUD") })
            {
                EquipmentCatalog.Register(Def<EquipmentDef>(name, english, (def, token) => { def.nameToken = token; def.pickupIconSprite = Icon(name); }));
            }
            foreach ((string name, string english) in new[] { ("Command", "Artifact of Command"), ("Sacrifice", "Artifact of Sacrifice") })
            {
                ArtifactCatalog.Register(Def<ArtifactDef>(name, english, (def, token) => { def.nameToken = token; def.smallIconSelectedSprite = Icon(name); }));
            }
            // The artifact index right after None is switched on for every run.
            RunArtifactManager.enabledArtifacts.Add(ArtifactIndex.None + 1);
            foreach ((string name, float scaling) in new[] { ("Drizzle", 1f), ("Rainstorm", 2f), ("Monsoon", 3f) })
            {
                // The English name of each difficulty is its plain name, which is what run
                // DIFFICULTY matches against.
                Language.SetString("DIFFICULTY_" + name.ToUpperInvariant(), name);
                DifficultyCatalog.Register(new DifficultyDef { nameToken = "DIFFICULTY_" + name.ToUpperInvariant(), scalingValue = scaling, iconSprite = Icon(name) });
            }

            // The game's input actions, with the gamepad buttons they are on.
            foreach ((int id, string name, string binding) in new[] { (14, "UISubmit", "A"), (15, "UICancel", "B"), (19, "UISubmenuUp", "Y"),
                (20, "UISubmenuDown", "X"), (29, "UIScrollUp", "RS Up"), (30, "UIScrollDown", "RS Down") })
            {
                // Each action is placed in the mapping at its fixed id, and Glyphs maps its name
                // to a gamepad button label.
                Rewired.ReInput.mapping.actions[id] = new Rewired.InputAction { id = id, name = name };
                Glyphs.bindings[name] = binding;
            }
        }

        /// <summary>
        /// Def&lt;ItemDef&gt;("Syringe", "Soldier's Syringe", ...) builds the token
        /// ITEMDEF_SYRINGE_NAME, maps it to Soldier's Syringe, and hands the def and the token to
        /// set, which stores the token in whatever field that type uses.
        /// </summary>
        private static T Def<T>(string name, string english, Action<T, string> set) where T : ScriptableObject
        {
            T def = ScriptableObject.CreateInstance<T>();
            def.name = name;
            string token = typeof(T).Name.ToUpperInvariant() + "_" + name.ToUpperInvariant() + "_NAME";
            Language.SetString(token, english);
            set(def, token);
            return def;
        }

        // A blank icon, known by its name.
        private static Sprite Icon(string name)
        {
            // A 1 by 1 texture; only the name tells icons apart.
            Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            // For Syringe the name is texSyringeIcon, which Show prints in angle brackets.
            sprite.name = "tex" + name + "Icon";
            return sprite;
        }

        // A player of another machine, or of this one when none is there yet; the platform knows their name
        // unless it is a placeholder.
        private static void Join(string name)
        {
            // The name ??? is not stored with the platform.
            if (name != "???")
            {
                PlatformSystems.playerNames[nextId] = name;
            }
            // This user gets the current id and the next Join gets the one after it; sub-id 0
            // marks a player of their own.
            AddUser(name, nextId++, 0);
        }

        private static void AddUser(string name, ulong id, byte subId)
        {
            // The object is inactive while id, name and body are set, and is activated last, so
            // the NetworkUser's enable step sees them.
            GameObject o = new GameObject("NetworkUser " + name);
            o.SetActive(false);
            NetworkUser user = o.AddComponent<NetworkUser>();
            user.id = new NetworkUserId(id, subId);
            user.userName = name;
            // Survivors go round in join order: with three survivors, a user added when the list
            // holds 3 gets body 0.
            user.bodyIndexPreference = (BodyIndex)(NetworkUser.readOnlyInstancesList.Count % SurvivorCatalog.allSurvivorDefs.Count);
            o.SetActive(true);
        }

        // The lobby of the game: a canvas with the character select screen, its UI layer and the filters that show
        // parts of it with the mouse or with a gamepad only. ProperSave and the plugin add their buttons to it.
        private static void ShowLobby()
        {
            // Going to the lobby ends a run by destroying its object.
            if (Run.instance)
            {
                Object.Destroy(Run.instance.gameObject);
            }
            if (lobby)
            {
                Object.Destroy(lobby);
            }
            // A new lobby clears the game-over flag.
            gameOver = false;
            lobby = new GameObject("Lobby");
            PreGameController controller = lobby.AddComponent<PreGameController>();
            controller.gameModeIndex = gameMode;
            // Difficulty index 1, the same kind of index StartRun makes from a position in
            // DifficultyCatalog.difficultyDefs.
            controller.selectedDifficulty = (DifficultyIndex)1;
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            canvas.transform.SetParent(lobby.transform, false);

            GameObject select = new GameObject("CharacterSelect", typeof(RectTransform));
            // The screen stays inactive while its components are added and is activated at the
            // end, so they start together with the title and filters in place.
            select.SetActive(false);
            select.transform.SetParent(canvas.transform, false);
            lobbyTitle = new GameObject("Title", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            lobbyTitle.rectTransform.SetParent(select.transform, false);
            lobbyTitle.font = font;
            select.AddComponent<UILayerKey>().layer = ScriptableObject.CreateInstance<UILayer>();
            // One filter for each input source.
            select.AddComponent<InputSourceFilter>().requiredInputSource = MPEventSystem.InputSource.MouseAndKeyboard;
            select.AddComponent<InputSourceFilter>().requiredInputSource = MPEventSystem.InputSource.Gamepad;
            select.AddComponent<CharacterSelectController>();
            select.SetActive(true);
            UpdateLobbyTitle();
        }

        private static void UpdateLobbyTitle()
        {
            // There is no title before the first lobby.
            if (lobbyTitle)
            {
                string players = string.Join(", ", NetworkUser.readOnlyInstancesList.Select(user => $"{user.userName} ({Survivor(user.bodyIndexPreference)})"));
                // With one user and the first mode this reads Lobby (ClassicRun): Mira (Commando).
                lobbyTitle.text = $"Lobby ({GAME_MODES[(int)gameMode]}): {players}";
            }
        }

        /// <summary>
        /// Goes from the body index to its prefab, then to the survivor with that prefab, then to
        /// its display name.
        /// </summary>
        private static string Survivor(BodyIndex body) =>
            Language.GetString(SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.GetBodyPrefab(body))?.displayNameToken);

        private static void StartRun(string difficulty)
        {
            // With no name given, the lobby's current difficulty is kept.
            if (difficulty.Length > 0)
            {
                // Matches the English name without case, so run monsoon picks Monsoon; the
                // position in the list is then used as the DifficultyIndex.
                int index = DifficultyCatalog.difficultyDefs.FindIndex(def => Language.GetString(def.nameToken).Equals(difficulty, StringComparison.OrdinalIgnoreCase));
                if (!Needs(index >= 0, "The difficulties are " + string.Join(", ", DifficultyCatalog.difficultyDefs.Select(def => Language.GetString(def.nameToken)))))
                {
                    return;
                }
                PreGameController.instance.selectedDifficulty = (DifficultyIndex)index;
            }
            PreGameController.instance.StartRun();
            Console.WriteLine($"The run starts on {Language.GetString(SceneCatalog.mostRecentSceneDef.nameToken)}");
        }

        // The run moves on: each player gets an item (and an equipment on the second stage), money and kills, the
        // team experience, then the next stage starts and ProperSave saves.
        private static void Stage()
        {
            Run run = Run.instance;
            // The number of the stage being finished: 1 on the first stage command.
            int stage = run.stageClearCount + 1;
            for (int i = 0; i < PlayerCharacterMasterController.instances.Count; i++)
            {
                CharacterMaster master = PlayerCharacterMasterController.instances[i].master;
                // Players get different items in turn: with five items, on stage 1 the first
                // player gets index 1 and the second index 2.
                master.inventory.GiveItem((ItemIndex)((stage + i) % ItemCatalog.allItemDefs.Count));
                // Equipment is given only on the second stage, by player position.
                if (stage == 2)
                {
                    master.inventory.SetEquipmentIndex((EquipmentIndex)(i % EquipmentCatalog.equipmentDefs.Count));
                }
                // Money grows with the stage: 25 on stage 1, 75 on stage 3, added each time; gold
                // collected follows the same numbers.
                master.money += (uint)(25 * stage);
                StatSheet stats = PlayerStatsComponent.FindMasterStatSheet(master);
                // Kills differ by player, 20 for the first and 21 for the second; the other stats
                // are fixed numbers or multiples of the stage.
                stats.PushStatValue(StatDef.totalKills, (ulong)(20 + i));
                stats.PushStatValue(StatDef.totalEliteKills, 2);
                stats.PushStatValue(StatDef.totalDamageDealt, (ulong)(15000 * stage));
                stats.PushStatValue(StatDef.totalDamageTaken, 400);
                stats.PushStatValue(StatDef.goldCollected, (ulong)(25 * stage));
                stats.PushStatValue(StatDef.totalPurchases, 3);
            }
            // Team experience is 40 times the stage number.
            TeamManager.instance.GiveTeamExperience(TeamIndex.Player, (ulong)(40 * stage));
            // Each stage adds 300 seconds, five minutes, to the run clock; Show prints it in whole
            // minutes.
            run.SetRunStopwatch(run.GetRunStopwatch() + 300);
            run.AdvanceStage();
            // stageClearCount has moved on, so this prints the number of the stage just started.
            Console.WriteLine($"Stage {run.stageClearCount + 1}: {Language.GetString(SceneCatalog.mostRecentSceneDef.nameToken)}");
        }

        // Every active object of the screen, in the order they are drawn.
        private static IEnumerable<GameObject> Everything() => lobby ? Below(lobby.transform) : Enumerable.Empty<GameObject>();

        /// <summary>
        /// Depth first, a parent before its children and children in sibling order; an inactive
        /// object hides its whole subtree. Find reverses this to put the topmost part first.
        /// </summary>
        private static IEnumerable<GameObject> Below(Transform t) => t.gameObject.activeInHierarchy
            ? new[] { t.gameObject }.Concat(t.Cast<Transform>().SelectMany(Below))
            : Enumerable.Empty<GameObject>();

        /// <summary>
        /// One colour tag becomes a (!) mark, then every rich-text tag is removed and line breaks
        /// become a bar: bold Run, a line break, then Stage 2 reads Run | Stage 2.
        /// </summary>
        private static string Plain(string text) =>
            Regex.Replace(text.Replace("<color=#ff8a80>", "(!) "), "<[^>]*>", "").Replace("\n", " | ");

        // What a button or input field says.
        private static string Label(GameObject o)
        {
            TMP_InputField field = o.GetComponent<TMP_InputField>();
            if (field)
            {
                // An empty field shows its placeholder's text instead.
                return field.text.Length > 0 ? field.text : Plain(((TMP_Text)field.placeholder).text);
            }
            // Otherwise the enabled, non-empty texts of the object and its children, in order,
            // joined by spaces.
            return string.Join(" ", o.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.enabled && t.text.Length > 0).Select(t => Plain(t.text)));
        }

        // The run, or the screen's texts, buttons ([greyed] ones marked) and images (by their sprite's name).
        private static void Show()
        {
            // While a run object exists the run is shown instead of the screen, also after game
            // over.
            if (Run.instance)
            {
                Run run = Run.instance;
                // Minutes are whole: 900 seconds on the clock print as 15 min.
                Console.WriteLine($"Run{(gameOver ? " (game over)" : "")}: stage {run.stageClearCount + 1}, {Language.GetString(SceneCatalog.mostRecentSceneDef.nameToken)}, {(int)run.GetRunStopwatch() / 60} min, level {TeamManager.instance.GetTeamLevel(TeamIndex.Player)}");
                foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
                {
                    Inventory inventory = player.master.inventory;
                    // Items in the order they were first got, each with its permanent count.
                    string items = string.Join(", ", inventory.itemAcquisitionOrder.Select(item => $"{Language.GetString(ItemCatalog.GetItemDef(item).nameToken)} x{inventory.GetItemCountPermanent(item)}"));
                    string equipment = Language.GetString(EquipmentCatalog.GetEquipmentDef(inventory.currentEquipmentIndex)?.nameToken) ?? "none";
                    Console.WriteLine($"  {player.networkUser.userName} ({Survivor(player.networkUser.bodyIndexPreference)}): ${player.master.money}, items: {items}, equipment: {equipment}");
                }
                return;
            }
            Show(lobby.transform);
        }

        private static void Show(Transform t)
        {
            GameObject o = t.gameObject;
            // An inactive part or a row scrolled out of its list prints nothing, and neither does
            // anything below it.
            if (!o.activeInHierarchy || ScrolledAway(t as RectTransform))
            {
                return;
            }
            Selectable selectable = o.GetComponent<Selectable>();
            // A button or field is one line and ends the walk there: its label in brackets,
            // [greyed] when not interactable, (typing) when it is the focused field, then the
            // sprite names of its enabled images.
            if (selectable)
            {
                string images = string.Concat(o.GetComponentsInChildren<Image>().Where(i => i.enabled && i.sprite).Select(i => $" <{i.sprite.name}>"));
                string typing = selectable is TMP_InputField field && field.isFocused ? " (typing)" : "";
                Console.WriteLine($"[{Label(o)}]{(selectable.interactable ? "" : " [greyed]")}{typing}{images}");
                return;
            }
            List<Transform> children = t.Cast<Transform>().Where(child => child.gameObject.activeInHierarchy).ToList();
            string own = Content(o);
            // With no text or image of its own, and every active child a leaf at the same height
            // as the first, the children print as one line. DetailsPanel's icon rows, with icons
            // and counts all at y 0, print this way. With no active children the test holds and
            // nothing prints.
            if (own == null && children.All(child => child.childCount == 0 && child is RectTransform rect && rect.anchoredPosition.y == ((RectTransform)children[0]).anchoredPosition.y))
            {
                // Parts side by side, such as icons and their counts.
                string row = string.Join(" ", children.Select(child => Content(child.gameObject)).Where(c => c != null));
                if (row.Length > 0)
                {
                    Console.WriteLine(row);
                }
                return;
            }
            // Otherwise the part's own text or image comes first, then each child on its own.
            if (own != null)
            {
                Console.WriteLine(own);
            }
            foreach (Transform child in children)
            {
                Show(child);
            }
        }

        /// <summary>
        /// Text wins over an image; null means the part shows neither.
        /// </summary>
        private static string Content(GameObject o)
        {
            TextMeshProUGUI text = o.GetComponent<TextMeshProUGUI>();
            if (text && text.enabled && text.text.Length > 0)
            {
                return Plain(text.text);
            }
            Image image = o.GetComponent<Image>();
            return image && image.enabled && image.sprite ? $"<{image.sprite.name}>" : null;
        }

        // A row laid out from the top of a list that has been scrolled past it.
        private static bool ScrolledAway(RectTransform row)
        {
            // A transform that is not a RectTransform, or has no RectTransform parent, never
            // counts as scrolled away.
            RectTransform list = row ? row.parent as RectTransform : null;
            // Only rows anchored and pivoted at the top of a list pivoted at its top are tested,
            // and they count when the row's bottom is at or above the list's top. A DetailsPanel
            // row at y -100, 30 high, with the content scrolled to 140, gives -100 + 140 - 30 =
            // 10, so it is skipped.
            return list && row.anchorMin.y == 1 && row.pivot.y == 1 && list.pivot.y == 1
                && row.anchoredPosition.y + list.anchoredPosition.y - row.sizeDelta.y >= 0;
        }

        // The button, input field or other part that takes the pointer whose text is that (or begins or has it),
        // the topmost first; parts behind an open layer take nothing.
        private static GameObject Find(string text, Func<GameObject, bool> takes)
        {
            // An MPButton that needs a top layer takes the pointer only while that layer is on
            // top. Reversing the drawing order puts the topmost part first.
            List<GameObject> parts = Everything().Where(o => takes(o) && (!(o.GetComponent<MPButton>() is MPButton button)
                || !button.requiredTopLayer || button.requiredTopLayer.representsTopLayer)).Reverse().ToList();
            // An exact label beats one that begins with the text, which beats one that only holds
            // it, all without case; within each kind the topmost part wins.
            GameObject found = parts.FirstOrDefault(o => Label(o).Equals(text, StringComparison.OrdinalIgnoreCase))
                ?? parts.FirstOrDefault(o => Label(o).StartsWith(text, StringComparison.OrdinalIgnoreCase))
                ?? parts.FirstOrDefault(o => Label(o).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            // Reports the miss and gives null to the caller.
            if (!found)
            {
                Console.WriteLine($"Nothing to point at says \"{text}\"");
            }
            return found;
        }

        private static void Click(string text)
        {
            // Any Selectable can be clicked, buttons and input fields alike.
            GameObject o = Find(text, part => part.GetComponent<Selectable>());
            if (!o)
            {
                return;
            }
            // A greyed part is reported but still gets the click, so its own handler decides what
            // happens.
            if (!o.GetComponent<Selectable>().interactable)
            {
                Console.WriteLine($"\"{Label(o)}\" is greyed");
            }
            // Only the first click handler gets the event; a part without one does nothing.
            o.GetComponent<IPointerClickHandler>()?.OnPointerClick(new PointerEventData());
        }

        // The pointer moves onto it; with a gamepad, the selection does.
        private static void Hover(string text)
        {
            // Parts with an enter handler count as well as selectables.
            GameObject o = Find(text, part => part.GetComponent<IPointerEnterHandler>() != null || part.GetComponent<Selectable>());
            if (!o)
            {
                return;
            }
            // With a gamepad only the selection moves; no enter or exit events are sent and
            // hovered stays as it was.
            if (eventSystem.currentInputSource == MPEventSystem.InputSource.Gamepad)
            {
                eventSystem.SetSelectedGameObject(o);
                return;
            }
            if (hovered)
            {
                // Every exit handler of the part hovered before gets the event, even when it is
                // the same part, which then gets exit and then enter.
                foreach (IPointerExitHandler handler in hovered.GetComponents<IPointerExitHandler>())
                {
                    handler.OnPointerExit(new PointerEventData());
                }
            }
            hovered = o;
            foreach (IPointerEnterHandler handler in o.GetComponents<IPointerEnterHandler>())
            {
                handler.OnPointerEnter(new PointerEventData());
            }
        }

        // The mouse button goes down on one part, moves onto the other and lets go there.
        private static void Drag(string from, string to)
        {
            // Both ends are looked up before either is checked, so a command with two unknown
            // names prints two messages.
            GameObject source = Find(from, part => part.GetComponent<IBeginDragHandler>() != null);
            GameObject target = Find(to, part => part.GetComponent<IDropHandler>() != null);
            if (!source || !target)
            {
                return;
            }
            // One event data object is passed through every step.
            PointerEventData data = new PointerEventData();
            // Mouse button 0 is held from the start of the drag until after it ends.
            Input.heldMouseButtons.Add(0);
            // Begin, drag, drop on the target, then end, in the order Unity's event system sends
            // them.
            source.GetComponent<IBeginDragHandler>().OnBeginDrag(data);
            source.GetComponent<IDragHandler>()?.OnDrag(data);
            target.GetComponent<IDropHandler>().OnDrop(data);
            source.GetComponent<IEndDragHandler>()?.OnEndDrag(data);
            Input.heldMouseButtons.Remove(0);
        }

        // The Risk of Options page of the plugin.
        private static void Options()
        {
            Console.WriteLine(ModSettingsManager.Description);
            // The folder of the plugin's assembly, as Main registered it in PluginInfos.
            string location = Path.GetDirectoryName(Chainloader.PluginInfos[ProperSaveMultiSave.ProperSaveMultiSave.PLUGIN_GUID].Location);
            Sprite icon = ModSettingsManager.Icon;
            // An icon prints its texture size, and from icon.png when that file sits beside the
            // assembly, else a question mark.
            Console.WriteLine(icon ? $"icon: {icon.texture.width}x{icon.texture.height}, {(File.Exists(Path.Combine(location, "icon.png")) ? "from icon.png" : "?")}" : "icon: none");
            foreach (BaseOption option in ModSettingsManager.Options)
            {
                // Each option with its current boxed value and its range.
                Console.WriteLine($"{option.Name}: {option.Entry.BoxedValue} ({option.Range})");
            }
        }
    }
}
