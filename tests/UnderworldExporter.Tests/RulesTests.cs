/*
 * Checks three small rules with plain values and no engine: key repeat by UWRepeat.Tick, the game
 * clock's split of one count into days, watch and daypart, and UWMarkdownLite's rich text.
 */
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    using UWGameClock = UWDataImport.UWData.UWGameClock;

    // Small rules that the input, the help window and the clock rest on.
    public class RulesTests
    {
        [Fact]
        public void HeldKeyRepeatsAfterTheDelayAndStopsOnRelease()
        {
            UWRepeat lORepeat = new UWRepeat(0.5f, 0.1f, UWRepeat.RuleEnum.FromNow);

            // With a 0.5 delay, a held key fires again at 0.5. A different key or a release stops
            // the repeat, and holding again without a new press does not fire.
            Assert.True(lORepeat.Tick(7, true, true, 0f));
            Assert.False(lORepeat.Tick(7, false, true, 0.4f));
            Assert.True(lORepeat.Tick(7, false, true, 0.5f));
            Assert.False(lORepeat.Tick(8, false, true, 0.9f));
            Assert.False(lORepeat.Tick(7, false, false, 1.0f));
            Assert.False(lORepeat.Tick(7, false, true, 2.0f));
        }

        [Fact]
        public void GameClockGivesDaypartsDaysAndTheWatch()
        {
            // 22118400 units make a day, as GetDays reads 2 back.
            int liClock = 2 * 22118400 + 13 * UWGameClock.UnitsPerHour + 5 * UWGameClock.UnitsPerMinute;

            Assert.Equal(2, UWGameClock.GetDays(liClock));
            Assert.Equal(1, UWGameClock.GetWatchHour(liClock));
            Assert.Equal(5, UWGameClock.GetWatchMinute(liClock));
            Assert.Equal((2 * 12 + 6) % 12, UWGameClock.GetDaypart(liClock));
        }

        [Fact]
        public void MarkdownBecomesRichTextWithEscapedTagsAndLiteralCode()
        {
            string lsRich = UWMarkdownLite.ToRichText("# Keys\nPress <b> **now**\n```\n*a*\n```", "FFCC00");

            // "<b>" becomes "< b>" so the text shows it, and the code line is indented four
            // spaces.
            Assert.Equal("<b><color=#FFCC00>Keys</color></b>\nPress < b> <b>now</b>\n    *a*", lsRich);
        }
    }
}
