/*
 * Checks the utility helpers one at a time, with no state shared between tests: enum names,
 * time-zone and date conversions, decimal rounding, password and identifier generation, log
 * cleanup and the type groupings. Only the log test touches the disk, and it works in its own
 * temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using ElnoLix.Utilities.Logs;
using Xunit;

namespace ElnoLix.Utilities.Tests
{
    public class HelperTests
    {
        [Fact]
        public void EnumDisplayNamesAndDescriptions()
        {
            Assert.Equal("1st Class", PostageTypes.FirstClass.DisplayName());
            // A value with no member gives an empty string rather than an exception.
            Assert.Equal(string.Empty, ((PostageTypes)99).DisplayName());
            Assert.Equal("Email to Letter", SplitTypes.EmailAndLetter.ToDescription());
            Assert.Equal("Trial ending in 1 day", CustomNotificationEmailType.TrialEnding1Day.ToDescription());
            Assert.Equal("Account number", EmailNotificationFields.AccountNumber.ToDescription());
            // One name per value: with two, Mono gives either name (and its attributes) for the value.
            Assert.Empty(typeof(PostageTypes).Assembly.GetTypes().Where(t => t.IsEnum && Enum.GetNames(t).Length != Enum.GetValues(t).Cast<object>().Distinct().Count()).Select(t => t.Name));
        }

        [Fact]
        public void TimeZoneConversionsGoBothWays()
        {
            // A fixed +2 hour zone with no daylight rules keeps the results independent of the
            // machine's zone.
            var zone = TimeZoneInfo.CreateCustomTimeZone("Plus2", TimeSpan.FromHours(2), "Plus2", "Plus2");
            var utc = new DateTime(2026, 1, 31, 23, 0, 0, DateTimeKind.Utc);
            // 23:00 UTC plus two hours crosses midnight into the next month, 01:00 on its first
            // day.
            Assert.Equal(new DateTime(2026, 2, 1, 1, 0, 0), utc.ConvertFromUTCToLocalTimeZone(zone));
            Assert.Equal(utc, new DateTime(2026, 2, 1, 1, 0, 0).ConvertFromLocalTimeZoneToUTC(zone));
            // Times of day wrap around: 23 + 2 gives 1 hour, and 0 − 2 gives 22 hours.
            Assert.Equal(TimeSpan.FromHours(1), TimeSpan.FromHours(23).ConvertFromUTCToLocalTimeZone(zone));
            Assert.Equal(TimeSpan.FromHours(22), TimeSpan.FromHours(0).ConvertFromLocalTimeZoneToUTC(zone));
            Assert.Equal(new DateTime(2026, 1, 1), DateHelper.FirstDayOfMonth(new DateTime(2026, 1, 31, 10, 5, 0)));
        }

        [Fact]
        public void RoundDownTruncatesTowardsMinusInfinity()
        {
            Assert.Equal(1.23m, 1.239m.RoundDown(2));
            // Rounding goes towards minus infinity: −1.231 becomes −1.24, not −1.23.
            Assert.Equal(-1.24m, (-1.231m).RoundDown(2));
        }

        [Fact]
        public void GeneratedPasswordsHoldEveryRequiredKind()
        {
            // Generation is random, so fifty runs make a missing kind likely to show.
            for (var i = 0; i < 50; i++)
            {
                var password = GeneratorHelper.GeneratePassword(6, true, true);
                Assert.Equal(6, password.Length);
                Assert.Contains(password, char.IsUpper);
                Assert.Contains(password, char.IsLower);
                Assert.Contains(password, char.IsDigit);
                Assert.Contains(password, c => !char.IsLetterOrDigit(c));
                // Symbols appear only inside the password, never as its first or last character.
                Assert.True(char.IsLetterOrDigit(password[0]) && char.IsLetterOrDigit(password[5]));
            }

            // A length of 3 is expected to be rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => GeneratorHelper.GeneratePassword(3, true));
            Assert.NotEqual(GeneratorHelper.GenerateUniqueIdentifier(), GeneratorHelper.GenerateUniqueIdentifier());
        }

        [Fact]
        public void SimplePasswordsFollowTheirPattern()
        {
            var password = PasswordGeneratorHelper.GeneratePassword();
            // The pattern is expected to hold exactly three digits and three capitals.
            Assert.Equal(3, password.Count(char.IsDigit));
            Assert.Equal(3, password.Count(char.IsUpper));
            var alphanumeric = PasswordGeneratorHelper.GenerateAlphanumericPassword();
            // Exactly two symbols, from this set, and exactly two lower-case letters are expected.
            Assert.Equal(2, alphanumeric.Count(c => "!@#$%^&*(){}|".Contains(c)));
            Assert.Equal(2, alphanumeric.Count(char.IsLower));
        }

        [Fact]
        public void LogCleanUpDeletesOnlyFilesCreatedBeforeTheDate()
        {
            // A fresh folder under the temp path keeps the test from touching other files.
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            var oldFile = Path.Combine(directory.FullName, "old.log");
            var newFile = Path.Combine(directory.FullName, "new.log");
            File.WriteAllText(oldFile, "old");
            File.WriteAllText(newFile, "new");
            // Both times go back ten days, so the old file falls before the five-day cutoff and
            // the new one after it.
            File.SetCreationTime(oldFile, DateTime.Now.AddDays(-10));
            File.SetLastWriteTime(oldFile, DateTime.Now.AddDays(-10));
            // A subfolder is present to show that cleanup handles it without failing.
            Directory.CreateDirectory(Path.Combine(directory.FullName, "sub"));

            LogFileCleanupTask.CleanUp(directory.FullName, DateTime.Now.AddDays(-5));

            Assert.False(File.Exists(oldFile));
            Assert.True(File.Exists(newFile));
            // A missing folder is expected to be ignored, and an empty path to throw
            // ArgumentException.
            LogFileCleanupTask.CleanUp(Path.Combine(directory.FullName, "missing"), DateTime.Now);
            Assert.Throws<ArgumentException>(() => LogFileCleanupTask.CleanUp("", DateTime.Now));
        }

        [Fact]
        public void TypeGroupingsPlaceEachType()
        {
            // Two PostboxTypesHelper classes exist in different namespaces, so each is qualified.
            Assert.Contains(SplitTypes.MergeAndEmail, Helper.PostboxTypesHelper.EmailTypes);
            Assert.DoesNotContain(SplitTypes.Email, Helper.PostboxTypesHelper.LetterTypes);
            Assert.Contains(SplitTypes.EmailAndLetter, Enums.PostboxTypesHelper.MergeOrEmailTypes);
            // Raw submission type 4 is in EmailTypes but not in LetterOnlyTypes.
            Assert.Contains(4, SubmissionTypesHelper.EmailTypes);
            Assert.DoesNotContain(4, SubmissionTypesHelper.LetterOnlyTypes);
            Assert.Contains((int)SubmissionStatuses.Frozen, SubmissionStatusHelper.FinishedStatuses);
            Assert.DoesNotContain((int)SubmissionStatuses.Paused, SubmissionStatusHelper.ProcessingStatuses);
            Assert.Equal("Eco", PostageTypes.Eco.GetShortPostageClassName());
            // A value with no postage class gives an empty short name.
            Assert.Equal(string.Empty, ((PostageTypes)0).GetShortPostageClassName());
        }
    }
}
