using System;
using System.Threading.Tasks;
using Thread.Mobile.Core.Interfaces;
using Acr.UserDialogs;
using Thread.Xamarin.Interfaces;
using Thread.Xamarin.Resources;
using Xamarin.Essentials;

namespace Thread.Xamarin.Helpers
{
    /// <summary>
    /// Forwards every call to the nested static class, so instances share no state and the
    /// UI-thread marshalling lives in one place.
    /// </summary>
    public class DialogHelper : IDialogHelper, Interfaces.IDialogHelper
    {
        public void Alert(AlertConfig config)
        {
            DialogHelperXamarin.Alert(config);
        }

        public void ShowDialog(string message = null)
        {
            DialogHelperXamarin.ShowDialog(message);
        }

        public void HideDialog()
        {
            DialogHelperXamarin.HideDialog();
        }

        public void ShowPrompt(PromptConfig config)
        {
            DialogHelperXamarin.ShowPrompt(config);
        }

        public async Task<bool> PromptWithResponse(ConfirmConfig config)
        {
            return await DialogHelperXamarin.PromptWithResponse(config);
        }

        /// <summary>
        /// This class holds Xamarin code to access UserDialog.  This is needed due to the bug in .Net core that hides the dialog properly
        /// </summary>
        private static class DialogHelperXamarin
        {
            /// <summary>
            /// Shows the alert.
            /// </summary>
            /// <param name="config">The configuration.</param>
            public static void Alert(AlertConfig config)
            {
                // Returns at once; the alert appears later on the main thread after a short pause,
                // so callers cannot wait for it.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The 100 ms pause runs before each show and hide, so calls made back to back
                    // still reach the dialog service in the order they were queued.
                    await Task.Delay(100);
                    UserDialogs.Instance.Alert(config);
                });
            }

            /// <summary>
            /// Show the loading dialog.
            /// </summary>
            /// <param name="message">Loading message.</param>
            public static void ShowDialog(string message = null)
            {
                // A null or empty message falls back to the shared loading text.
                message = message.HasValue() ? message : Resource.Loading;

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);
                    UserDialogs.Instance.ShowLoading(message);
                });
            }

            /// <summary>
            /// Hide the loading dialog.
            /// </summary>
            public static void HideDialog()
            {
                // Uses the same delay as ShowDialog, so a hide issued right after a show runs
                // after it rather than before.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);
                    UserDialogs.Instance.HideLoading();
                });
            }

            /// <summary>
            /// Small wrapper around the Xamarin UserDialog service to avoid iOS issue
            /// </summary>
            /// <param name="config">Dialog options.</param>
            public static void ShowPrompt(PromptConfig config)
            {
                // Prompt and confirm open without the delay used by alert and loading.
                MainThread.BeginInvokeOnMainThread(() => UserDialogs.Instance.Prompt(config));
            }

            /// <summary>
            /// Small wrapper around the Xamarin UserDialog service to avoid iOS issue
            /// </summary>
            /// <param name="config">Dialog options.</param>
            public static void ShowConfirm(ConfirmConfig config)
            {
                MainThread.BeginInvokeOnMainThread(() => UserDialogs.Instance.Confirm(config));
            }

            /// <summary>
            /// Shows the prompt with response.
            /// </summary>
            /// <returns>The prompt with response.</returns>
            /// <param name="config">Config.</param>
            public static async Task<bool> PromptWithResponse(ConfirmConfig config)
            {
                // Not marshalled to the main thread; the task completes only when the user
                // answers, true for OK.
                return await UserDialogs.Instance.ConfirmAsync(config);
            }
        }
    }
}
