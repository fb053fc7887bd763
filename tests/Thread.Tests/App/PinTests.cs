/*
 * Walks the PIN page through setup, sign-in with clear and delete, logout by back or by a
 * forgotten PIN, and the wrong-PIN countdown. Several runs share one phone, so the stored PIN and
 * attempt count carry over. The last test drives PinCodeViewModel's command directly.
 */
using System.Linq;
using Thread.Xamarin.ViewModels;
using Xunit;

namespace Thread.Tests.App
{
    public class PinTests
    {
        private const string PinScreen = "wait Welcome Back 30\n";

        [Fact]
        public void Pin_setup_asks_twice_starts_again_on_a_mismatch_then_saves_the_pin_and_offers_biometrics()
        {
            var phone = new DeviceRun();
            // First entry 123456, then 654321: the mismatch restarts setup, so 111111 entered
            // twice is what gets saved.
            var shows = DeviceRun.Shows(phone.Run(
                DeviceRun.SignIn() + "wait Please setup a pincode. 30\n" + DeviceRun.Pin("123456") + "show\n" +
                DeviceRun.Pin("654321") + "wait do not match\nshow\ntap Ok\n" + DeviceRun.Pin("111111") + "show\n" +
                DeviceRun.Pin("111111") + "wait PIN has been set up\nshow\ntap Continue\nwait Skip for now\nshow\n"));

            Assert.Contains("label: Please confirm your PIN", shows[0]);
            Assert.Contains("text: The PINs you entered do not match.", shows[1]);
            Assert.Contains("label: Please setup a pincode.", shows[1]);
            // After the mismatch the next entry is a first entry again.
            Assert.Contains("label: Please confirm your PIN", shows[2]);
            Assert.DoesNotContain("overlay dialog", shows[2]);
            Assert.Contains("overlay dialog:  PIN has been set up!", shows[3]);
            // Continue after the PIN dialog leads to the biometric setup page, without the modal
            // mark it has over the PIN screen.
            Assert.StartsWith("page: BiometricSetupPage\n", shows[4]);

            // A restart opens the PIN page, and the saved 111111 leads to the main page.
            var restart = phone.Run(PinScreen + DeviceRun.Pin("111111") + "wait web: 30\nshow\n");
            Assert.StartsWith("page: MainPage", DeviceRun.Shows(restart)[0]);
        }

        [Fact]
        public void Pin_sign_in_takes_the_pin_with_clear_and_delete_and_forgot_pin_or_back_logs_out()
        {
            var phone = new DeviceRun();
            phone.Run(DeviceRun.ToMainPage());
            // One wrong PIN and its dialog, closed with Ok; five tries are allowed, so one wrong
            // entry leaves 4.
            var wrongPin = DeviceRun.Pin("999999") + "wait attempts remaining\nshow\ntap Ok\n";

            // 12345 cleared, then 1239 with the 9 deleted, then 456: the PIN 123456.
            var signIn = DeviceRun.Shows(phone.Run(PinScreen + wrongPin + DeviceRun.Pin("12345") + "tap Clear\n" +
                DeviceRun.Pin("1239") + "tap ⌫\n" + DeviceRun.Pin("456") + "wait web: 30\nshow\n"));
            Assert.Contains("text: Pincode incorrect. 4 attempts remaining.", signIn[0]);
            Assert.StartsWith("page: MainPage", signIn[1]);

            // The correct PIN reset the count; back logs out, and the kept PIN lets the user straight in again.
            var back = DeviceRun.Shows(phone.Run(PinScreen + wrongPin + "back\nwait page: LandingScreenPage 30\nshow\n" +
                DeviceRun.SignIn() + "wait web: 30\nshow\n"));
            // The count is 4 again after the previous run's wrong entry, because the correct PIN
            // in between set it back.
            Assert.Contains("text: Pincode incorrect. 4 attempts remaining.", back[0]);
            Assert.StartsWith("page: LandingScreenPage", back[1]);
            // The PIN was kept through the logout, so this sign-in skips setup.
            Assert.StartsWith("page: MainPage", back[2]);

            // Forgot PIN clears it, so the next sign-in sets up a new one.
            var forgot = DeviceRun.Shows(phone.Run(PinScreen + "tap Forgot Pincode?\nwait page: LandingScreenPage 30\nshow\n" +
                DeviceRun.SignIn() + "wait Please setup a pincode. 30\nshow\n"));
            Assert.StartsWith("page: LandingScreenPage", forgot[0]);
            Assert.StartsWith("page: PinCodePage", forgot[1]);
            // Forgot Pincode? is not offered while a new PIN is being set up.
            Assert.DoesNotContain("Forgot Pincode?", forgot[1]);
        }

        [Fact]
        public void Wrong_pins_count_down_across_restarts_and_the_fifth_logs_out()
        {
            var phone = new DeviceRun();
            phone.Run(DeviceRun.ToMainPage());
            var wrongPin = DeviceRun.Pin("999999") + "wait Pincode incorrect\nshow\ntap Ok\n";

            // Each of the four wrong entries costs one attempt, counting down from 4 to 1.
            var shows = DeviceRun.Shows(phone.Run(PinScreen + string.Concat(Enumerable.Repeat(wrongPin, 4))));
            Assert.Contains("text: Pincode incorrect. 4 attempts remaining.", shows[0]);
            Assert.Contains("text: Pincode incorrect. 3 attempts remaining.", shows[1]);
            Assert.Contains("text: Pincode incorrect. 2 attempts remaining.", shows[2]);
            Assert.Contains("text: Pincode incorrect. 1 attempt remaining.", shows[3]);

            // A new run carries on from 1 attempt left, so the fifth wrong PIN shows the too-many
            // dialog and logs out.
            var fifth = phone.Run(PinScreen + wrongPin + "wait page: LandingScreenPage 30\nshow\n");
            shows = DeviceRun.Shows(fifth);
            Assert.Contains("text: You have attempted to use the wrong pincode too many times.", shows[0]);
            Assert.StartsWith("page: LandingScreenPage", shows[1]);
            Assert.Contains("[Analytics] Logout {userId:", fifth);
        }

        [Fact]
        public void Pin_keys_drop_a_seventh_digit()
        {
            // A dropped digit submits nothing, so the page model needs no services.
            var model = new PinCodeViewModel(null, null) { PinCode = "654321" };
            // The PIN already has six digits, so a seventh key press leaves it as it was.
            model.PinButtonPressCommand.Execute("7");
            Assert.Equal("654321", model.PinCode);
        }
    }
}
