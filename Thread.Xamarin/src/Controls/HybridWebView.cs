/*
 * A WebView that holds a string command set through a one-way binding. Platform code calls
 * InvokeAction with a string, and the bound command runs with that string.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Thread.Xamarin.Controls
{
    public class HybridWebView : WebView
    {
        /// <summary>
        /// OneWay lets the bound page model hand its command to the control.
        /// </summary>
        public static readonly BindableProperty InvokeProperty = BindableProperty.Create(nameof(Invoke),
            typeof(ICommand),
            typeof(HybridWebView), null, BindingMode.OneWay);

        public Command<string> Invoke
        {
            get => (Command<string>) GetValue(InvokeProperty);
            set
            {
                if (object.Equals(Invoke, value)) return;

                SetValue(InvokeProperty, value);
                OnPropertyChanged(nameof(Invoke));
            }
        }

        public void InvokeAction(string data)
        {
            // If no command has been bound, this does nothing.
            Invoke?.Execute(data);
        }
    }
}
