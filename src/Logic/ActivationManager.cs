using System;
using System.Globalization;
using System.Threading;
using LicenseServer;
using NLog;

namespace WindowTop.Logic
{
    /// <summary>
    /// Licence state: the full version comes from a product key that the licence server accepts,
    /// or from the 30 days trial while it runs.
    /// </summary>
    public static class ActivationManager
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        const int TrialDays = 30;

        /// <summary>
        /// Set only when the licence server accepted a product key.
        /// </summary>
        static bool isKeyActivated;

        public static bool IsFullVersion => isKeyActivated || IsTrialMode;
        /// <summary>
        /// True while the trial runs and no product key is activated.
        /// </summary>
        public static bool IsTrialMode { get; private set; }
        /// <summary>
        /// Whole days left of the trial, rounded up; 0 when no trial runs.
        /// </summary>
        public static int DaysLeft { get; private set; }

        static Settings.ActivationType Activation => Settings.Values.Activation;

        /// <summary>
        /// Created once and saved, so every key check names the same computer.
        /// </summary>
        static string ComputerId => Activation.ComputerId ?? (Activation.ComputerId = Guid.NewGuid().ToString());

        /// <summary>
        /// The trial state is known at once; a stored key is checked by the licence server again
        /// and, if accepted, turns the full version on later.
        /// </summary>
        public static void LoadActivationState()
        {
            UpdateTrailMode();
            if (Activation.LicenseKey == null)
                return;
            CheckKey(Activation.LicenseKey, () =>
                {
                    isKeyActivated = true;
                    UpdateTrailMode();
                    NotifyActivationStateChanged();
                },
                failureReason => log.Warn("Stored product key refused: " + failureReason));
        }

        /// <summary>
        /// Recomputes the trial state from its start time; an expired, future, missing or unreadable
        /// start gives no trial.
        /// </summary>
        public static void UpdateTrailMode()
        {
            var daysLeft = 0.0;
            if (DateTime.TryParse(Activation.TrialRegisterTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime trialStart) && trialStart <= DateTime.Now)
                daysLeft = (trialStart.AddDays(TrialDays) - DateTime.Now).TotalDays;
            IsTrialMode = !isKeyActivated && daysLeft > 0;
            DaysLeft = IsTrialMode ? (int) Math.Ceiling(daysLeft) : 0;
        }

        /// <summary>
        /// Starts the trial once: a start time already stored (even an expired one) starts nothing
        /// new.
        /// </summary>
        public static void SetTrialMode()
        {
            if (Activation.TrialRegisterTime != null)
                return;
            Activation.TrialRegisterTime = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            UpdateTrailMode();
            NotifyActivationStateChanged();
        }

        /// <summary>
        /// Only a key that the licence server accepts is stored and activates the full version; a
        /// refused key changes nothing and its reason goes to onFailure.
        /// </summary>
        public static void SetActivationKey(string productKey, Action onSuccess, Action<string> onFailure)
        {
            CheckKey(productKey, () =>
                {
                    Activation.LicenseKey = productKey;
                    isKeyActivated = true;
                    UpdateTrailMode();
                    NotifyActivationStateChanged();
                    onSuccess();
                },
                onFailure);
        }

        /// <summary>
        /// The server is asked off the calling thread; the answer is posted back to the caller's
        /// synchronization context (called directly when there is none), since callers touch UI.
        /// </summary>
        static void CheckKey(string productKey, Action onAccepted, Action<string> onRefused)
        {
            var context = SynchronizationContext.Current;
            var computerId = ComputerId;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var accepted = LicenseClient.CheckKey(productKey, computerId, out string failureReason);
                void Report()
                {
                    if (accepted)
                        onAccepted();
                    else
                        onRefused(failureReason);
                }
                if (context == null)
                    Report();
                else
                    context.Post(__ => Report(), null);
            });
        }

        /// <summary>
        /// Kept apart so the paths that never change the state don't load App.
        /// </summary>
        static void NotifyActivationStateChanged()
        {
            App.Instance.OnActivationStateChanged();
        }
    }
}
