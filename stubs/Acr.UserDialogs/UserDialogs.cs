// Stand-in for the Acr.UserDialogs package: dialogs shown on the Android device stand-in's screen.
using System;
using System.Threading.Tasks;
using Android.App;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        private readonly object _lock = new object();
        private Overlay _loading;

        public static UserDialogs Instance { get; } = new UserDialogs();

        // The dialogs show on the phone's screen over whichever activity is in front.
        public static void Init(Activity activity)
        {
        }

        /// <summary>
        /// The config is ignored here, so the dialog has no title or message and only an Ok button,
        /// unlike Acr.UserDialogs, which shows the config's title, message and OK text.
        /// </summary>
        public void Alert(AlertConfig config) => Ask(null, null, null, "Ok", null, _ => { });

        public void ShowLoading(string title)
        {
            lock (_lock)
            {
                HideLoading();
                _loading = new Overlay { Kind = "loading", Title = title };
                Phone.Open(_loading);
            }
        }

        public void HideLoading()
        {
            lock (_lock)
            {
                if (_loading != null)
                {
                    Phone.Close(_loading);
                    _loading = null;
                }
            }
        }

        public void Prompt(PromptConfig config) => Prompt(config, _ => { });

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var answer = new TaskCompletionSource<PromptResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            Prompt(config, result => answer.TrySetResult(result));
            return answer.Task;
        }

        private static void Prompt(PromptConfig config, Action<PromptResult> answer)
        {
            var input = new OverlayInput { Label = "Input", Text = "" };
            // Here the Cancel text and the "Input" label are fixed and the config's input type is
            // ignored, whereas Acr.UserDialogs uses the prompt config's cancel text and input
            // type.
            Ask(config.Title, null, input, config.OkText, "Cancel", ok => answer(new PromptResult(ok, input.Text)));
        }

        public void Confirm(ConfirmConfig config) =>
            Ask(config.Title, config.Message, null, config.OkText, config.CancelText, ok => config.OnAction?.Invoke(ok));

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Ask(config.Title, config.Message, null, config.OkText, config.CancelText, ok => answer.TrySetResult(ok));
            return answer.Task;
        }

        // Opens a dialog overlay; the user's answer (OK true; Cancel or back false) closes it and goes to the main thread.
        private static void Ask(string title, string message, OverlayInput input, string ok, string cancel, Action<bool> answer)
        {
            var dialog = new Overlay { Kind = "dialog", Title = title };
            void Answer(bool value)
            {
                Phone.Close(dialog);
                Phone.Post(() => answer(value));
            }

            if (!string.IsNullOrEmpty(message))
            {
                dialog.Texts.Add(message);
            }
            if (input != null)
            {
                dialog.Inputs.Add(input);
            }
            if (!string.IsNullOrEmpty(ok))
            {
                dialog.Buttons.Add(new OverlayButton { Text = ok, Tap = () => Answer(true) });
            }
            if (!string.IsNullOrEmpty(cancel))
            {
                dialog.Buttons.Add(new OverlayButton { Text = cancel, Tap = () => Answer(false) });
            }
            dialog.Back = () => Answer(false);
            Phone.Open(dialog);
        }
    }

    public class AlertConfig
    {
    }

    public enum InputType
    {
        Number
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string OkText { get; set; }
        public InputType InputType { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }

        public ConfirmConfig SetTitle(string title) => With(() => Title = title);
        public ConfirmConfig SetMessage(string message) => With(() => Message = message);
        public ConfirmConfig SetOkText(string text) => With(() => OkText = text);
        public ConfirmConfig SetCancelText(string text) => With(() => CancelText = text);
        public ConfirmConfig SetAction(Action<bool> action) => With(() => OnAction = action);

        private ConfirmConfig With(Action set)
        {
            set();
            return this;
        }
    }
}
