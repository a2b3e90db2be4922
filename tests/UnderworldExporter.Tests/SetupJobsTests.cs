using System;
using System.IO;
using System.Linq;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The setup bar's jobs that other files leave untested: rules.json (10), the frame limit (13),
    // the portable paths (18) and the update check (19).
    public class SetupJobsTests : IDisposable
    {
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-setup-" + Guid.NewGuid().ToString("N"));

        public SetupJobsTests()
        {
            Directory.CreateDirectory(msRoot);
        }

        public void Dispose()
        {
            Directory.Delete(msRoot, true);
        }

        [Fact]
        public void RulesFileTakesAKnownRuleAndReportsAnUnknownOne()
        {
            UWRules lORules = UWRules.CreateOriginal();
            UWRuleEntry lOEntry = UWRules.Entries.First(pO => pO.ValueType == typeof(bool));
            bool lbWas = (bool)lOEntry.GetValue(lORules);
            string lsPath = Path.Combine(msRoot, "rules.json");
            File.WriteAllText(lsPath, "{ \"" + lOEntry.Key + "\": " + (!lbWas).ToString().ToLowerInvariant() + ", \"NoSuchRule\": 1 }");
            UWRulesReport lOReport = UWRulesJson.ApplyFile(lORules, lsPath);
            Assert.Equal(!lbWas, (bool)lOEntry.GetValue(lORules));
            Assert.Equal(new[] { lOEntry.Key }, lOReport.Applied);
            Assert.Single(lOReport.Problems);
            Assert.StartsWith("rules.json: 1 rule taken", lOReport.Summary);
            // No file is no problem: the original's rules.
            Assert.False(UWRulesJson.ApplyFile(lORules, Path.Combine(msRoot, "none.json")).HasProblems);
        }

        [Fact]
        public void FrameLimitIsLeftToVSyncAndAnUnofferedLimitShowsTheDefault()
        {
            Assert.Equal(Array.IndexOf(UWFrameRateRules.Limits, UWFrameRateRules.DefaultLimit), UWFrameRateRules.IndexOf(75));
            UWFrameRateRules.Target(true, 60, out int liSync, out int liTarget);
            Assert.Equal((1, -1), (liSync, liTarget));
            UWFrameRateRules.Target(false, 60, out liSync, out liTarget);
            Assert.Equal((0, 60), (liSync, liTarget));
            UWFrameRateRules.Target(false, 0, out liSync, out liTarget);
            Assert.Equal(-1, liTarget);
        }

        [Fact]
        public void SavedPathsResolveBesideTheProgramAndStayAsTheyAreWhileNotPortable()
        {
            string lsProgram = UWUserFolder.ProgramFolder;
            Assert.Equal(Path.GetFullPath(Path.Combine(lsProgram, "..", "UW1")), UWUserFolder.ResolvePath(Path.Combine("..", "UW1")));
            Assert.Equal(msRoot, UWUserFolder.ResolvePath(msRoot));
            if (!UWUserFolder.IsPortable) Assert.Equal(msRoot, UWUserFolder.StorePath(msRoot));
        }

        [Fact]
        public void UpdateCheckNamesANewerReleaseOnlyUnderTheReleasePages()
        {
            string lsJson = "{\"tag_name\":\"v1.2.0\",\"name\":\"Next\",\"html_url\":\"" + UWUpdateCheck.ReleasePagePrefix + "tag/v1.2.0\"}";
            Assert.True(UWUpdateCheck.TryParseLatest(lsJson, out string lsTag, out string lsTitle, out string lsUrl));
            Assert.True(UWUpdateCheck.IsNewer("1.0", lsTag));
            Assert.False(UWUpdateCheck.IsNewer("1.2", lsTag));
            Assert.False(UWUpdateCheck.TryParseLatest(lsJson.Replace(UWUpdateCheck.ReleasePagePrefix, "https://example.org/"), out _, out _, out _));

            // The state is kept in update-check.txt and read back; a day later a check is due again.
            DateTime ldChecked = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            UWUpdateCheck.State lOState = UWUpdateCheck.Read(UWUpdateCheck.Write(new UWUpdateCheck.State { CheckedUtc = ldChecked, Tag = lsTag, Title = lsTitle, Url = lsUrl }));
            Assert.Equal((ldChecked, lsTag, lsTitle, lsUrl), (lOState.CheckedUtc, lOState.Tag, lOState.Title, lOState.Url));
            Assert.False(UWUpdateCheck.IsDue(ldChecked, ldChecked.AddHours(23)));
            Assert.True(UWUpdateCheck.IsDue(ldChecked, ldChecked.AddHours(24)));
        }
    }
}
