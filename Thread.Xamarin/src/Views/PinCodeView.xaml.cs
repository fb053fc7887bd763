/*
 * Shows a row of six PIN indicators that fill from left to right as the bound PinText grows.
 * Setting PinText, directly or through a binding, calls the property-changed callback, which
 * redraws the row through UpdateView. The constructor also calls UpdateView once, after
 * InitializeComponent, so the starting state is drawn. UpdateView needs the named elements
 * FirstPin to SixthPin, which exist only after InitializeComponent has run.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Thread.Xamarin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinCodeView : ContentView
    {
        /// <summary>
        /// Registered with CreateAttached but read and written as an instance property; its default
        /// of "" makes the first drawing show all six indicators empty.
        /// </summary>
        public static BindableProperty PinTextProperty =
            BindableProperty.CreateAttached("PinText", typeof(string), typeof(PinCodeView), "", BindingMode.OneWay, propertyChanged: PinPropertyChanged);

        public string PinText
        {
            get { return (string)GetValue(PinTextProperty); }
            // SetValue fires PinPropertyChanged when the stored value changes; the equality check
            // also skips the extra OnPropertyChanged call for an unchanged value.
            set
            {
                if (string.Equals(PinText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(PinTextProperty, value);
                OnPropertyChanged(nameof(PinText));
            }
        }

        /// <summary>
        /// The cast assumes the property is only set on a PinCodeView instance.
        /// </summary>
        private static void PinPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateView((PinCodeView)bindable);
        }

        public PinCodeView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because UpdateView reads the named indicator
            // elements.
            UpdateView(this);
        }

        /// <summary>
        /// Colours the first N indicators white and the rest transparent, where N is the PIN
        /// length: for example, "123" has length 3, so First to Third become white and Fourth to
        /// Sixth transparent. A null PinText gives a null length, and a length above 6 matches no
        /// case, so the indicators keep their previous colours.
        /// </summary>
        private static void UpdateView(PinCodeView view)
        {
            var unFilledColor = Color.Transparent;
            var filledColor = Color.White;
            switch (view.PinText?.Length)
            {
                // An empty PIN, including the default value, clears all six indicators.
                case 0:
                    view.FirstPin.BackgroundColor = unFilledColor;
                    view.SecondPin.BackgroundColor = unFilledColor;
                    view.ThirdPin.BackgroundColor = unFilledColor;
                    view.FourthPin.BackgroundColor = unFilledColor;
                    view.FifthPin.BackgroundColor = unFilledColor;
                    view.SixthPin.BackgroundColor = unFilledColor;
                    break;
                case 1:
                    view.FirstPin.BackgroundColor = filledColor;
                    view.SecondPin.BackgroundColor = unFilledColor;
                    view.ThirdPin.BackgroundColor = unFilledColor;
                    view.FourthPin.BackgroundColor = unFilledColor;
                    view.FifthPin.BackgroundColor = unFilledColor;
                    view.SixthPin.BackgroundColor = unFilledColor;
                    break;
                case 2:
                    view.FirstPin.BackgroundColor = filledColor;
                    view.SecondPin.BackgroundColor = filledColor;
                    view.ThirdPin.BackgroundColor = unFilledColor;
                    view.FourthPin.BackgroundColor = unFilledColor;
                    view.FifthPin.BackgroundColor = unFilledColor;
                    view.SixthPin.BackgroundColor = unFilledColor;
                    break;
                case 3:
                    view.FirstPin.BackgroundColor = filledColor;
                    view.SecondPin.BackgroundColor = filledColor;
                    view.ThirdPin.BackgroundColor = filledColor;
                    view.FourthPin.BackgroundColor = unFilledColor;
                    view.FifthPin.BackgroundColor = unFilledColor;
                    view.SixthPin.BackgroundColor = unFilledColor;
                    break;
                case 4:
                    view.FirstPin.BackgroundColor = filledColor;
                    view.SecondPin.BackgroundColor = filledColor;
                    view.ThirdPin.BackgroundColor = filledColor;
                    view.FourthPin.BackgroundColor = filledColor;
                    view.FifthPin.BackgroundColor = unFilledColor;
                    view.SixthPin.BackgroundColor = unFilledColor;
                    break;
                case 5:
                    view.FirstPin.BackgroundColor = filledColor;
                    view.SecondPin.BackgroundColor = filledColor;
                    view.ThirdPin.BackgroundColor = filledColor;
                    view.FourthPin.BackgroundColor = filledColor;
                    view.FifthPin.BackgroundColor = filledColor;
                    view.SixthPin.BackgroundColor = unFilledColor;
                    break;
                // Six characters fill every indicator; six is the largest length that changes the
                // display.
                case 6:
                    view.FirstPin.BackgroundColor = filledColor;
                    view.SecondPin.BackgroundColor = filledColor;
                    view.ThirdPin.BackgroundColor = filledColor;
                    view.FourthPin.BackgroundColor = filledColor;
                    view.FifthPin.BackgroundColor = filledColor;
                    view.SixthPin.BackgroundColor = filledColor;
                    break;
            }
        }
    }
}
