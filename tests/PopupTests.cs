/*
 * Drives the lobby and the saves popup through the example host and checks the printed screens.
 * The output is often split at each "> show" so each screen can be tested in turn. Some tests run
 * the host twice on one data folder, so the second run sees the first run's saves.
 */
using System.IO;
using System.Linq;
using ProperSaveMultiSave;
using Xunit;

namespace Tests
{
    // The lobby's Saves button and the popup: the list, favorites, folders, names, duplicates, deleting, the
    // gamepad and going back, the settings page and the players' names.
    public class PopupTests
    {
        /// <summary>
        /// The first run passes two stages and leaves a Rallypoint save at Stage 3. The second, on
        /// Monsoon, passes one stage and leaves a save at Stage 2.
        /// </summary>
        private const string TWO_RUNS = "run\nstage\nstage\nlobby\nrun Monsoon\nstage\nlobby";

        /// <summary>
        /// Puts the two runs before a test's own commands, so both saves exist before the popup
        /// opens.
        /// </summary>
        private static string[] Commands(params string[] commands) => TWO_RUNS.Split('\n').Concat(commands).ToArray();

        [Fact]
        public void TheSavesButtonOpensThePopupAndIsGreyedForAPlayerWhoDoesNotOwnTheLobby()
        {
            using Example example = new Example();
            string output = example.Run("show", "click Saves", "show", "click Close", "owner no", "show");

            // Before any save exists, Load is greyed and Saves is not; the popup then explains how
            // saves come about.
            Assert.Contains("> show\nLobby (ClassicRun): Mira (Commando)\n[Load] [greyed]\n[Saves]\n> click Saves", output);
            Assert.Contains("No saves yet. ProperSave makes one at the start of every stage", output);
            Assert.EndsWith("[Load] [greyed]\n[Saves] [greyed]\n", output);
        }

        [Fact]
        public void WithAGamepadAHintShowsTheGlyphOfTheOpenButtonWhichOpensThePopup()
        {
            using Example example = new Example();
            // With a gamepad, buttons become glyph hints, and pressing action 19 opens the popup,
            // whose sort button then shows.
            string output = example.Run("gamepad", "show", "show", "press 19", "show");

            Assert.Contains("> show\nLobby (ClassicRun): Mira (Commando)\n[X] Load\n[Y] Saves\n> press 19", output);
            Assert.Contains("[Sort: newest]", Example.LastShow(output));
        }

        [Fact]
        public void TheListHasItsGroupsWithCountsThatCollapseAndItsSortOrders()
        {
            using Example example = new Example();
            // Three runs of three, one and two stages leave saves at Stages 4, 2 and 3, and an
            // empty folder Keepers is made.
            string output = example.Run("run", "stage", "stage", "stage", "lobby", "run", "stage", "lobby", "run", "stage", "stage", "lobby",
                "click Saves", "click Folder", "click Name of a new folder", "type Keepers", "click Close",
                "show", "click Saves   3", "show", "click Saves   3", "click Sort", "show", "click Sort", "show", "click Sort", "show");

            string[] shows = output.Split("> show").Skip(1).ToArray();
            // Sorting newest first puts the Stage 3 save at the top, and every group header
            // carries its count, empty groups included.
            Assert.Contains("[▼  ★ Favorites   0]\n[▼  Keepers   0]\n[▼  Saves   3]\n[Rallypoint Delta   Stage 3", shows[0]);
            // After its header is clicked, the group shows ► and its first save follows without
            // brackets.
            Assert.Contains("[►  Saves   3]\nRallypoint Delta", shows[1]);
            string[] orders = shows.Skip(2).Select(show => System.Text.RegularExpressions.Regex.Match(show, @"\[Sort: ([a-z ]+)\]").Groups[1].Value
                + ": " + string.Join(", ", System.Text.RegularExpressions.Regex.Matches(show, @"^\[.*?Stage (\d)", System.Text.RegularExpressions.RegexOptions.Multiline).Select(m => m.Groups[1].Value))).ToArray();
            // The sort goes from newest to oldest, then stage, then run time. Run time matches the
            // stage order here because the longer runs passed more stages.
            Assert.Equal(new[] { "oldest: 4, 2, 3", "stage: 4, 3, 2", "run time: 4, 3, 2" }, orders);
        }

