/*
 * Gates configuration behind a numeric prompt whose expected answer changes with the local day of
 * the week.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;

namespace Thread.Xamarin.Helpers
{
    public static class ConfigPasswordHelper
    {
        public static async Task<bool> CheckPassword()
        {
            var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                InputType = InputType.Number,
                OkText = "OK",
                Title = "Enter the config password"
            });

            return result.Ok && ValidateConfigPassword(result.Text);
        }

        private static bool ValidateConfigPassword(string password)
        {
            if (!int.TryParse(password, out var pass))
            {
                return false;
            }

            // DayOfWeek counts from Sunday = 0, so the accepted value runs from 7 on Sunday to 49
            // on Saturday. For example, on Wednesday (3) day is 4 and 28 is accepted.
            var day = (int)DateTime.Now.DayOfWeek + 1;

            return day * 7 == pass;
        }
    }
}
