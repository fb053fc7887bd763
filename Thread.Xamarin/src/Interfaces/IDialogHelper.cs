using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Thread.Xamarin.Interfaces
{
    /// <summary>
    /// Implementations may return before the dialog is shown or hidden.
    /// </summary>
    public interface IDialogHelper
    {
        /// <summary>
        /// Show Alert Message dialog
        /// </summary>
        /// <param name="config"></param>
        void Alert(AlertConfig config);

        /// <summary>
        /// Show the loading dialog.
        /// </summary>
        /// <param name="message">Loading message.</param>
        void ShowDialog(string message = null);

        /// <summary>
        /// Hide the loading dialog.
        /// </summary>
        void HideDialog();

        /// <summary>
        /// Small wrapper around the Xamarin UserDialog service to avoid iOS issue
        /// </summary>
        /// <param name="config">Dialog options.</param>
        void ShowPrompt(PromptConfig config);

        /// <summary>
        /// Shows the prompt with response.
        /// </summary>
        /// <returns>The prompt with response.</returns>
        /// <param name="config">Config.</param>
        Task<bool> PromptWithResponse(ConfirmConfig config);
    }
}