        [Fact]
        public void ASaveOfAnotherGameModeCantBePicked()
        {
            using Example example = new Example();
            // The save comes from a ClassicRun, so once the lobby's mode changes it is greyed,
            // flagged and can't be selected.
            string output = example.Run("run", "stage", "lobby", "mode InfiniteTowerRun", "click Saves", "click Abandoned", "show");

            Assert.Contains("] [greyed] <texRainstormIcon>", output);
            Assert.Contains("(!) Does not fit this lobby", output);
            Assert.Contains("[Select] [greyed]", output);
        }

        [Fact]
        public void ASaveIsFavoritedAndUnfavorited()
        {
            using Example example = new Example();
            string output = example.Run("run", "stage", "lobby", "click Saves", "click Favorite", "show", "click Unfavorite", "show");

            string[] shows = output.Split("> show").Skip(1).ToArray();
            // A favorite moves under Favorites and gains a star; unfavoriting sends it back under
            // Saves.
            Assert.Contains("[▼  ★ Favorites   1]\n[★ Abandoned Aqueduct", shows[0]);
            Assert.Contains("[▼  ★ Favorites   0]\n[▼  Saves   1]\n[Abandoned Aqueduct", shows[1]);
        }

        [Fact]
        public void FoldersAreMadeRenamedAndDeletedAndSavesMovedInAndOut()
        {
            using Example example = new Example();
            // KEEPERS differs from Keepers only in case, and the match count below shows no second
            // folder is made. The rest renames Keepers to Best, moves Abandoned in with the
            // gamepad, takes it out again and deletes the folder after a prompt.
            string output = example.Run(Commands("click Saves", "click Folder", "click Name of a new folder", "type Keepers", "click Name of a new folder",
                "type KEEPERS", "click Close", "drag Rallypoint onto Keepers", "drag Abandoned onto Favorites", "show",
                "click Folder", "click Keepers", "click Name of a new folder", "write Best", "click Rename", "show",
                "gamepad", "click Close", "click Abandoned", "click Folder", "hover Best", "click Move here", "show",
                "click Folder", "click Take out", "mouse", "click Folder", "click Best", "click Delete", "show", "click Really delete?", "show"));

            string[] shows = output.Split("> show").Skip(1).ToArray();
            Assert.Contains("[▼  ★ Favorites   1]\n[★ Abandoned Aqueduct   Stage 2", shows[0]);
            Assert.Contains("[▼  Keepers   1]\n[Rallypoint Delta", shows[0]);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(shows[0], "Keepers   "));
            Assert.Contains("Renamed Keepers to Best", shows[1]);
            Assert.Contains("[▼  Best   1]\n[Rallypoint Delta", shows[1]);
            Assert.Contains("[▼  Best   2]", shows[2]);
            // Taking Abandoned out leaves one save in Best, which the delete prompt names.
            Assert.Contains("[Best   1 save]", shows[3]);
            Assert.Contains("[Really delete?]", shows[3]);
            Assert.Contains("Deleted the folder Best, its saves are back in the list", shows[4]);
            Assert.Contains("[▼  Saves   2]", shows[4]);
        }

        [Fact]
        public void ASaveIsNamedWithAtMost48CharactersAndTheNameRemoved()
        {
            using Example example = new Example();
            // The third name is 60 characters typed into a field limited to 48, so only 48 are
            // kept. "click Mithrix" clicks the field by its placeholder text.
            string output = example.Run("run", "stage", "lobby", "click Saves", "click Name", "type Mithrix attempt", "show",
                "click Name", "click Remove name", "show", "click Name", "click Mithrix", "type " + new string('x', 60), "show");

            string[] shows = output.Split("> show").Skip(1).ToArray();
            Assert.Contains("[Mithrix attempt   Abandoned Aqueduct   Stage 2", shows[0]);
            Assert.Contains("Took the name away", shows[1]);
            Assert.Contains("[Abandoned Aqueduct   Stage 2", shows[1]);
            Assert.Contains("[" + new string('x', 48) + "   Abandoned Aqueduct", shows[2]);
        }

        [Fact]
        public void ADuplicateIsANewRunAndDeletingAsksFirst()
        {
            using Example example = new Example();
            // Duplicating writes a second info file, whose run id differs from the first.
            example.Run("run", "stage", "lobby", "click Saves", "click Duplicate");
            Assert.Equal(2, example.InfoFiles().Select(file => SaveInfo.FromJson(File.ReadAllText(file)).RunId).Distinct().Count());

            // A second host run on the same data sees both saves. Deleting one shows a prompt
            // first, and only the confirm removes it.
            string output = example.Run("click Saves", "click Delete", "show", "click Really delete?", "show");

            string[] shows = output.Split("> show").Skip(1).ToArray();
            Assert.Contains("[Really delete?]", shows[0]);
            Assert.Contains("[▼  Saves   1]", shows[1]);
            Assert.Single(Directory.GetFiles(example.Saves, "*.bin"));
        }

