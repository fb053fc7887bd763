/*
 * A page model that offers to turn on biometric sign-in and records the outcome in app
 * Preferences. Init needs a bool: it decides whether skipping moves forward to the main page or
 * pops back. It then asks the fingerprint plugin for the device's authentication type and fills
 * the label, icon and Face ID flag. EnableBiometricCommand shows the system prompt. On success it
 * sets the enabled flag and navigates to the main page. If no biometrics are enrolled it offers to
 * open enrollment. Other errors, except a cancel, are shown in a dialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using IDialogHelper = Thread.Xamarin.Interfaces.IDialogHelper;
using FreshMvvm;

namespace Thread.Xamarin.ViewModels
{
    public class BiometricSetupViewModel: FreshBasePageModel
    {
        /// <summary>
        /// Device-specific name, such as Touch ID or Face ID, that is inserted with string.Format
        /// into the prompt and error texts; the setter raises a change only when the text differs
        /// by ordinal comparison.
        /// </summary>
        private string _BiometricTypeForUiText;
        public string BiometricTypeForUiText
        {
            get { return _BiometricTypeForUiText; }
            set
            {
                if (string.Equals(_BiometricTypeForUiText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _BiometricTypeForUiText = value;
                RaisePropertyChanged(nameof(BiometricTypeForUiText));
            }
        }
        
        /// <summary>
        /// Filled once by Init from the plugin; outside Android it picks the label and icon.
        /// </summary>
        private AuthenticationType _BiometricAuthType;
        public AuthenticationType BiometricAuthType
        {
            get { return _BiometricAuthType; }
            set
            {
                if(_BiometricAuthType == value)
                {
                    return;
                }

                _BiometricAuthType = value;
                RaisePropertyChanged(nameof(BiometricAuthType));
            }
        }

        private string _BiometricIcon;
        public string BiometricIcon
        {
            get { return _BiometricIcon; }
            set
            {
                if (string.Equals(_BiometricIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _BiometricIcon = value;
                RaisePropertyChanged(nameof(BiometricIcon));
            }
        }

        /// <summary>
        /// True only when Init runs on a non-Android platform that reports Face.
        /// </summary>
        private bool _ShowFaceIdIcon;
        public bool ShowFaceIdIcon
        {
            get { return _ShowFaceIdIcon; }
            set
            {
                if (_ShowFaceIdIcon == value)
                {
                    return;
                }

                _ShowFaceIdIcon = value;
                RaisePropertyChanged(nameof(ShowFaceIdIcon));
            }
        }

        private readonly IDialogHelper _dialogHelper;
        public BiometricSetupViewModel(IDialogHelper dialogHelper)
        {
            _dialogHelper = dialogHelper;
        }

        /// <summary>
        /// Stays null unless Init receives a bool, so a binding made before then has no command to
        /// run.
        /// </summary>
        private ICommand _SkipBiometricSetupCommand;
        public ICommand SkipBiometricSetupCommand => _SkipBiometricSetupCommand;

        private ICommand _EnableBiometricCommand;
        /// <summary>
        /// Created on first read and cached, so every binding gets the same Command instance.
        /// </summary>
        public ICommand EnableBiometricCommand =>
            _EnableBiometricCommand ?? (_EnableBiometricCommand = new Command(async () =>
            {
                // If Init has not set BiometricTypeForUiText, the null argument fills the message
                // placeholder with an empty string.
                var requestConfig = new AuthenticationRequestConfiguration(Resources.Resource.BiometricCaptureTitle, string.Format(Resources.Resource.BiometricSetupEnable, BiometricTypeForUiText));
                var authenticationResult = await CrossFingerprint.Current.AuthenticateAsync(requestConfig);
                if (authenticationResult.Authenticated)
                {
                    // The setup flag is cleared and the enabled flag set before leaving the page;
                    // NavigateToMainPage clears the setup flag again, so both paths end with it
                    // false.
                    Preferences.Set(Constants.BIOMETRIC_SETUP_ACTIVE, false);
                    Preferences.Set(Constants.BIOMETRIC_AUTH_ENABLED, true);
                    await NavigateToMainPage();
                }
                else if (authenticationResult.ErrorMessage == "NoFingerprint")
                {
                    // Enrollment settings open only when this prompt returns true; otherwise
                    // nothing is stored.
                    var result = await _dialogHelper.PromptWithResponse(new ConfirmConfig
                    {
                        Title = Resources.Resource.Error,
                        Message = string.Format(Resources.Resource.BiometricsNotSetup, BiometricTypeForUiText),
                        OkText = Resources.Resource.SetupBiometricsButton
                    });

                    if (result)
                    {
                        // Setup is marked as in progress before leaving for the system settings.
                        Preferences.Set(Constants.BIOMETRIC_SETUP_ACTIVE, true);
                        DependencyService.Get<ISettingsService>().OpenBiometricEnrollment();
                    }
                }
                else if (authenticationResult.ErrorMessage != "Cancel")
                {
                    // A "Cancel" result falls through every branch and is ignored; any other
                    // failure shows its error message as the dialog title with an empty cancel
                    // text.
                    await _dialogHelper.PromptWithResponse(new ConfirmConfig
                    {
                        Title = authenticationResult.ErrorMessage,
                        CancelText = string.Empty
                    });
                }
            }));

        /// <summary>
        /// Shared by a successful enable and by the skip command when Init got true; it clears the
        /// setup-in-progress flag before pushing MainViewModel.
        /// </summary>
        async Task NavigateToMainPage()
        {
            Preferences.Set(Constants.BIOMETRIC_SETUP_ACTIVE, false);
            await CoreMethods.PushPageModel(typeof(MainViewModel), true);
        }

        public override async void Init(object initData)
        {
            // Any init data that is not a bool leaves the skip command null and the display
            // properties unset.
            if (initData is bool userInit)
            {
                if (userInit)
                {
                    _SkipBiometricSetupCommand = new Command(async () => { await NavigateToMainPage(); });
                }
                else
                {
                    // When Init gets false, skipping clears the setup flag and returns to the
                    // previous page instead of going to the main page.
                    _SkipBiometricSetupCommand = new Command(async () =>
                    {
                        Preferences.Set(Constants.BIOMETRIC_SETUP_ACTIVE, false);
                        await CoreMethods.PopPageModel(true, true);
                    });
                }

                // The await must finish before the platform branch below, which reads
                // BiometricAuthType.
                BiometricAuthType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();


                // Android always shows the generic biometrics text and icon, whatever type was
                // reported.
                if (Device.RuntimePlatform == Device.Android)
                {
                    this.BiometricTypeForUiText = Resources.Resource.Biometrics;
                    this.BiometricIcon = "\uF577";
                    this.ShowFaceIdIcon = false;
                }
                else
                {
                    // Types other than Fingerprint and Face match no case and leave the label,
                    // icon and Face ID flag unchanged.
                    switch (BiometricAuthType)
                    {
                        case AuthenticationType.Fingerprint:
                            this.BiometricTypeForUiText = Resources.Resource.TouchID;
                            this.BiometricIcon = "\uF577";
                            this.ShowFaceIdIcon = false;
                            break;
                        case AuthenticationType.Face:
                            this.BiometricTypeForUiText = Resources.Resource.FaceID;
                            this.ShowFaceIdIcon = true;
                            break;
                    }
                }
            }
        }
    }
}
