using System;
using System.Globalization;
using System.Threading;
using WindowTop.Logic;
using Xunit;

namespace WindowTop.Tests
{
    public class ActivationTests
    {
        /// <summary>
        /// Fresh settings whose trial started this many days ago, with the state recomputed.
        /// </summary>
        internal static void StartTrialDaysAgo(double days)
        {
            // Written in the invariant culture, which keeps whole seconds only, so 10.5 days can
            // lose up to a second.
            SettingsTests.UseFreshSettings().Activation.TrialRegisterTime =
                DateTime.Now.AddDays(-days).ToString(CultureInfo.InvariantCulture);
            // The asserts read the state this call computes, so it has to run after the start time
            // is written.
            ActivationManager.UpdateTrailMode();
        }

        [Fact]
        public void RunningTrialIsFullVersionAndCountsDownWholeDaysLeft()
        {
            StartTrialDaysAgo(10.5);

            Assert.True(ActivationManager.IsTrialMode);
            Assert.True(ActivationManager.IsFullVersion);
            // 19.5 days remain: the started day still counts.
            Assert.Equal(20, ActivationManager.DaysLeft);
        }

        [Fact]
        public void UpdateTrailModeTurnsAnExpiredTrialBackToFree()
        {
            StartTrialDaysAgo(29);
            Assert.True(ActivationManager.IsFullVersion);

            // One minute past thirty days, while 29 days before was still inside the trial.
            Settings.Values.Activation.TrialRegisterTime =
                DateTime.Now.AddDays(-30).AddMinutes(-1).ToString(CultureInfo.InvariantCulture);
            ActivationManager.UpdateTrailMode();

            Assert.False(ActivationManager.IsTrialMode);
            Assert.False(ActivationManager.IsFullVersion);
            Assert.Equal(0, ActivationManager.DaysLeft);

            // A start date in the future doesn't lengthen the trial.
            StartTrialDaysAgo(-100);
            Assert.False(ActivationManager.IsFullVersion);
        }

        [Fact]
        public void UsedTrialIsNotStartedAgain()
        {
            StartTrialDaysAgo(40);
            // Kept to show that SetTrialMode on a used trial leaves the old start time in place.
            var expiredStart = Settings.Values.Activation.TrialRegisterTime;

            ActivationManager.SetTrialMode();

            Assert.Equal(expiredStart, Settings.Values.Activation.TrialRegisterTime);
            Assert.False(ActivationManager.IsFullVersion);
        }

        [Fact]
        public void RefusedKeyLeavesFreeVersionAndIsNotStored()
        {
            SettingsTests.UseFreshSettings();
            ActivationManager.UpdateTrailMode();
            string failureReason = null;
            var succeeded = false;
            // Either callback sets this, so the wait ends on the first answer; a false from Wait
            // after ten seconds fails the test.
            var answered = new ManualResetEventSlim();

            ActivationManager.SetActivationKey("ABCD-EFGH-IJKL",
                () => { succeeded = true; answered.Set(); },
                reason => { failureReason = reason; answered.Set(); });

            Assert.True(answered.Wait(TimeSpan.FromSeconds(10)));
            Assert.False(succeeded);
            Assert.False(string.IsNullOrEmpty(failureReason));
            Assert.False(ActivationManager.IsFullVersion);
            Assert.Null(Settings.Values.Activation.LicenseKey);
        }
    }
}
