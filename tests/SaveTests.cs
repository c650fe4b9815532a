/*
 * Drives a scripted Example session with text commands such as run, stage, lobby, click, set and
 * show, then checks the .bin saves it leaves in example.Saves and the text it prints. Each test
 * makes its own Example in a using block, so it is disposed when the test ends. Infos parses the
 * info JSON of every save, and the tests compare RunId values to tell runs apart. Stages pulls the
 * "Stage N" labels out of a printed save list in the order they appear.
 */
using System.IO;
using System.Linq;
using ProperSaveMultiSave;
using Xunit;

namespace Tests
{
    // A save for every run, kept stages, max saves, run end, ProperSave's tooltip, picking and loading.
    public class SaveTests
    {
        /// <summary>
        /// Parses each info file that InfoFiles returns into a SaveInfo, in the order they are
        /// returned.
        /// </summary>
        private static SaveInfo[] Infos(Example example) => example.InfoFiles().Select(file => SaveInfo.FromJson(File.ReadAllText(file))).ToArray();

        [Fact]
        public void EveryRunKeepsASaveOfItsOwn()
        {
            using Example example = new Example();
            // Two runs of two stages each, with Kai joined and a lobby between them, must leave
            // two files, one per run.
            example.Run("join Kai", "run", "stage", "stage", "lobby", "run", "stage", "stage");

            Assert.Equal(2, Directory.GetFiles(example.Saves, "*.bin").Length);
            SaveInfo[] infos = Infos(example);
            Assert.Equal(2, infos.Select(info => info.RunId).Distinct().Count());
            foreach (SaveInfo info in infos)
            {
                // Mira is never joined by a command, yet she is listed before Kai in every save.
                Assert.Equal(new[] { "Mira", "Kai" }, info.Players.Select(player => player.Name));
                Assert.All(info.Players, player => Assert.Equal(2, player.Items));
                // Both runs reached the same stage, so each save records the same 75 gold, two
                // items per player and level 4.
                Assert.All(info.Players, player => Assert.Equal(75ul, player.Gold));
                Assert.Equal(4u, info.Level);
            }
        }

        [Fact]
        public void OnlyTheNewestStagesOfARunAreKeptAndFavoritesStay()
        {
            using Example example = new Example();
            // With three stages kept, the first run saves stage 2 (Abandoned Aqueduct) and stage 3
            // (Rallypoint). Stage 2 is favorited, then stage 3 is loaded, and three more stages
            // add 4, 5 and 6. The newest three stay, the favorite stays, and stage 3 is pruned.
            string output = example.Run("set \"Stages kept per run\" 3", "run", "stage", "stage", "lobby", "click Saves",
                "click Abandoned", "click Favorite", "click Rallypoint", "click Load", "stage", "stage", "stage", "lobby", "click Saves", "show");

            string shown = Example.LastShow(output);
            // Only the text after the "Saves   " header is searched, so stage labels printed above
            // the list are not counted.
            Assert.Equal(new[] { "Stage 6", "Stage 5", "Stage 4", "Stage 2" }, Stages(shown.Substring(shown.IndexOf("Saves   "))));
            Assert.Contains("[★ Abandoned Aqueduct   Stage 2", shown);
            // Loading stage 3, the run's newest save, continued that run, so every kept save
            // shares one RunId.
            Assert.Single(Infos(example).Select(info => info.RunId).Distinct());
        }

