using System.Windows.Input;
using Thread.Xamarin.Framework.Commands;
using Thread.Xamarin.Framework.Controls;
using Thread.Xamarin.Framework.Extensions;
using Thread.Xamarin.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Thread.Xamarin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinCodeScreenView : ContentView
    {
        /// <summary>
        /// Bindable surface for a PIN panel; every property defaults to TwoWay, so a value the view
        /// writes back (for example PinText) flows into the bound view model source without Mode
        /// being set in XAML.
        /// </summary>
        public PinCodeScreenView()
        {
	        InitializeComponent ();
        }

        /// <summary>
        /// Registered with CreateAttached rather than Create, so it may also be set as an attached
        /// property on other elements, but the instance property below only reads the value stored
        /// on this view.
        /// </summary>
        public static BindableProperty AvatarImageSourceProperty =
            BindableProperty.CreateAttached("AvatarImageSource", typeof(ImageSource), typeof(PinCodeScreenView), default(ImageSource), BindingMode.TwoWay);

        public ImageSource AvatarImageSource
        {
            get { return (ImageSource) GetValue(AvatarImageSourceProperty); }
            set { SetValue(AvatarImageSourceProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so the cache data button stays hidden until a binding or caller turns
        /// it on.
        /// </summary>
        public static BindableProperty ShowCacheDataButtonProperty =
            BindableProperty.CreateAttached("ShowCacheDataButton", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

        public bool ShowCacheDataButton
        {
            get { return (bool) GetValue(ShowCacheDataButtonProperty); }
            set { SetValue(ShowCacheDataButtonProperty, value); }
        }


        /// <summary>
        /// Defaults to null; a button bound to a null command has nothing to execute when tapped,
        /// so each command must be supplied by the host.
        /// </summary>
        public static readonly BindableProperty GoToCacheViewerCommandProperty =
            BindableProperty.Create(nameof(GoToCacheViewerCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

        public ICommand GoToCacheViewerCommand
        {
            get { return (ICommand)GetValue(GoToCacheViewerCommandProperty); }
            set { SetValue(GoToCacheViewerCommandProperty, value); }
        }


        /// <summary>
        /// Defaults to an empty string, not null, so text bindings start blank instead of null.
        /// </summary>
        public static BindableProperty TopPinCodeMessageProperty =
            BindableProperty.CreateAttached("TopPinCodeMessage", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

        public string TopPinCodeMessage
        {
            get { return (string) GetValue(TopPinCodeMessageProperty); }
            set { SetValue(TopPinCodeMessageProperty, value); }
        }

        /// <summary>
        /// Holds the entered PIN as a string. Because the mode is TwoWay, any change the view makes
        /// here replaces the bound source value.
        /// </summary>
        public static BindableProperty PinTextProperty =
            BindableProperty.CreateAttached("PinText", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

        public string PinText
        {
            get { return (string) GetValue(PinTextProperty); }
            set { SetValue(PinTextProperty, value); }
        }

        public static BindableProperty BottomPinCodeMessageProperty =
            BindableProperty.CreateAttached("BottomPinCodeMessage", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

        public string BottomPinCodeMessage
        {
            get { return (string) GetValue(BottomPinCodeMessageProperty); }
            set { SetValue(BottomPinCodeMessageProperty, value); }
        }

        /// <summary>
        /// Controls the bottom message visibility separately from its text, so clearing
        /// BottomPinCodeMessage does not hide the label, and setting it does not show it.
        /// </summary>
        public static BindableProperty PinCodeBottomMessageVisibleProperty =
            BindableProperty.CreateAttached("PinCodeBottomMessageVisible", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

        public bool PinCodeBottomMessageVisible
        {
            get { return (bool) GetValue(PinCodeBottomMessageVisibleProperty); }
            set { SetValue(PinCodeBottomMessageVisibleProperty, value); }
        }


        public static readonly BindableProperty ForgotPinCommandProperty =
            BindableProperty.Create(nameof(ForgotPinCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

        public ICommand ForgotPinCommand
        {
            get { return (ICommand)GetValue(ForgotPinCommandProperty); }
            set { SetValue(ForgotPinCommandProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so a view with no binding for this value behaves as a returning
        /// sign-in.
        /// </summary>
        public static BindableProperty IsFirstLoginProperty =
            BindableProperty.CreateAttached("IsFirstLogin", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

        public bool IsFirstLogin
        {
            get { return (bool) GetValue(IsFirstLoginProperty); }
            set { SetValue(IsFirstLoginProperty, value); }
        }

        /// <summary>
        /// Unlike the attached properties, the command properties use Create with nameof, so
        /// renaming a command's CLR property also renames its registered property name.
        /// </summary>
        public static readonly BindableProperty SetupBiometricCommandProperty =
            BindableProperty.Create(nameof(SetupBiometricCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

        public ICommand SetupBiometricCommand
        {
            get { return (ICommand)GetValue(SetupBiometricCommandProperty); }
            set { SetValue(SetupBiometricCommandProperty, value); }
        }

        /// <summary>
        /// The setup and sign-in biometric buttons each have their own visibility flag; both
        /// default to false, so neither biometric action shows until enabled.
        /// </summary>
        public static BindableProperty ShowBiometricSetupButtonProperty =
            BindableProperty.CreateAttached("ShowBiometricSetupButton", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

        public bool ShowBiometricSetupButton
        {
            get { return (bool) GetValue(ShowBiometricSetupButtonProperty); }
            set { SetValue(ShowBiometricSetupButtonProperty, value); }
        }

        public static BindableProperty SetupBiometricButtonTextProperty =
            BindableProperty.CreateAttached("SetupBiometricButtonText", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

        public string SetupBiometricButtonText
        {
            get { return (string) GetValue(SetupBiometricButtonTextProperty); }
            set { SetValue(SetupBiometricButtonTextProperty, value); }
        }

        public static readonly BindableProperty SignInBiometricCommandProperty =
            BindableProperty.Create(nameof(SignInBiometricCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

        public ICommand SignInBiometricCommand
        {
            get { return (ICommand)GetValue(SignInBiometricCommandProperty); }
            set { SetValue(SignInBiometricCommandProperty, value); }
        }


        public static BindableProperty ShowBiometricSignInButtonProperty =
            BindableProperty.CreateAttached("ShowBiometricSignInButton", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

        public bool ShowBiometricSignInButton
        {
            get { return (bool) GetValue(ShowBiometricSignInButtonProperty); }
            set { SetValue(ShowBiometricSignInButtonProperty, value); }
        }

        public static BindableProperty SignInBiometricButtonTextProperty =
            BindableProperty.CreateAttached("SignInBiometricButtonText", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

        public string SignInBiometricButtonText
        {
            get { return (string) GetValue(SignInBiometricButtonTextProperty); }
            set { SetValue(SignInBiometricButtonTextProperty, value); }
        }


        /// <summary>
        /// Clear and delete are separate commands, so the host decides how each one changes
        /// PinText.
        /// </summary>
        public static readonly BindableProperty PinCodeClearCommandProperty =
            BindableProperty.Create(nameof(PinCodeClearCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

        public ICommand PinCodeClearCommand
        {
            get { return (ICommand)GetValue(PinCodeClearCommandProperty); }
            set { SetValue(PinCodeClearCommandProperty, value); }
        }


        public static readonly BindableProperty PinCodeDeleteCommandProperty =
            BindableProperty.Create(nameof(PinCodeDeleteCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

        public ICommand PinCodeDeleteCommand
        {
            get { return (ICommand)GetValue(PinCodeDeleteCommandProperty); }
            set { SetValue(PinCodeDeleteCommandProperty, value); }
        }
    }
}
