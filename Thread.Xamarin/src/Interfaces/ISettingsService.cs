/*
 * Contract for opening the device settings screen or its biometric enrollment screen.
 */
namespace Thread.Xamarin.Interfaces
{
    public interface ISettingsService
    {
        void OpenDeviceSettings();
        void OpenBiometricEnrollment();
    }
}
