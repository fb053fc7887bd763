/*
 * Abstracts user dialogs built on Acr.UserDialogs types: alerts, a loading indicator, prompts and
 * an awaitable yes/no confirmation.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Thread.Xamarin.Helpers
{
    public interface IDialogHelper
    {
        void Alert(AlertConfig config);
        void ShowDialog(string message = "Loading");
        void HideDialog();
        void ShowPrompt(PromptConfig config);
        Task<bool> PromptWithResponse(ConfirmConfig config);
    }
}
