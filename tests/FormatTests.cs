/*
 * Checks how numbers, run times and possessives are written.
 */
using ProperSaveMultiSave;
using Xunit;

namespace Tests
{
    // How numbers, run times and names are written in the list and the details.
    public class FormatTests
    {
        [Fact]
        public void BigNumbersAreShortenedToThreeDigitsAndASuffix()
        {
            Assert.Equal("9,999", Format.Short(9999));
            Assert.Equal("45.7M", Format.Short(45_700_000));
            Assert.Equal("457M", Format.Short(456_700_000));
            // Rounding 999,999 to three digits gives 1.00M rather than 1000K.
            Assert.Equal("1.00M", Format.Short(999_999));
            Assert.Equal("?", Format.Short(double.NaN));
        }

        [Fact]
        public void RunTimesHaveHoursOnlyPastAnHour()
        {
            Assert.Equal("59:59", Format.RunTime(3599));
            // 3725 seconds are 1 hour, 2 minutes and 5 seconds, and the minutes are padded to two
            // digits once hours show.
            Assert.Equal("1:02:05", Format.RunTime(3725));
        }

        [Fact]
        public void APossessiveOfANameEndingInSIsOnlyAnApostrophe()
        {
            Assert.Equal("Jess'", Format.Possessive("Jess"));
            Assert.Equal("Kai's", Format.Possessive("Kai"));
        }
    }
}
