/*
 * Small data holders: ActionDefinition pairs an action name with its callback and the type its
 * JSON is deserialized into, and the two event-argument classes carry dispatched events and
 * navigation URLs.
 */
using System;
using Xamarin.Forms;
using ICommand = System.Windows.Input.ICommand;

namespace Thread.Xamarin.ViewModels
{
    public class ActionDefinition
    {
        public string Action { get; set; }
        public Action<IActionData> Callback { get; set; }
        public Type DataType { get; set; }
    }

    public class DispatchEventArgs
    {
        public string EventType { get; set; }
        public string Detail { get; set; }
    }

    public class NavigatingEventArgs
    {
        public string CurrentUrl { get; set; }
    }
}
