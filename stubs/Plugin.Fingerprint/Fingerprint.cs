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
        public static IFingerprint Current { get; } = new PhoneFingerprint();

        // The prompt shows on the phone's screen, over whichever activity is in front.
        public static void SetCurrentActivityResolver(Func<Activity> resolver)
        {
        }
    }

    internal class PhoneFingerprint : IFingerprint
    {
        // The phone has a fingerprint sensor whether or not a finger is enrolled.
        public Task<AuthenticationType> GetAuthenticationTypeAsync() => Task.FromResult(AuthenticationType.Fingerprint);

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication) =>
            Task.FromResult(Phone.FingerprintEnrolled ? FingerprintAvailability.Available : FingerprintAvailability.NoFingerprint);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config)
        {
            if (!Phone.FingerprintEnrolled)
            {
                return Task.FromResult(new FingerprintAuthenticationResult(false, "NoFingerprint"));
            }

            var answer = new TaskCompletionSource<FingerprintAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var prompt = new Overlay { Kind = "fingerprint", Title = config.Title };
            Action<bool> touched = null;
            void Answer(bool authenticated, string error)
            {
                Phone.SensorTouched -= touched;
                Phone.Close(prompt);
                answer.TrySetResult(new FingerprintAuthenticationResult(authenticated, error));
            }

            // Only the prompt on top answers a touch.
            touched = matches =>
            {
                if (Phone.Overlays.LastOrDefault(o => o.Kind == "fingerprint") == prompt)
                {
                    // A finger that does not match ends the prompt at once. On Android, a mismatch
                    // lets the user try again until there are too many attempts.
                    Answer(matches, matches ? null : "Failed");
                }
            };
            prompt.Texts.Add(config.Reason);
            prompt.Buttons.Add(new OverlayButton { Text = "Cancel", Tap = () => Answer(false, "Cancel") });
            prompt.Back = () => Answer(false, "Cancel");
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
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config);
    }

    public enum AuthenticationType
    {
        None,
        Fingerprint,
        TouchId,
        Face
    }

    /// <summary>
    /// Only two of the real enum's values are defined; the real one also reports states such as
    /// NoSensor, NoPermission and NoImplementation.
    /// </summary>
    public enum FingerprintAvailability
    {
        Available,
        NoFingerprint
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

    /// <summary>
    /// Here the result is a plain flag and message. The real result carries a Status, such as
    /// Canceled or TooManyAttempts, from which Authenticated follows.
    /// </summary>
    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResult(bool authenticated, string errorMessage)
        {
            Authenticated = authenticated;
            ErrorMessage = errorMessage;
        }

        public bool Authenticated { get; }
        public string ErrorMessage { get; }
    }
}