        /// <summary>
        /// Takes the first "Stage N" from each line that begins with a bracket, so "[★ Abandoned
        /// Aqueduct   Stage 2   05:00" yields "Stage 2".
        /// </summary>
        private static string[] Stages(string list) =>
            System.Text.RegularExpressions.Regex.Matches(list, @"^\[.*?(Stage \d+)", System.Text.RegularExpressions.RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void PastMaxSavesTheOldestGoButNotTheCurrentOneOrAFavorite()
        {
            using Example example = new Example();
            // With Max saves at 1, the first run's stage 2 save is favorited. The second run's
            // save shows beside it as stage 3. The third run's save then takes that place as stage
            // 4. After Max saves is set to 0, a fourth run adds its save without removing the
            // third run's, leaving three files.
            string output = example.Run("set \"Max saves\" 1", "run", "stage", "lobby", "click Saves", "click Favorite", "click Close",
                "run", "stage", "stage", "lobby", "click Saves", "show", "click Close", "run", "stage", "stage", "stage", "lobby", "click Saves", "show",
                "click Close", "set \"Max saves\" 0", "run", "stage", "lobby");

            // The text before the first echoed "> show" is dropped, so shows[0] and shows[1] match
            // the two show commands.
            string[] shows = output.Split("> show").Skip(1).ToArray();
            Assert.Equal(new[] { "Stage 3", "Stage 2" }, Stages(shows[0].Split("Saves   ")[1]));
            Assert.Equal(new[] { "Stage 4", "Stage 2" }, Stages(shows[1].Split("Saves   ")[1]));
            Assert.Equal(3, Directory.GetFiles(example.Saves, "*.bin").Length);
        }

        [Fact]
        public void TheSaveStaysWhenTheRunEndsUnlessSetToDeleteItAndItIsNoFavorite()
        {
            using Example example = new Example();
            // With default settings, a run that ends in gameover still leaves its one save.
            example.Run("run", "stage", "gameover", "lobby");
            Assert.Single(Directory.GetFiles(example.Saves, "*.bin"));

            // With deletion on and two stages kept, the second run's saves go at gameover, leaving
            // only the first run's .bin and info file.
            example.Run("set \"Delete when the run ends\" true", "set \"Stages kept per run\" 2", "run", "stage", "stage", "gameover", "lobby");
            Assert.Single(Directory.GetFiles(example.Saves, "*.bin"));
            Assert.Single(example.InfoFiles());

            // The first run's save is favorited and loaded, then played to a gameover with
            // deletion on, and a single .bin remains.
            example.Run("set \"Delete when the run ends\" true", "click Saves", "click Favorite", "click Close", "load", "stage", "gameover", "lobby");
            Assert.Single(Directory.GetFiles(example.Saves, "*.bin"));
        }

        [Fact]
        public void ProperSavesTooltipNamesThePlayersTheWayThePluginKnowsThem()
        {
            using Example example = new Example();
            // The joined player named ??? appears as "Player 2" in ProperSave's tooltip, while
            // Mira keeps her name. Two stages put the run at stage 3 and 10:00.
            string output = example.Run("join ???", "run Monsoon", "stage", "stage", "lobby", "tooltip");

            Assert.Contains("Mira: Commando\n  Player 2: Huntress\nStage: 3 (Rallypoint Delta)\nTime: 10:00\nDifficulty: Monsoon", output);
        }

        [Fact]
        public void APickedSaveLoadsAndTheRunGoesOnInIt()
        {
            using Example example = new Example();
            // Rallypoint Delta (run one, stage 3) is picked with Select and then loaded, restoring
            // its stage, time, level, gold and items. One more stage moves that save to Abyssal
            // Depths stage 4, still marked "will load", while the file count stays at two.
            string output = example.Run("run", "stage", "stage", "lobby", "run", "stage", "lobby", "click Saves",
                "click Rallypoint", "click Select", "load", "show", "stage", "lobby", "click Saves", "show");

            Assert.Contains("Run: stage 3, Rallypoint Delta, 10 min, level 4\n  Mira (Commando): $75, items: Paul's Goat Hoof x1, Tougher Times x1", output);
            string list = Example.LastShow(output);
            Assert.Equal(2, Directory.GetFiles(example.Saves, "*.bin").Length);
            Assert.Contains("[Abyssal Depths   Stage 4   15:00   will load", list);
            Assert.Contains("[Abandoned Aqueduct   Stage 2   05:00 |", list);
        }

        [Fact]
        public void ADoubleClickPicksASaveUntilARunStarts()
        {
            using Example example = new Example();
            // Clicking Rallypoint twice picks it, and the last show no longer has the sort
            // control. The first tooltip names Rallypoint. After a run starts and returns to the
            // lobby, the tooltip shows Abandoned Aqueduct instead.
            string output = example.Run("run", "stage", "stage", "lobby", "run", "stage", "lobby", "click Saves",
                "click Rallypoint", "click Rallypoint", "show", "tooltip", "run", "lobby", "tooltip");

            string[] tooltips = output.Split("> tooltip").Skip(1).ToArray();
            Assert.DoesNotContain("[Sort: newest]", Example.LastShow(output));
            Assert.Contains("Stage: 3 (Rallypoint Delta)", tooltips[0]);
            Assert.Contains("Stage: 2 (Abandoned Aqueduct)", tooltips[1]);
        }

        [Fact]
        public void LoadInThePopupPicksAndLoadsAtOnce()
        {
            using Example example = new Example();
            // Clicking Load in the popup selects Rallypoint and loads it without a separate load
            // command.
            string output = example.Run("run", "stage", "stage", "lobby", "run", "stage", "lobby", "click Saves", "click Rallypoint", "click Load", "show");

            Assert.Contains("Run: stage 3, Rallypoint Delta", output);
        }

        [Fact]
        public void AnOlderStageOfARunLoadedGoesOnAsANewRun()
        {
            using Example example = new Example();
            // Loading stage 2 of a run whose newest save is stage 3, then playing a stage, adds a
            // third save under a second RunId.
            example.Run("set \"Stages kept per run\" 3", "run", "stage", "stage", "lobby", "click Saves", "click Abandoned", "click Load", "stage");

            SaveInfo[] infos = Infos(example);
            Assert.Equal(3, infos.Length);
            Assert.Equal(2, infos.Select(info => info.RunId).Distinct().Count());
        }

        [Fact]
        public void APickedSaveThatNoLongerFitsTheLobbyFallsBackToProperSavesPick()
        {
            using Example example = new Example();
            // After Rallypoint is picked, switching the lobby to InfiniteTowerRun and back to
            // ClassicRun drops the pick, so the second tooltip shows Abandoned Aqueduct.
            string output = example.Run("run", "stage", "stage", "lobby", "run", "stage", "lobby", "click Saves", "click Rallypoint", "click Select",
                "tooltip", "mode InfiniteTowerRun", "mode ClassicRun", "tooltip");

            string[] tooltips = output.Split("> tooltip").Skip(1).ToArray();
            Assert.Contains("Stage: 3 (Rallypoint Delta)", tooltips[0]);
            Assert.Contains("Stage: 2 (Abandoned Aqueduct)", tooltips[1]);
        }
    }
}
