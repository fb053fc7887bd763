/*
 * Exposes the state and actions of a PIN entry screen as bindable properties on a reusable view,
 * so a hosting page or view model drives it entirely through bindings: strings for the PIN and
 * messages, flags for visibility, an image, and commands. Each property pairs a static
 * BindableProperty registration with a CLR wrapper that reads through GetValue and writes through
 * SetValue, so the bindable store holds all of the state. Every registration defaults to two-way
 * binding, so changes made on the view side write back to the bound source. The constructor must
 * run before any element declared in the markup exists.
 */
namespace Thread.Xamarin.Views;

using System;
using System.Windows.Input;
using global::Xamarin.Forms;
using global::Xamarin.Forms.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PinCodeScreenView : ContentView
{
    public PinCodeScreenView()
    {
        // Builds the element tree from the paired XAML, compiled ahead of time because of the
        // XamlCompilation attribute; bindings declared in that markup attach to the properties
        // below only after this call.
        InitializeComponent();
    }

    /// <summary>
    /// Registered with CreateAttached but read and written on this instance like an ordinary
    /// bindable property; the name string must stay equal to the wrapper name for XAML to match the
    /// attribute to this field. The default is null.
    /// </summary>
    public static BindableProperty AvatarImageSourceProperty =
        BindableProperty.CreateAttached("AvatarImageSource", typeof(ImageSource), typeof(PinCodeScreenView), default(ImageSource), BindingMode.TwoWay);

    public ImageSource AvatarImageSource
    {
        get => (ImageSource)GetValue(AvatarImageSourceProperty);
        set
        {
            // Static object.Equals treats two nulls as equal, so assigning null when already null
            // returns early. A binding writes through SetValue directly and never reaches this
            // check or the notification below.
            if (Equals(AvatarImageSource, value)) return;
            SetValue(AvatarImageSourceProperty, value);
            // With no argument, OnPropertyChanged takes the caller member name, so listeners
            // receive "AvatarImageSource".
            OnPropertyChanged();
        }
    }

    public static BindableProperty ShowCacheDataButtonProperty =
        BindableProperty.CreateAttached("ShowCacheDataButton", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

    public bool ShowCacheDataButton
    {
        // The unboxing cast always has a bool to read, because the registration supplies false
        // when nothing has been set.
        get => (bool)GetValue(ShowCacheDataButtonProperty);
        set
        {
            if (ShowCacheDataButton == value) return;
            SetValue(ShowCacheDataButtonProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Registered with Create and nameof, so renaming the wrapper keeps the registered name in step
    /// with it.
    /// </summary>
    public static readonly BindableProperty GoToCacheViewerCommandProperty =
        BindableProperty.Create(nameof(GoToCacheViewerCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

    public ICommand GoToCacheViewerCommand
    {
        // Null until something is assigned or bound.
        get => (ICommand)GetValue(GoToCacheViewerCommandProperty);
        set
        {
            if (Equals(GoToCacheViewerCommand, value)) return;
            SetValue(GoToCacheViewerCommandProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The default is an empty string rather than null.
    /// </summary>
    public static BindableProperty TopPinCodeMessageProperty =
        BindableProperty.CreateAttached("TopPinCodeMessage", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

    public string TopPinCodeMessage
    {
        get => (string)GetValue(TopPinCodeMessageProperty);
        set
        {
            // Ordinal comparison means "" and null differ: the default is "", so assigning null
            // passes this check and stores null, after which the getter returns null instead of
            // "".
            if (string.Equals(TopPinCodeMessage, value, StringComparison.Ordinal)) return;

            SetValue(TopPinCodeMessageProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Two-way by default, so a value changed on the view side is written back to the bound source
    /// without a Mode in the binding.
    /// </summary>
    public static BindableProperty PinTextProperty =
        BindableProperty.CreateAttached("PinText", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

    public string PinText
    {
        get => (string)GetValue(PinTextProperty);
        set
        {
            // Case matters here: assigning "12a" over "12A" is a change and raises notification.
            if (string.Equals(PinText, value, StringComparison.Ordinal)) return;

            SetValue(PinTextProperty, value);
            OnPropertyChanged();
        }
    }

    public static BindableProperty BottomPinCodeMessageProperty =
        BindableProperty.CreateAttached("BottomPinCodeMessage", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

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

    /// <summary>
    /// Starts false until a bound or assigned value says otherwise.
    /// </summary>
    public static BindableProperty PinCodeBottomMessageVisibleProperty =
        BindableProperty.CreateAttached("PinCodeBottomMessageVisible", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

    public bool PinCodeBottomMessageVisible
    {
        get => (bool)GetValue(PinCodeBottomMessageVisibleProperty);
        set
        {
            // Equal booleans return early, so repeating the current value raises no notification.
            if (PinCodeBottomMessageVisible == value) return;
            SetValue(PinCodeBottomMessageVisibleProperty, value);
            OnPropertyChanged();
        }
    }

    public static readonly BindableProperty ForgotPinCommandProperty =
        BindableProperty.Create(nameof(ForgotPinCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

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

    /// <summary>
    /// Defaults to false like the other flags; the code here only stores it.
    /// </summary>
    public static BindableProperty IsFirstLoginProperty =
        BindableProperty.CreateAttached("IsFirstLogin", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

    public bool IsFirstLogin
    {
        get => (bool)GetValue(IsFirstLoginProperty);
        set
        {
            // Same early return as the other flags: only a real change reaches SetValue.
            if (IsFirstLogin == value) return;
            SetValue(IsFirstLoginProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The view only holds the command; whatever is bound decides what running it does and whether
    /// it can execute.
    /// </summary>
    public static readonly BindableProperty SetupBiometricCommandProperty =
        BindableProperty.Create(nameof(SetupBiometricCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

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

    /// <summary>
    /// Holds its own flag, kept apart from the sign-in flag below, so either button state can be
    /// set without touching the other.
    /// </summary>
    public static BindableProperty ShowBiometricSetupButtonProperty =
        BindableProperty.CreateAttached("ShowBiometricSetupButton", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

    public bool ShowBiometricSetupButton
    {
        get => (bool)GetValue(ShowBiometricSetupButtonProperty);
        set
        {
            if (ShowBiometricSetupButton == value) return;
            SetValue(ShowBiometricSetupButtonProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds the caption as given; an empty default stands until a value is bound.
    /// </summary>
    public static BindableProperty SetupBiometricButtonTextProperty =
        BindableProperty.CreateAttached("SetupBiometricButtonText", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

    public string SetupBiometricButtonText
    {
        get => (string)GetValue(SetupBiometricButtonTextProperty);
        set
        {
            // Same ordinal check as the other strings, so null and "" count as different values.
            if (string.Equals(SetupBiometricButtonText, value, StringComparison.Ordinal)) return;

            SetValue(SetupBiometricButtonTextProperty, value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Null until bound; with no command bound, the property stays null.
    /// </summary>
    public static readonly BindableProperty SignInBiometricCommandProperty =
        BindableProperty.Create(nameof(SignInBiometricCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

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

    /// <summary>
    /// Defaults to false like the setup flag above.
    /// </summary>
    public static BindableProperty ShowBiometricSignInButtonProperty =
        BindableProperty.CreateAttached("ShowBiometricSignInButton", typeof(bool), typeof(PinCodeScreenView), false, BindingMode.TwoWay);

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

    /// <summary>
    /// Text for the sign-in action, separate from the setup caption.
    /// </summary>
    public static BindableProperty SignInBiometricButtonTextProperty =
        BindableProperty.CreateAttached("SignInBiometricButtonText", typeof(string), typeof(PinCodeScreenView), "", BindingMode.TwoWay);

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

    /// <summary>
    /// Each of the two command properties that follow is bound on its own; a null value leaves that
    /// action with no command.
    /// </summary>
    public static readonly BindableProperty PinCodeClearCommandProperty =
        BindableProperty.Create(nameof(PinCodeClearCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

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

    public static readonly BindableProperty PinCodeDeleteCommandProperty =
        BindableProperty.Create(nameof(PinCodeDeleteCommand), typeof(ICommand), typeof(PinCodeScreenView), null, BindingMode.TwoWay);

    public ICommand PinCodeDeleteCommand
    {
        get => (ICommand)GetValue(PinCodeDeleteCommandProperty);
        set
        {
            // Reference or overridden equality decides whether the command counts as changed;
            // assigning the same instance again returns here.
            if (Equals(PinCodeDeleteCommand, value)) return;
            SetValue(PinCodeDeleteCommandProperty, value);
            OnPropertyChanged();
        }
    }
}
