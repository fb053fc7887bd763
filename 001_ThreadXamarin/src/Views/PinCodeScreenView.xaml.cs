namespace Thread.Xamarin.Views;

using System;
using System.Windows.Input;
using global::Xamarin.Forms;
using global::Xamarin.Forms.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PinCodeScreenView : ContentView
{
    /// <summary>
    /// InitializeComponent must run before anything touches the named elements from the XAML,
    /// because those fields stay null until it has run.
    /// </summary>
    public PinCodeScreenView()
    {
        InitializeComponent();
    }

    public ImageSource AvatarImageSource
    {
        get => (ImageSource)GetValue(AvatarImageSourceProperty);
        set
        {
            // Bindings and styles call SetValue on the bindable property directly and never reach
            // this setter, so the guard and the extra notification below only apply to assignments
            // made from code.
            if (Equals(AvatarImageSource, value)) return;
            SetValue(AvatarImageSourceProperty, value);
            // With no argument, OnPropertyChanged uses the caller member name,
            // "AvatarImageSource". That lets code-side listeners react to this wrapper name.
            OnPropertyChanged();
        }
    }

    public bool ShowCacheDataButton
    {
        get => (bool)GetValue(ShowCacheDataButtonProperty);
        set
        {
            if (ShowCacheDataButton == value) return;
            SetValue(ShowCacheDataButtonProperty, value);
            OnPropertyChanged();
        }
    }

    public ICommand GoToCacheViewerCommand
    {
        get => (ICommand)GetValue(GoToCacheViewerCommandProperty);
        set
        {
            // The static Equals handles null on either side. For commands it falls back to
            // reference identity unless the command type overrides Equals, so a new instance
            // always gets through.
            if (Equals(GoToCacheViewerCommand, value)) return;
            SetValue(GoToCacheViewerCommandProperty, value);
            OnPropertyChanged();
        }
    }

    public string TopPinCodeMessage
    {
        get => (string)GetValue(TopPinCodeMessageProperty);
        set
        {
            // An ordinal comparison treats two nulls as equal and a null as different from an
            // empty string. Clearing the message from empty to null therefore still raises a
            // change.
            if (string.Equals(TopPinCodeMessage, value, StringComparison.Ordinal)) return;

            SetValue(TopPinCodeMessageProperty, value);
            OnPropertyChanged();
        }
    }

    public string PinText
    {
        get => (string)GetValue(PinTextProperty);
        set
        {
            // The PIN typed so far is compared character by character with no culture rules. Each
            // added or removed digit changes the string, so every keystroke is pushed on.
            if (string.Equals(PinText, value, StringComparison.Ordinal)) return;

            SetValue(PinTextProperty, value);
            OnPropertyChanged();
        }
    }

    public string BottomPinCodeMessage
    {
        get => (string)GetValue(BottomPinCodeMessageProperty);
        set
        {
            if (string.Equals(BottomPinCodeMessage, value, StringComparison.Ordinal)) return;

            SetValue(BottomPinCodeMessageProperty, value);
            OnPropertyChanged();
        }
    }

    public bool PinCodeBottomMessageVisible
    {
        get => (bool)GetValue(PinCodeBottomMessageVisibleProperty);
        set
        {
            // Booleans compare by value, so assigning the current visibility again sets nothing
            // and raises nothing.
            if (PinCodeBottomMessageVisible == value) return;
            SetValue(PinCodeBottomMessageVisibleProperty, value);
            OnPropertyChanged();
        }
    }

    public ICommand ForgotPinCommand
    {
        get => (ICommand)GetValue(ForgotPinCommandProperty);
        set
        {
            if (Equals(ForgotPinCommand, value)) return;
            SetValue(ForgotPinCommandProperty, value);
            OnPropertyChanged();
        }
    }

    public bool IsFirstLogin
    {
        get => (bool)GetValue(IsFirstLoginProperty);
        set
        {
            // Only an actual flip of the first-login flag reaches SetValue and the notification.
            if (IsFirstLogin == value) return;
            SetValue(IsFirstLoginProperty, value);
            OnPropertyChanged();
        }
    }

    public ICommand SetupBiometricCommand
    {
        get => (ICommand)GetValue(SetupBiometricCommandProperty);
        set
        {
            if (Equals(SetupBiometricCommand, value)) return;
            SetValue(SetupBiometricCommandProperty, value);
            OnPropertyChanged();
        }
    }

    public bool ShowBiometricSetupButton
    {
        get => (bool)GetValue(ShowBiometricSetupButtonProperty);
        set
        {
            // Visibility of the biometric setup button follows the same rule: a repeated value is
            // dropped before SetValue.
            if (ShowBiometricSetupButton == value) return;
            SetValue(ShowBiometricSetupButtonProperty, value);
            OnPropertyChanged();
        }
    }

    public string SetupBiometricButtonText
    {
        get => (string)GetValue(SetupBiometricButtonTextProperty);
        set
        {
            if (string.Equals(SetupBiometricButtonText, value, StringComparison.Ordinal)) return;

            SetValue(SetupBiometricButtonTextProperty, value);
            OnPropertyChanged();
        }
    }

    public ICommand SignInBiometricCommand
    {
        get => (ICommand)GetValue(SignInBiometricCommandProperty);
        set
        {
            if (Equals(SignInBiometricCommand, value)) return;
            SetValue(SignInBiometricCommandProperty, value);
            OnPropertyChanged();
        }
    }

    public bool ShowBiometricSignInButton
    {
        get => (bool)GetValue(ShowBiometricSignInButtonProperty);
        set
        {
            if (ShowBiometricSignInButton == value) return;
            SetValue(ShowBiometricSignInButtonProperty, value);
            OnPropertyChanged();
        }
    }

    public string SignInBiometricButtonText
    {
        get => (string)GetValue(SignInBiometricButtonTextProperty);
        set
        {
            if (string.Equals(SignInBiometricButtonText, value, StringComparison.Ordinal)) return;

            SetValue(SignInBiometricButtonTextProperty, value);
            OnPropertyChanged();
        }
    }

    public ICommand PinCodeClearCommand
    {
        get => (ICommand)GetValue(PinCodeClearCommandProperty);
        set
        {
            if (Equals(PinCodeClearCommand, value)) return;
            SetValue(PinCodeClearCommandProperty, value);
            OnPropertyChanged();
        }
    }

    public ICommand PinCodeDeleteCommand
    {
        get => (ICommand)GetValue(PinCodeDeleteCommandProperty);
        set
        {
            if (Equals(PinCodeDeleteCommand, value)) return;
            SetValue(PinCodeDeleteCommandProperty, value);
            OnPropertyChanged();
        }
    }
}