        [Fact]
        public void TheDetailsScrollNoFurtherThanTheirEnd()
        {
            using Example example = new Example();
            // After action 19 opens the popup, action 30 is pressed twenty times, far more than
            // the details need, then action 29 once.
            string output = example.Run(new[] { "run", "stage", "lobby", "gamepad", "press 19" }.Concat(Enumerable.Repeat("press 30", 20)).Concat(new[] { "press 29", "show" }).ToArray());

            // One press of 29 brings Kills 20 back only if the twenty presses stopped at the end
            // instead of running past it.
            Assert.Contains("Kills 20", Example.LastShow(output));
            Assert.DoesNotContain("Mira's things", Example.LastShow(output));
        }

        [Fact]
        public void PauseAndTheCancelButtonCloseTheTopmostThingAndTheScrollButtonsMoveTheDetails()
        {
            using Example example = new Example();
            // Each pause closes one thing: the typing, then the name dialog, and later the folder
            // name field, the folder dialog and the popup. On the gamepad, 30 scrolls the details
            // header away, 29 brings it back, and 15 closes the folder dialog, then the popup.
            string output = example.Run("run", "stage", "lobby", "click Saves", "click Name", "show", "pause", "show", "pause", "show",
                "click Folder", "click Name of a new folder", "pause", "show", "pause", "show", "pause", "show",
                "gamepad", "press 19", "press 30", "show", "press 29", "click Folder", "press 15", "show", "press 15", "show");

            string[] shows = output.Split("> show").Skip(1).ToArray();
            Assert.Contains("[A name for this save, like \"Mithrix attempt\"] (typing)", shows[0]);
            Assert.Contains("[A name for this save, like \"Mithrix attempt\"]\n", shows[1]);
            Assert.DoesNotContain("[Remove name]", shows[2]);
            Assert.Contains("[Name of a new folder, or the new name]\n", shows[3]);
            Assert.DoesNotContain("[New folder]", shows[4]);
            Assert.Contains("[Sort: newest]", shows[4]);
            Assert.DoesNotContain("[Sort: newest]", shows[5]);
            Assert.DoesNotContain("Abandoned Aqueduct   Stage 2   Time", shows[6]);
            Assert.Contains("[Sort: newest]", shows[7]);
            Assert.DoesNotContain("[Move here]", shows[7]);
            Assert.Contains("Abandoned Aqueduct   Stage 2   Time", shows[7]);
            Assert.DoesNotContain("[Sort: newest]", shows[8]);
        }

        [Fact]
        public void TheSettingsPageHasTheDescriptionIconAndTheSettingsWithinTheirRanges()
        {
            using Example example = new Example();
            // Both values lie past their ranges: 600 is clamped to 500 and 0 to 1.
            string output = example.Run("options", "set \"Max saves\" 600", "set \"Stages kept per run\" 0");

            Assert.Contains("Keeps a save of every run instead of one for every group of players, and lets you pick, export, import and delete them in the lobby.\n"
                + "icon: 1x1, from icon.png\nDelete when the run ends: False (on/off)\nMax saves: 50 (0..500)\nStages kept per run: 1 (1..20)\n", output);
            Assert.Contains("Max saves: 500\n", output);
            Assert.Contains("Stages kept per run: 1\n", output);
        }

        [Fact]
        public void PlayersAreNamedByTheSavesInfoTheGameOrTheirNumber()
        {
            using Example example = new Example();
            // Kai and a player named ??? join, and split adds a fourth; the second host run reads
            // the save made here.
            example.Run("join Kai", "join ???", "split", "run", "stage", "lobby");
            string output = example.Run("click Saves", "click Abandoned", "click Select", "tooltip", "click Saves", "show");

            // The player named ??? is shown by number as Player 3, and a second Mira as Mira (2).
            Assert.Contains("Mira: Commando\n  Kai: Huntress\n  Player 3: Engineer\n  Mira (2): Commando\n", output);
            Assert.Contains("| Mira (Commando), Kai (Huntress), Player 3 (Engineer), Mira (2) (Commando)", Example.LastShow(output));
        }
    }
}
