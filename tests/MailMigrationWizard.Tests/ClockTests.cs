/*
 * Tests MachineClockGuard's saved state for each product id and the SubscriptionHelper date
 * checks. Each test object gets a product id no other run uses. Dispose removes that id's whole
 * state folder afterwards. SaveState writes a state as an earlier run would have left it, by
 * reflection into the guard's private type and method, so the tests can set times and flags that a
 * normal run would not produce.
 */
using System;
using System.IO;
using System.Reflection;
using WelnoMex;
using WelnoMex.Helper;
using Xunit;

namespace MailMigrationWizard.Tests
{
    public class ClockTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with no saved state under
        /// its own id.
        /// </summary>
        private readonly string m_strProductId = "clock-test-" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // The state directory ends in "licensing", so its parent is the product id's folder,
            // and deleting that clears everything the guard wrote for the test.
            string strProductDirectory = Path.GetDirectoryName(GetStateDirectory());
            if (Directory.Exists(strProductDirectory))
                Directory.Delete(strProductDirectory, true);
        }

        [Fact]
        public void TheGuardPassesTheFirstAndNextRunAndRefusesABlankId()
        {
            // The first run, with nothing saved, passes, and the second passes against the state
            // the first one wrote.
            Assert.True(MachineClockGuard.ValidateOrUpdate(m_strProductId).Success);
            Assert.True(MachineClockGuard.ValidateOrUpdate(m_strProductId).Success);

            // A blank id fails and counts as tampering rather than as a first run.
            MachineClockValidationResult objBlank = MachineClockGuard.ValidateOrUpdate(" ");
            Assert.False(objBlank.Success);
            Assert.True(objBlank.TamperDetected);
        }

        [Fact]
        public void AClockBehindTheLastRunIsFlaggedUntilReset()
        {
            // Both last and highest seen times are set one hour ahead, so the current clock looks
            // one hour behind the last run.
            SaveState(DateTimeOffset.UtcNow.AddHours(1), false);

            Assert.False(MachineClockGuard.ValidateOrUpdate(m_strProductId).Success);
            // The flag is kept: the clock is still behind the highest time seen.
            Assert.False(MachineClockGuard.ValidateOrUpdate(m_strProductId).Success);

            // Reset discards the saved state, so the next run is treated as a first one and
            // passes.
            MachineClockGuard.Reset(m_strProductId);
            Assert.True(MachineClockGuard.ValidateOrUpdate(m_strProductId).Success);
        }

        [Fact]
        public void AFlaggedStateRecoversWhenTheClockIsRight()
        {
            // The flag was set by an earlier run, but the saved time is not ahead of the clock, so
            // the run passes.
            SaveState(DateTimeOffset.UtcNow, true);

            Assert.True(MachineClockGuard.ValidateOrUpdate(m_strProductId).Success);
        }

        [Fact]
        public void AMissingKeyFileIsRefusedUntilReset()
        {
            Assert.True(MachineClockGuard.ValidateOrUpdate(m_strProductId).Success);
            // The first run created the key file next to the state, and deleting it makes the
            // saved state fail as tampered on each later run until Reset.
            File.Delete(Path.Combine(GetStateDirectory(), "clock-state.key"));

            MachineClockValidationResult objResult = MachineClockGuard.ValidateOrUpdate(m_strProductId);
            Assert.False(objResult.Success);
            Assert.True(objResult.TamperDetected);
            Assert.False(MachineClockGuard.ValidateOrUpdate(m_strProductId).Success);

            MachineClockGuard.Reset(m_strProductId);
            Assert.True(MachineClockGuard.ValidateOrUpdate(m_strProductId).Success);
        }

        [Fact]
        public void TheDateChecksFollowTheirFallBacksWithoutInternet()
        {
            // A date a day ahead of the UTC time counts as modified, and one a day behind does
            // not.
            Assert.True(SubscriptionHelper.CheckIsSystemDateModified(DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss")));
            Assert.False(SubscriptionHelper.CheckIsSystemDateModified(DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss")));
            // GetCurrentDateTime must stay within a minute either side of the machine's UTC time.
            Assert.InRange(SubscriptionHelper.GetCurrentDateTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.True(SubscriptionHelper.CheckIfSystemsDateChanged());
            Assert.False(SubscriptionHelper.HasDateChangedByEventLog());
        }

        private string GetStateDirectory()
        {
            // This must match the folder the guard itself uses, or the key file deleted above and
            // the folder removed in Dispose miss the real state.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrinoVex", "Startup", m_strProductId, "licensing");
        }

        /// <summary>
        /// Saves the guard's state as a run at the given time would have left it.
        /// </summary>
        private void SaveState(DateTimeOffset p_dtSeenUtc, bool p_blnTamperFlag)
        {
            // These member names must match the guard's private members. If one is renamed,
            // GetNestedType, GetProperty or GetMethod gives null and the test fails with a
            // NullReferenceException instead of an assertion.
            Type objStateType = typeof(MachineClockGuard).GetNestedType("ProtectedClockState", BindingFlags.NonPublic);
            object objState = Activator.CreateInstance(objStateType, true);
            objStateType.GetProperty("LastSeenUtc").SetValue(objState, p_dtSeenUtc);
            objStateType.GetProperty("MaxSeenUtc").SetValue(objState, p_dtSeenUtc);
            objStateType.GetProperty("TamperFlag").SetValue(objState, p_blnTamperFlag);
            objStateType.GetProperty("InstallationId").SetValue(objState, "clock-test");
            typeof(MachineClockGuard).GetMethod("SaveState", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { m_strProductId, objState });
        }
    }
}
