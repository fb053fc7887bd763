// ReSharper disable AsyncVoidLambda

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Thread.Mobile.Core.Models;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using IDialogHelper = Thread.Xamarin.Interfaces.IDialogHelper;
using Thread.Xamarin.Resources;
using Thread.Xamarin.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Thread.Xamarin.ViewModels.BaseViewModels
{
    public class PinCodeBaseViewModel : FreshMvvm.FreshBasePageModel
    {
        /// <summary>
        /// Starts empty rather than null, so the length checks in PinButtonPressCommand work before
        /// any digit is entered.
        /// </summary>
        private string _pinCode = "";
        private readonly IDialogHelper _dialogHelper;
        private readonly IUserManager _userManager;
        /// <summary>
        /// Stored count of failed attempts at which a wrong PIN leads to logout.
        /// </summary>
        private const int MAX_INCORRECT_PIN_ATTEMPTS = 5;

        private string _biometricTypeForUIText;
        /// <summary>
        /// Platform-specific biometric name inserted into the button captions and the prompt
        /// message.
        /// </summary>
        public string BiometricTypeForUiText
        {
            get => _biometricTypeForUIText;
            set
            {
                if (string.Equals(_biometricTypeForUIText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _biometricTypeForUIText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The PIN typed so far, at most six characters; the entry commands build it up and
        /// AttemptLoginWithPin reads it.
        /// </summary>
        public string PinCode
        {
            get => _pinCode;
            set
            {
                if (string.Equals(_pinCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pinCode = value;
                // PinCodeDeleteCommand is rebuilt on every read, so raising its change makes
                // bindings fetch a new command after each edit.
                RaisePropertyChanged(nameof(PinCodeDeleteCommand));
                RaisePropertyChanged();
            }
        }

        private string _verifyPinCode;
        /// <summary>
        /// The value PinCode is compared with: the stored PIN for a returning user, or during first
        /// setup the first entry waiting for confirmation.
        /// </summary>
        public string VerifyPinCode
        {
            get => _verifyPinCode;
            set
            {
                if (string.Equals(_verifyPinCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _verifyPinCode = value;
                RaisePropertyChanged();
            }
        }

        private string _topPinCodeMessage;
        public string TopPinCodeMessage
        {
            get => _topPinCodeMessage;
            set
            {
                if (string.Equals(_topPinCodeMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _topPinCodeMessage = value;
                RaisePropertyChanged();
            }
        }

        private string _bottomPinCodeMessage;
        public string BottomPinCodeMessage
        {
            get => _bottomPinCodeMessage;
            set
            {
                if (string.Equals(_bottomPinCodeMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _bottomPinCodeMessage = value;
                RaisePropertyChanged();
            }
        }

        private bool _pinCodeBottomMessageVisible;
        public bool PinCodeBottomMessageVisible
        {
            get => _pinCodeBottomMessageVisible;
            set
            {
                if (_pinCodeBottomMessageVisible == value)
                {
                    return;
                }

                _pinCodeBottomMessageVisible = value;
                RaisePropertyChanged();
            }
        }

        private bool _isFirstLogin;
        /// <summary>
        /// True when the user has no stored PIN; this switches AttemptLoginWithPin into the
        /// enter-and-confirm setup flow.
        /// </summary>
        public bool IsFirstLogin
        {
            get => _isFirstLogin;
            set
            {
                if (_isFirstLogin == value)
                {
                    return;
                }

                _isFirstLogin = value;
                RaisePropertyChanged();
            }
        }

        private ImageSource _avatarImageSource;
        public ImageSource AvatarImageSource
        {
            get => _avatarImageSource;
            set
            {
                if (Equals(_avatarImageSource, value))
                {
                    return;
                }

                _avatarImageSource = value;
                RaisePropertyChanged();
            }
        }

        private bool _hasBiometrics;
        /// <summary>
        /// True when the device reports any biometric type other than None.
        /// </summary>
        public bool HasBiometrics
        {
            get => _hasBiometrics;
            set
            {
                if (_hasBiometrics == value)
                {
                    return;
                }

                _hasBiometrics = value;
                RaisePropertyChanged();
            }
        }

        private AuthenticationType _bioAuthenticationType;
        public AuthenticationType BioAuthenticationType
        {
            get => _bioAuthenticationType;
            set
            {
                if (_bioAuthenticationType == value)
                {
                    return;
                }

                _bioAuthenticationType = value;
                RaisePropertyChanged();
            }
        }

        private bool _showBiometricSetupButton;
        public bool ShowBiometricSetupButton
        {
            get => _showBiometricSetupButton;
            set
            {
                if (_showBiometricSetupButton == value)
                {
                    return;
                }

                _showBiometricSetupButton = value;
                RaisePropertyChanged();
            }
        }

        private bool _showBiometricSignInButton;
        public bool ShowBiometricSignInButton
        {
            get => _showBiometricSignInButton;
            set
            {
                if (_showBiometricSignInButton == value)
                {
                    return;
                }

                _showBiometricSignInButton = value;
                RaisePropertyChanged();
            }
        }

        private string _setupBiometricButtonText;
        public string SetupBiometricButtonText
        {
            get => _setupBiometricButtonText;
            set
            {
                if (string.Equals(_setupBiometricButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _setupBiometricButtonText = value;
                RaisePropertyChanged();
            }
        }

        private string _signInBiometricButtonText;
        public string SignInBiometricButtonText
        {
            get => _signInBiometricButtonText;
            set
            {
                if (string.Equals(_signInBiometricButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _signInBiometricButtonText = value;
                RaisePropertyChanged();
            }
        }

        private bool _hasBiometricLoginEnabled;
        /// <summary>
        /// Mirrors the BIOMETRIC_AUTH_ENABLED preference and is cleared when no enrolled biometric
        /// is found.
        /// </summary>
        public bool HasBiometricLoginEnabled
        {
            get => _hasBiometricLoginEnabled;
            set
            {
                if (_hasBiometricLoginEnabled == value)
                {
                    return;
                }

                _hasBiometricLoginEnabled = value;
                RaisePropertyChanged();
            }
        }

        private bool _showCacheDataButton;

        /// <summary>
        /// Shown only when a current environment name is configured.
        /// </summary>
        public bool ShowCacheDataButton
        {
            get => _showCacheDataButton;
            set
            {
                if (_showCacheDataButton == value)
                {
                    return;
                }

                _showCacheDataButton = value;
                RaisePropertyChanged();
            }
        }

        private UserModel _currentUserModel;
        /// <summary>
        /// Last logged-in user, reloaded after each wrong PIN so its attempt count is current.
        /// </summary>
        protected UserModel CurrentUserModel
        {
            get => _currentUserModel;
            set
            {
                if (Equals(_currentUserModel, value))
                {
                    return;
                }

                _currentUserModel = value;
                RaisePropertyChanged();
            }
        }

        protected PinCodeBaseViewModel(IDialogHelper dialogHelper, IUserManager userManager)
        {
            _dialogHelper = dialogHelper;
            _userManager = userManager;
        }

        /// <summary>
        /// Appends one digit per press and ignores presses once six are held; the sixth digit
        /// starts a login attempt. Example: "12345" plus "6" becomes "123456" and
        /// AttemptLoginWithPin runs, while a null argument appends nothing.
        /// </summary>
        public ICommand PinButtonPressCommand =>
            new Command<string>(async s =>
            {
                if (PinCode.Length >= 6)
                {
                    return;
                }

                s ??= string.Empty;
                PinCode += s;
                if (PinCode.Length == 6)
                {
                    await AttemptLoginWithPin();
                }
            });

        /// <summary>
        /// As with PinCodeDeleteCommand, a new command instance is created on each read.
        /// </summary>
        public ICommand PinCodeClearCommand => new CanExecuteCommand(() => { PinCode = string.Empty; });

        public ICommand PinCodeDeleteCommand => new CanExecuteCommand(() =>
        {
            // Drops the last character and does nothing when the entry is empty.
            if (PinCode?.Length > 0)
            {
                PinCode = PinCode.Remove(PinCode.Length - 1);
            }
        });

        public ICommand ForgotPinCommand =>
            new CanExecuteCommand(async () =>
            {
                // The stored PIN is cleared before logout, so this user no longer has a PIN
                // afterwards.
                await _userManager.SaveCurrentUserPinCode(string.Empty);
                await Logout();
            });

        private ICommand _SetupBiometricCommand;
        /// <summary>
        /// Built once on first read and then reused, unlike the PIN entry commands above.
        /// </summary>
        public ICommand SetupBiometricCommand =>
            _SetupBiometricCommand ?? (_SetupBiometricCommand = new CanExecuteCommand(async () => { await NavigateToBiometricSetupPage(false); }));

        private ICommand _SignInBiometricCommand;
        public ICommand SignInBiometricCommand =>
            _SignInBiometricCommand ?? (_SignInBiometricCommand = new CanExecuteCommand(async () => { await AttemptLoginWithBiometrics(); }));


        private ICommand _goToCacheViewer;
        public virtual ICommand GoToCacheViewer =>
            _goToCacheViewer ?? (_goToCacheViewer = new CanExecuteCommand(async () =>
            {
                await CoreMethods.PushPageModel<CacheViewerViewModel>(true);
            }));


        /// <summary>
        /// Loads the last logged-in user and chooses between first-time PIN setup and a returning
        /// sign-in, then sets the biometric labels and buttons. If biometric login is enabled it
        /// prompts at once; after that, a pending setup flag opens the biometric setup page.
        /// </summary>
        public override async void Init(object initData)
        {
            _dialogHelper.ShowDialog("Loading");

            CurrentUserModel = await _userManager.GetLastLoggedInUser();
            // The stored PIN becomes the comparison value, and an empty or whitespace PIN marks a
            // first login.
            VerifyPinCode = CurrentUserModel.PinCode;
            IsFirstLogin = string.IsNullOrWhiteSpace(VerifyPinCode);

            // See if biometrics are available and initialize
            BioAuthenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
            // Any authentication type but None means the phone has biometrics.
            HasBiometrics = BioAuthenticationType != AuthenticationType.None;
            // Has to run before the branches below, which read HasBiometricLoginEnabled to decide
            // whether to offer setup.
            await CheckHasBiometricLoginEnabled();

            if (IsFirstLogin)
            {
                PinCodeBottomMessageVisible = true;
                BottomPinCodeMessage = Resource.PleaseSetupPin;
            }
            else
            {
                PinCodeBottomMessageVisible = false;
                TopPinCodeMessage = Resource.WelcomeBack;
                // Returning users who have biometric hardware but have biometric login turned off
                // are offered setup.
                if (!HasBiometricLoginEnabled && HasBiometrics)
                {
                    ShowBiometricSetupButton = true;
                }
            }

            if (HasBiometrics)
            {
                // Android always gets the generic label; other platforms name Touch ID or Face ID,
                // and any other type leaves the label unchanged.
                if (Device.RuntimePlatform == Device.Android)
                {
                    BiometricTypeForUiText = Resource.Biometrics;
                }
                else if (BioAuthenticationType == AuthenticationType.TouchId)
                {
                    BiometricTypeForUiText = Resource.TouchID;
                }
                else if (BioAuthenticationType == AuthenticationType.Face)
                {
                    BiometricTypeForUiText = Resource.FaceID;
                }

                // Both captions insert the label chosen above into resource format strings.
                SignInBiometricButtonText = string.Format(Resource.BiometricsSignInButtonText, BiometricTypeForUiText);
                SetupBiometricButtonText = string.Format(Resource.BiometricSetupButtonText, BiometricTypeForUiText);
            }

            // The loading dialog is closed before any biometric prompt or navigation below.
            _dialogHelper.HideDialog();

            // The sign-in button appears only after the automatic prompt's await completes,
            // whether that prompt succeeded or not.
            if (HasBiometricLoginEnabled)
            {
                await AttemptLoginWithBiometrics(); // Start biometric sign in on page open
                ShowBiometricSignInButton = true;
            }

            // A set BIOMETRIC_SETUP_ACTIVE preference resumes biometric setup in setup-flow mode.
            bool isSetupActive = Preferences.Get(Constants.BIOMETRIC_SETUP_ACTIVE, false);
            if (isSetupActive)
            {
                await NavigateToBiometricSetupPage(true);
            }

            ShowCacheDataButton = String.IsNullOrEmpty(ConfigUrlHelper.GetCurrentEnvironment()) == false;
            AvatarImageSource = _userManager.GetUserAvatar(CurrentUserModel);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // biometrics may have been turned off if user moved to biometrics setup page, then hardware button pressed
            await CheckHasBiometricLoginEnabled();
        }


        /// <summary>
        /// Handles a complete six-digit entry in one of three modes: first entry of a new PIN,
        /// confirmation of that PIN, or a check against the stored PIN with an attempt counter.
        /// </summary>
        private async Task AttemptLoginWithPin()
        {
            Analytics.TrackEvent("Begin Pin Login");

            var success = false;
            if (IsFirstLogin)
            {
                Analytics.TrackEvent("First Pin Login");
                // First entry during setup: it is kept as VerifyPinCode and the pad is cleared for
                // the confirmation entry.
                if (string.IsNullOrWhiteSpace(VerifyPinCode))
                {
                    VerifyPinCode = PinCode;
                    PinCode = string.Empty;
                    BottomPinCodeMessage = Resource.PleaseConfirmPin;
                }
                else if (PinCode == VerifyPinCode)
                {
                    success = true;
                    await CoreMethods.DisplayAlert(Resource.PinSetupCompleteMessageTitle,
                        Resource.PinSetupCompleteMessageBody, Resource.Continue);
                }
                else
                {
                    // A mismatched confirmation clears both values, so setup starts again from the
                    // first entry.
                    PinCode = string.Empty;
                    VerifyPinCode = string.Empty;
                    BottomPinCodeMessage = Resource.PleaseSetupPin;
                    await CoreMethods.DisplayAlert(string.Empty, Resource.MismatchPin, Resource.Ok);
                }
            }
            else if (PinCode == VerifyPinCode)
            {
                Analytics.TrackEvent("Correct Pin Entered");
                // A correct PIN resets the stored count of failed attempts.
                await _userManager.ResetIncorrectPinAttempt();
                success = true;
            }
            else
            {
                Analytics.TrackEvent("Incorrect Pin Entered");
                await _userManager.IncrementIncorrectPinAttempt();
                // The user is reloaded so PinCodeAttempts includes the increment just saved.
                CurrentUserModel = await _userManager.GetLastLoggedInUser();
                PinCodeClearCommand.Execute(null);

                // Remaining tries come from the stored count. Example: a count of 4 leaves 1 and
                // the singular message, and a count of 5 leaves 0 and logs out.
                int attemptsRemaining = MAX_INCORRECT_PIN_ATTEMPTS - CurrentUserModel.PinCodeAttempts;
                if (attemptsRemaining <= 0)
                {
                    await CoreMethods.DisplayAlert(Resource.IncorrectPinMaximumAttemptsAlertTitle,
                        Resource.IncorrectPinMaximumAttemptsAlertBody, Resource.Ok);
                    _dialogHelper.ShowDialog(Resource.LoggingOut);
                    await Logout();
                    _dialogHelper.HideDialog();
                }
                else
                {
                    // Uses the singular resource for exactly one try left; otherwise it uses the
                    // plural format with the count inserted.
                    string incorrectPinMessage = attemptsRemaining == 1
                        ? Resource.PinIncorrectSingular
                        : string.Format(Resource.PinIncorrectPlural, attemptsRemaining);

                    await CoreMethods.DisplayAlert(string.Empty, incorrectPinMessage, Resource.Ok);
                }
            }

            // On success, a first-time user's PIN is saved and the biometric setup page opens in
            // setup-flow mode; a returning user goes to the main page.
            if (success)
            {
                Analytics.TrackEvent("Start Token Refresh Service");
                if (IsFirstLogin)
                {
                    // PinCode still holds the confirmed six digits here, because only the failure
                    // branches clear it.
                    await _userManager.SaveCurrentUserPinCode(PinCode);
                    await NavigateToBiometricSetupPage(true);
                }
                else
                {
                    await CoreMethods.PushPageModel<MainViewModel>(true);
                }
            }
        }

        /// <summary>
        /// Prompts for biometrics with the label chosen in Init. Success opens the main page. A
        /// failure is logged with its error message.
        /// </summary>
        private async Task AttemptLoginWithBiometrics()
        {
            Analytics.TrackEvent("Begin Bio Login Attempt");

            var request = new AuthenticationRequestConfiguration(Resource.BiometricCaptureTitle,
                string.Format(Resource.BiometricsVerifyYourIdentity, BiometricTypeForUiText));

            FingerprintAuthenticationResult result = await CrossFingerprint.Current.AuthenticateAsync(request);

            if (result.Authenticated)
            {
                Analytics.TrackEvent("Biometric Pin Success");

                await CoreMethods.PushPageModel<MainViewModel>(true);
            }
            else
            {
                Analytics.TrackEvent("Biometric Pin Failure", new Dictionary<string, string> {{"Error", result.ErrorMessage}});

                // The error text is lower-cased before the comparison, so any casing matches;
                // other failures leave biometric login enabled.
                if (result.ErrorMessage.ToLower() == "nofingerprint")
                {
                    Preferences.Set(Constants.BIOMETRIC_AUTH_ENABLED, false);
                    ShowBiometricSetupButton = true;
                }
            }
        }

        /// <summary>
        /// The flag is the setup page's init data: true in the setup flow, where its skip goes on to
        /// the main page; false over the PIN screen, pushed modally so that its skip pops back to it.
        /// </summary>
        private async Task NavigateToBiometricSetupPage(bool pushUserToMainPageIfSkip)
        {
            await CoreMethods.PushPageModel<BiometricSetupViewModel>(pushUserToMainPageIfSkip, !pushUserToMainPageIfSkip);
        }

        /// <summary>
        /// Syncs HasBiometricLoginEnabled with the preference. When it is enabled, enrollment is
        /// checked without allowing alternative authentication, and no enrolled biometric turns it
        /// off and swaps the sign-in button for the setup button; other availability results leave
        /// it enabled.
        /// </summary>
        private async Task CheckHasBiometricLoginEnabled()
        {
            HasBiometricLoginEnabled = Preferences.Get(Constants.BIOMETRIC_AUTH_ENABLED, false);
            if (HasBiometricLoginEnabled)
            {
                FingerprintAvailability status =
                    await CrossFingerprint.Current.GetAvailabilityAsync(false);
                if (status == FingerprintAvailability.NoFingerprint)
                {
                    HasBiometricLoginEnabled = false;
                    Preferences.Set(Constants.BIOMETRIC_AUTH_ENABLED, false);
                    ShowBiometricSignInButton = false;
                    ShowBiometricSetupButton = true;
                }
            }
        }

        /// <summary>
        /// ForgotPinCommand and the maximum-attempts path both log out through the app-restart
        /// helper.
        /// </summary>
        private async Task Logout()
        {
            Analytics.TrackEvent("Pin Code Logout");
            await RestartAppHelper.LogoutAndRestartApplication(false);
        }
    }
}
