/*
 * Drives the device program through a phone's biometric setup and fingerprint sign-in with
 * DeviceRun scripts, and cuts out what their show commands printed with Shows. Each test keeps one
 * phone across several Runs, so the PIN and biometric settings saved in one run decide what the
 * PIN screen offers when the next run opens it.
 */
using System.IO;
using Xunit;

namespace Thread.Tests.App
{
    public class BiometricTests
    {
        /// <summary>
        /// A restarted app that has a PIN opens on the PIN page, so the script waits up to 30
        /// seconds for its greeting before it acts.
        /// </summary>
        private const string PinScreen = "wait Welcome Back 30\n";

        [Fact]
        public void Biometric_setup_sends_an_unenrolled_phone_to_settings_alerts_errors_skips_and_enables()
        {
            var phone = new DeviceRun();
            // No finger is enrolled at first, so the setup button gives an error whose button
            // opens the system enroll screen; after finger enroll, a failed scan shows a dialog,
            // and skipping lands on the main page.
            var setup = phone.Run(DeviceRun.SignIn() + DeviceRun.SetUpPin() +
                "tap Setup biometrics\nwait Biometrics Not Setup\nshow\ntap Setup Biometrics\nwait BIOMETRIC_ENROLL\n" +
                "finger enroll\ntap Setup biometrics\nwait overlay fingerprint\nfinger fail\nwait overlay dialog: Failed\nshow\n" +
                "tap Ok\ntap Skip for now\nwait web: 30\nshow\n");
            var shows = DeviceRun.Shows(setup);
            Assert.Contains("overlay dialog: Error\n  text: Biometrics Not Setup\n  button: Setup Biometrics", shows[0]);
            Assert.Contains("[ActivityManager] START Intent { act=android.settings.BIOMETRIC_ENROLL }", setup);
            Assert.Contains("overlay dialog: Failed", shows[1]);
            Assert.StartsWith("page: MainPage", shows[2]);

            // Over the PIN screen the page is modal and its skip goes back; Enable with the finger turns biometrics on.
            shows = DeviceRun.Shows(phone.Run(PinScreen + "tap Setup biometrics\nwait Skip for now\nshow\ntap Skip for now\n" +
                "wait Welcome Back\nshow\ntap Setup biometrics\nwait Skip for now\ntap Setup biometrics\n" +
                "wait overlay fingerprint\nfinger ok\nwait web: 30\nshow\n"));
            Assert.StartsWith("page: BiometricSetupPage (modal)", shows[0]);
            Assert.StartsWith("page: PinCodePage\n", shows[1]);
            Assert.StartsWith("page: MainPage", shows[2]);
            // The device program keeps its settings under the phone's own HOME, so the flag is
            // read straight from that file.
            var preferences = File.ReadAllText(Path.Combine(phone.Home, ".android-device", "preferences.json"));
            Assert.Contains("\"BIOMETRIC_AUTH_ENABLED\":\"True\"", preferences);
        }

        [Fact]
        public void Biometric_sign_in_is_tried_on_open_and_a_removed_fingerprint_turns_it_off()
        {
            var phone = new DeviceRun();
            // A finger is enrolled before sign-in so that biometrics can be turned on during
            // setup; the next Run then starts with them on.
            phone.Run("finger enroll\n" + DeviceRun.SignIn() + DeviceRun.SetUpPin() +
                "tap Setup biometrics\nwait overlay fingerprint\nfinger ok\nwait web: 30\n");

            var shows = DeviceRun.Shows(phone.Run(PinScreen + "wait overlay fingerprint\nshow\nfinger cancel\nshow\n" +
                "tap Sign in\nwait overlay fingerprint\nfinger ok\nwait web: 30\nshow\nfinger remove\n"));
            Assert.StartsWith("page: PinCodePage", shows[0]);
            Assert.Contains("overlay fingerprint:", shows[0]);
            Assert.Contains("button: Sign in", shows[1]);
            Assert.StartsWith("page: MainPage", shows[2]);

            // In a fresh Run after finger remove, the app offers setup again and starts no
            // fingerprint attempt.
            var removed = phone.Run(PinScreen + "show\n");
            var screen = DeviceRun.Shows(removed)[0];
            Assert.Contains("button: Setup biometrics", screen);
            Assert.DoesNotContain("button: Sign in", screen);
            Assert.DoesNotContain("Begin Bio Login Attempt", removed);
        }
    }
}
