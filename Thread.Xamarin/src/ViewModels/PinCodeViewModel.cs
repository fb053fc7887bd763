/*
 * Adds nothing of its own: it only hands the dialog helper and user manager to
 * PinCodeBaseViewModel, which holds all its behaviour.
 */
using Thread.Xamarin.Interfaces;
using IDialogHelper = Thread.Xamarin.Interfaces.IDialogHelper;
using Thread.Xamarin.ViewModels.BaseViewModels;
using Thread.Xamarin.Helpers;

namespace Thread.Xamarin.ViewModels
{
    public class PinCodeViewModel : PinCodeBaseViewModel
    {
        public PinCodeViewModel(IDialogHelper dialogHelper, IUserManager userManager) : base(dialogHelper, userManager)
        {
        }
    }
}
