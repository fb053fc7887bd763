/*
 * Lets a user pick which server the app talks to, then applies the choice by logging out and
 * restarting. Init loads the stored base URL and selects the matching entry from the configured
 * list. Picking an entry copies its Url into BaseUrl. Saving stores BaseUrl in preferences and
 * points the GraphQL client at the selected entry's ApiUrl.
 */
using Bramenex.GraphQL.Client;
using FreshMvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Thread.Xamarin.Helpers;
using Xamarin.Essentials;

namespace Thread.Xamarin.ViewModels
{
    public class HiddenConfigViewModel : FreshBasePageModel
    {
        public HiddenConfigViewModel()
        {
        }

        public HiddenConfigViewModel(ICRGraphQLClient crGraphQlClient)
        {
            _crGraphQlClient = crGraphQlClient;
        }

        public string BaseUrl
        {
            get => _baseUrl;
            set
            {
                if (string.Equals(_baseUrl, value, StringComparison.Ordinal)) return;
                _baseUrl = value;
                RaisePropertyChanged("BaseUrl");
            }
        }

        public PwaUrl SelectedPwaUrl
        {
            get => _selectedPwaUrl;
            set
            {
                if (Equals(_selectedPwaUrl, value)) return;
                _selectedPwaUrl = value;
                // Raising a change for the command name makes bindings re-read
                // PwaUrlSelectedCommand, which builds a new command on each read.
                RaisePropertyChanged("PwaUrlSelectedCommand");
                RaisePropertyChanged("SelectedPwaUrl");
            }
        }

        public List<PwaUrl> PwaUrls { get; } = ConfigUrlHelper.PwaUrls;

        public override void Init(object initData)
        {
            base.Init(initData);

            BaseUrl = ConfigUrlHelper.GetBaseUrl();
            // If no configured entry has exactly this Url, the selection is null and the picker
            // starts empty.
            SelectedPwaUrl = ConfigUrlHelper.PwaUrls.FirstOrDefault(u => u.Url == BaseUrl);
        }

        public ICommand SaveCommand
        {
            get
            {
                return new CanExecuteCommand(async () =>
                {
                    // BaseUrl can be edited apart from the selection, so the stored web URL and
                    // the API URL taken from the selected entry are set independently.
                    Preferences.Set(Constants.BASE_URL_KEY, BaseUrl);
                    _crGraphQlClient.SetApiUrl(SelectedPwaUrl.ApiUrl);

                    await CoreMethods.PopPageModel(false);

                    await RestartAppHelper.LogoutAndRestartApplication(true);
                });
            }
        }

        public ICommand PwaUrlSelectedCommand
        {
            get
            {
                return new CanExecuteCommand(() =>
                {
                    if (SelectedPwaUrl != null) BaseUrl = SelectedPwaUrl.Url;
                });
            }
        }

        private string _baseUrl;
        private PwaUrl _selectedPwaUrl;
        private readonly ICRGraphQLClient _crGraphQlClient;
    }
}
