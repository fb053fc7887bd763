// Stand-in for the Plugin.Fingerprint package: the Android device stand-in's fingerprint sensor and its prompt.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        internal static Func<Activity> ActivityResolver { get; private set; }

        public static IFingerprint Current { get; } = new PhoneFingerprint();

        public static void SetCurrentActivityResolver(Func<Activity> resolver) => ActivityResolver = resolver;
    }

    internal class PhoneFingerprint : IFingerprint
    {
        // The phone has a fingerprint sensor whether or not a finger is enrolled.
        public Task<AuthenticationType> GetAuthenticationTypeAsync() => Task.FromResult(AuthenticationType.Fingerprint);

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false) =>
            Task.FromResult(Phone.FingerprintEnrolled ? FingerprintAvailability.Available : FingerprintAvailability.NoFingerprint);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config)
        {
            if (!Phone.FingerprintEnrolled)
            {
                return Task.FromResult(new FingerprintAuthenticationResult(FingerprintAuthenticationResultStatus.NotAvailable, "NoFingerprint"));
            }

            var answer = new TaskCompletionSource<FingerprintAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var prompt = new Overlay { Kind = "fingerprint", Title = config.Title };
            Action<bool> touched = null;
            void Answer(FingerprintAuthenticationResultStatus status, string error)
            {
                Phone.SensorTouched -= touched;
                Phone.Close(prompt);
                answer.TrySetResult(new FingerprintAuthenticationResult(status, error));
            }

            // Only the prompt on top answers a touch.
            touched = matches =>
            {
                if (Phone.Overlays.LastOrDefault(o => o.Kind == "fingerprint") == prompt)
                {
                    Answer(matches ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed, matches ? null : "Failed");
                }
            };
            prompt.Texts.Add(config.Reason);
            prompt.Buttons.Add(new OverlayButton { Text = "Cancel", Tap = () => Answer(FingerprintAuthenticationResultStatus.Canceled, "Cancel") });
            prompt.Back = () => Answer(FingerprintAuthenticationResultStatus.Canceled, "Cancel");
            Phone.SensorTouched += touched;
            Phone.Open(prompt);
            return answer.Task;
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<AuthenticationType> GetAuthenticationTypeAsync();
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config);
    }

    public enum AuthenticationType
    {
        None,
        Fingerprint,
        TouchId,
        Face
    }

    public enum FingerprintAvailability
    {
        Available,
        NoFingerprint
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        Failed,
        Canceled,
        NotAvailable
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResult(FingerprintAuthenticationResultStatus status, string errorMessage)
        {
            Status = status;
            ErrorMessage = errorMessage;
        }

        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; }
        public string ErrorMessage { get; }
    }
}
