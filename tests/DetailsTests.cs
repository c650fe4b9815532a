/*
 * Runs the example host through played runs and reads the hovered save's details from what the
 * last show printed. One test reads a whole save; the other cuts the end off the save file, so the
 * details come from the info kept beside it.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // What a save holds, shown beside the list.
    public class DetailsTests
    {
        [Fact]
        public void TheDetailsOfAPlayedRunNameEachPlayersItemsAndCounts()
        {
            using Example example = new Example();
            // Kai joins Mira's lobby and the run passes three stages, so the save shown is at
            // Stage 4; hovering it is enough to fill the details.
            string output = example.Run("join Kai", "run", "stage", "stage", "stage", "lobby", "click Saves", "hover Abyssal", "show");

            string details = Example.LastShow(output);
            Assert.Contains("Abyssal Depths   Stage 4   Time 15:00\nDifficulty Rainstorm", details);
            Assert.Contains("Loops 0   Team level 5   Monster level 10\nNext stage Sky Meadow\nArtifacts \n<texCommandIcon>\n", details);
            Assert.Contains("Mira's things   Commando\nMoney $150   Void coins 0   Lunar coins 0\nItems 3\n<texHoofIcon> x1 <texBearIcon> x1 <texMushroomIcon> x1\nEquipment \n<texFruitIcon>\n"
                + "Kills 60   Elite kills 6   Purchases 9 | Damage dealt 90.0K   Damage taken 1,200   Gold collected $150\n", details);
            Assert.Contains("Kai's things   Huntress\nMoney $150   Void coins 0   Lunar coins 0\nItems 2\n<texBearIcon> x1 <texMushroomIcon> x1\nEquipment \n<texCritOnUseIcon>\n", details);
        }

        [Fact]
        public void ASaveWhoseBodyIsDamagedShowsThePlayersItemsAndGoldFromItsInfo()
        {
            using Example example = new Example();
            example.Run("join Kai", "run", "stage", "stage", "lobby");
            string save = Directory.GetFiles(example.Saves, "*.bin").Single();
            byte[] bytes = File.ReadAllBytes(save);
            // Dropping the last 40 bytes leaves the save's contents unreadable, so items show only
            // as counts with gold, and the levels come from the info file.
            File.WriteAllBytes(save, bytes.Take(bytes.Length - 40).ToArray());

            string details = Example.LastShow(example.Run("click Saves", "hover Rallypoint", "show"));
            Assert.Contains("(!) What this save holds can't be read", details);
            Assert.Contains("Team level 4   Monster level 6\nMira's things   Commando\nItems 2   Gold $75\nKai's things   Huntress\nItems 2   Gold $75\n", details);
        }
    }
}
