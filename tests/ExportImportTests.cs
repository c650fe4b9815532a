/*
 * Exports a save that has a name, is a favorite and is filed in a folder into the fallback folder,
 * then imports it back beside a plain copy. A file that is no save is refused. Imported files
 * leave the fallback folder for its Imported subfolder.
 */
using System.IO;
using System.Linq;
using ProperSaveMultiSave;
using Xunit;

namespace Tests
{
    // Export and import through the fallback folder, where the file dialog can't open.
    public class ExportImportTests
    {
        [Fact]
        public void AnExportedSaveImportsBackWithTheSameHeaderAndInfoAsANewRun()
        {
            using Example example = new Example();
            string output = example.Run("run", "stage", "lobby", "click Saves", "click Name", "type Mithrix attempt", "click Favorite",
                "click Folder", "click Name of a new folder", "type Keepers", "click Close", "drag Mithrix onto Keepers", "click Export", "show");
            string exported = Directory.GetFiles(example.Fallback, "*.bin").Single();
            // The exported file name starts with the save's name and its stage, here stage 2 after
            // one stage command.
            Assert.StartsWith("Mithrix attempt stage 2 ", Path.GetFileName(exported));
            Assert.Contains("Exported to " + exported, output);
            string original = Directory.GetFiles(example.Saves, "*.bin").Single();
            // This second file has the same bytes but a plain name, so two saves are imported.
            File.Copy(original, Path.Combine(example.Fallback, "plain.bin"));

            output = example.Run("click Saves", "click Import", "show");

            Assert.Contains($"Imported 2 of 2 saves from {example.Fallback}", output);
            Assert.Empty(Directory.GetFiles(example.Fallback));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(example.Fallback, "Imported")).Length);
            string[] saves = Directory.GetFiles(example.Saves, "*.bin");
            Assert.Equal(3, saves.Length);
            // Export and import leave the save bytes as they were: the original and both imports
            // match byte for byte.
            Assert.All(saves, save => Assert.Equal(File.ReadAllBytes(original), File.ReadAllBytes(save)));
            SaveInfo[] infos = example.InfoFiles().Select(file => SaveInfo.FromJson(File.ReadAllText(file))).ToArray();
            // Single needs exactly one favorite and one other info. The copy keeps its name and
            // folder, but gets a run id of its own.
            SaveInfo first = infos.Single(info => info.Favorite);
            SaveInfo copy = infos.Single(info => !info.Favorite);
            Assert.Equal(("Mithrix attempt", "Keepers"), (copy.Note, copy.Folder));
            Assert.Equal(first.Players.Single().Gold, copy.Players.Single().Gold);
            Assert.NotEqual(first.RunId, copy.RunId);
        }

        [Fact]
        public void AFileThatIsNoSaveIsNotImportedAndTheSavesStayAsTheyWere()
        {
            using Example example = new Example();
            string empty = example.Run("click Saves", "click Import", "show");
            Assert.Contains($"Put the saves to import into {example.Fallback}", empty);
            example.Run("run", "stage", "lobby");
            // Text with a .bin extension is counted as one file found, but none is imported.
            File.WriteAllText(Path.Combine(example.Fallback, "notes.bin"), "not a save at all, just some text");

            string output = example.Run("click Saves", "click Import", "show");

            Assert.Contains($"Imported 0 of 1 saves from {example.Fallback}", output);
            Assert.Single(Directory.GetFiles(example.Saves, "*.bin"));
            Assert.Contains("[▼  Saves   1]", Example.LastShow(output));
        }
    }
}
