using System.Threading.Tasks;
using FreshMvvm;
using Thread.Xamarin.Interfaces;
using Xamarin.Forms;

namespace Thread.Xamarin.Helpers
{
    public class RestartAppHelper
    {
        /// <summary>
        /// Logout and restart application and return to landing page to login
        /// </summary>
        public static async Task LogoutAndRestartApplication(bool clearUserData)
        {
            await LogOutCurrentUser(clearUserData);
            RestartApplication();
        }

        /// <summary>
        /// Set the current Application's main page to the LandingScreen. This resets the navigation stack
        /// </summary>
        public static void RestartApplication()
        {
            // The page swap must happen on the UI thread; the returned task is not awaited, so
            // callers continue before the swap.
            Device.InvokeOnMainThreadAsync(() =>
            {
                var currentAppInstance = Application.Current;
                // Resolving through the container uses whichever resolver is registered there.
                var restartAppPage = FreshIOC.Container.Resolve<IFreshPageModelResolver>().ResolvePageModel(typeof(ViewModels.LandingScreenViewModel));

                NavigationPage.SetHasNavigationBar(restartAppPage, false);
                // Replacing MainPage with a new container drops the whole previous navigation
                // stack.
                currentAppInstance.MainPage = new FreshNavigationContainer(restartAppPage);
            });
        }

        private static async Task LogOutCurrentUser(bool clearUserData)
        {
            // Logout completes before the restart, so the landing screen never appears while the
            // user is still signed in.
            await FreshIOC.Container.Resolve<IUserManager>().LogoutCurrentUser(clearUserData);
        }
    }
}
