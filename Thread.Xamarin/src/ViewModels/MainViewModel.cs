/*
 * Bridges a hosted web app and the native app through named actions and events. Incoming JSON
 * strings arrive through InvokeCommand, are routed by their "action" field to a handler registered
 * in the constructor, and are first deserialized into that handler's message type. Handlers do
 * native work such as key-value cache access, logout and restart, document viewing or analytics,
 * and reply by raising Dispatch with an event type and a JSON detail. Init subscribes to
 * online-status and token-refresh messages and forwards them as Dispatch events on the main
 * thread, and the view disappearing removes those subscriptions.
 */
using Acr.UserDialogs;
using FreshMvvm;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Thread.Mobile.Core.Interfaces;
using Thread.Mobile.Core.Models;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using IDialogHelper = Thread.Xamarin.Interfaces.IDialogHelper;
using Thread.Xamarin.Services;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.Generic;
using Syncfusion.Pdf;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.OfficeChart;
using Syncfusion.Presentation;
using Thread.Xamarin.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Device = Xamarin.Forms.Device;
using Color = Xamarin.Forms.Color;

namespace Thread.Xamarin.ViewModels
{
    public class MainViewModel : FreshBasePageModel
    {
        private readonly IFreshPageModelResolver _pageModelResolver;
        private readonly IUserManager _userManager;
        private readonly IKeyValueCacheManager _keyValueCacheManager;
        private readonly IDialogHelper _dialogHelper;

        private bool _authenticated;
        private string _environment;
        /// <summary>
        /// Set by the view through RedirectToAboutBlank; RestartApplication calls it without a null
        /// check, so it must be assigned before any restart runs.
        /// </summary>
        private System.Action _redirectToAboutBlank;

        public event EventHandler<DispatchEventArgs> Dispatch;
        public event EventHandler<NavigatingEventArgs> Navigating;
        
        /// <summary>
        /// Guards RestartApplication so a second request while one is under way does nothing;
        /// nothing here resets it to false.
        /// </summary>
        private bool _restartingApp;

        /// <summary>
        /// Maps each action name sent by the web side to its handler and message type; it is filled
        /// only in the constructor.
        /// </summary>
        private Dictionary<string, ActionDefinition> _actionMap = new Dictionary<string, ActionDefinition>();

        public MainViewModel(IFreshPageModelResolver freshPageModelResolver, IUserManager userManager, IKeyValueCacheManager keyValueCacheManager, IDialogHelper dialogHelper)
        {
            _pageModelResolver = freshPageModelResolver;
            _userManager = userManager;
            _keyValueCacheManager = keyValueCacheManager;
            _dialogHelper = dialogHelper;

            // Each name must be unique, since RegisterAction uses Dictionary.Add, which throws on
            // a duplicate key. The type argument is the class the whole incoming JSON is
            // deserialized into before the callback runs.
            RegisterAction<NavigateMessage>("navigate", Navigate);
            RegisterAction<PwaInfo>("pwa-info", SavePwaInfo);
            RegisterAction<Message>("get-xamarin-info", GetXamarinInfo);
            RegisterAction<Message>("get-xamarin-user", GetXamarinUser);
            RegisterAction<Message>("clear-session", ClearSession);
            RegisterAction<Message>("support-chat", SupportChat);
            RegisterAction<UserInfoMessage>("user-info", UserInfo);
            RegisterAction<ViewDocumentMessage>("view-document", ViewDocument);
            RegisterAction<Message>("login-xamarin-user", ForceUserLogin);
            RegisterAction<Message>("logout", Logout);
            RegisterAction<KvCacheMessage>("kvcache-clear", ClearKeyValueCache);
            RegisterAction<KvCacheMessage>("kvcache-get", GetFromKeyValueCache);
            RegisterAction<KvCacheMessage>("kvcache-put", PutIntoKeyValueCache);
            RegisterAction<KvCacheMessage>("kvcache-remove", RemoveFromKeyValueCache);
        }

        public override void Init(object initData)
        {
            // Online-status changes become a "xamarin-online" event whose detail looks like
            // {"online":true}; the dispatch goes through the main thread so Dispatch handlers run
            // there.
            MessagingCenter.Instance.Subscribe<OnlineStatusService, OnlineStatus>(this, Constants.ONLINE_STATUS_CHANGE_MESSAGE, (sender, status) =>
            {
                var message = new XamarinOnlineMessage
                {
                    Online = status.IsOnline
                };

                Device.BeginInvokeOnMainThread(() =>
                {
                    DispatchEvent("xamarin-online", JsonConvert.SerializeObject(message));
                });
            });

            // A failed token refresh restarts the app while keeping user data; a successful one
            // pushes the current user's access token to the web side as
            // "refresh-xamarin-auth-token". If there is no current user, nothing is sent.
            MessagingCenter.Instance.Subscribe<BackgroundAuthenticationRefreshService, bool>(this, Constants.REFRESH_TOKEN_MESSAGE, async (sender, successful) =>
            {
                if(!successful)
                {
                    await RestartApplication(false);
                }
                else
                {
                    var currentUser = await _userManager.GetCurrentUser();

                    if (currentUser == null)
                    {
                        return;
                    }

                    var message = new XamarinRefreshTokenMessage
                    {
                        Access_Token = currentUser.AccessToken
                    };

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DispatchEvent("refresh-xamarin-auth-token", JsonConvert.SerializeObject(message));
                    });
                }
            });
        }

        /// <summary>
        /// Sends the view to a blank page first, then logs out and restarts through
        /// RestartAppHelper; clearUserData is true only on the Logout path.
        /// </summary>
        private async Task RestartApplication(bool clearUserData)
        {
            if (!_restartingApp)
            {
                _restartingApp = true;
                _redirectToAboutBlank();
                await RestartAppHelper.LogoutAndRestartApplication(clearUserData);
            }
        }

        protected override void ViewIsDisappearing(System.Object sender, System.EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // Removes the two subscriptions made in Init, so their handlers stop receiving
            // messages once the view is gone.
            MessagingCenter.Instance.Unsubscribe<OnlineStatusService>(this, Constants.ONLINE_STATUS_CHANGE_MESSAGE);
            MessagingCenter.Instance.Unsubscribe<BackgroundAuthenticationRefreshService>(this, Constants.REFRESH_TOKEN_MESSAGE);
        }

        private void RegisterAction<T>(string action, Action<IActionData> callback) where T : IActionData
        {
            _actionMap.Add(action, new ActionDefinition
            {
                Action = action,
                Callback = callback,
                DataType = typeof(T)
            });
        }

        /// <summary>
        /// Returns a new command on each read. The payload is one JSON string whose "action" field
        /// selects the handler; null, the literal text "undefined", a missing action field or an
        /// unregistered action are ignored. For example
        /// {"action":"kvcache-get","messageId":"7","key":"k"} is deserialized whole into
        /// KvCacheMessage and passed to GetFromKeyValueCache.
        /// </summary>
        public Command<string> InvokeCommand
        {
            get
            {
                return new Command<string>(data =>
                {
                    if (data == null || data == "undefined")
                    {
                        return;
                    }

                    var jsonObj = JObject.Parse(data);
                    
                    if (!jsonObj.TryGetValue("action", out var actionJToken))
                    {
                        return;
                    }

                    // Evaluate *action* part of the json object
                    // Evaluate corresponding action
                    _actionMap.TryGetValue(actionJToken.Value<string>(), out var actionDefinition);
                    if (actionDefinition == null)
                    {
                        return;
                    }

                    // The full JSON, action field included, is deserialized into the registered
                    // type, which is why every incoming message class inherits Action from
                    // Message.
                    var deserializedObject = JsonConvert.DeserializeObject(data, actionDefinition.DataType);

                    actionDefinition.Callback(
                        deserializedObject as IActionData);
                });
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; handlers set it true after
        /// sending app or user info and false after clearing the session.
        /// </summary>
        public bool Authenticated
        {
            get { return _authenticated; }
            set
            {
                if (_authenticated == value)
                {
                    return;
                }

                _authenticated = value;
                RaisePropertyChanged(nameof(Authenticated));
            }
        }
        
        public string Environment
        {
            get { return _environment; }
            set
            {
                // string.Equals treats two nulls as equal, so assigning null again raises no
                // change notification.
                if (string.Equals(_environment, value))
                {
                    return;
                }

                _environment = value;
                RaisePropertyChanged(nameof(Environment));
            }
        }
        
        public System.Action RedirectToAboutBlank
        {
            get => _redirectToAboutBlank;
            set
            {
                // Delegates compare by target and method, so assigning an equal delegate again
                // raises no change notification.
                if (Equals(_redirectToAboutBlank, value))
                {
                    return;
                }
                _redirectToAboutBlank = value;
                RaisePropertyChanged(nameof(RedirectToAboutBlank));
            }
        }
        
        /// <summary>
        /// Stores the version reported by the web side in secure storage under PWA_VERSION_KEY and
        /// records it as an analytics event.
        /// </summary>
        private async void SavePwaInfo(IActionData data)
        {
            var pwaInfo = data as PwaInfo;

            await SecureStorage.SetAsync(Constants.PWA_VERSION_KEY, pwaInfo.Version);

            Analytics.TrackEvent("PWA Version Info", new Dictionary<string, string> {
                { "PwaVersion", pwaInfo.Version }
            });
        }

        private void GetXamarinInfo(IActionData data)
        {
            // Version gets the environment appended in parentheses when one is set: version "2.0"
            // with Environment "test" becomes "2.0 (test)"; with no environment it stays "2.0".
            var xamarinInfo = new XamarinInfo
            {
                Build = VersionTracking.CurrentBuild,
                Version = VersionTracking.CurrentVersion +
                          (!String.IsNullOrEmpty(Environment) ? $" ({Environment})" : ""),
                Platform = Device.RuntimePlatform
            };

            DispatchEvent("get-xamarin-info", JsonConvert.SerializeObject(xamarinInfo));

            Authenticated = true;
        }

        /// <summary>
        /// Replies only when a last logged-in user exists, and the reply always reports the token
        /// as not expired.
        /// </summary>
        private async void GetXamarinUser(IActionData data)
        {
            var user = await _userManager.GetLastLoggedInUser();

            if (user == null)
            {
                return;
            }

            var userInfo = new XamarinUserInfo
            {
                Access_Token = user.AccessToken,
                Organization = user.OrganizationId,
                Expired = false,
            };

            DispatchEvent("get-xamarin-user", JsonConvert.SerializeObject(userInfo));

            Authenticated = true;
        }
        
        /// <summary>
        /// Asks for confirmation only when the cache manager reports queued mutations; declining
        /// leaves the app as it is, otherwise the app restarts with user data cleared.
        /// </summary>
        private async void Logout(IActionData data)
        {
            Analytics.TrackEvent("Logout");

            var userHasUnsyncedData = await _keyValueCacheManager.UserHasMutationsQueued();
            var continueLogout = true;
            
            if (userHasUnsyncedData)
            {
                var confirmConfig = new ConfirmConfig
                {
                    Title = Resource.Warning,
                    Message = Resource.CurrentUserHasUnsyncedData,
                    OkText = Resource.Yes,
                    CancelText = Resource.No
                };

                continueLogout = await _dialogHelper.PromptWithResponse(confirmConfig);
            }

            if (continueLogout)
            {
                await RestartApplication(true);
            }
        }
        
        /// <summary>
        /// Logs the target URL and action, then tells the view through Navigating which URL is now
        /// current.
        /// </summary>
        private void Navigate(IActionData data)
        {
            var navigateMessage = data as NavigateMessage;
            
            Analytics.TrackEvent("Navigate", new Dictionary<string, string> {
                { "Url", navigateMessage.Url },
                { "Action", navigateMessage.Action }
            });
            
            Navigating?.Invoke(this, new NavigatingEventArgs {CurrentUrl = navigateMessage.Url});
        }

        /// <summary>
        /// Clears cookies through the platform's IClearCookies service and marks the model
        /// unauthenticated.
        /// </summary>
        private void ClearSession(IActionData data)
        {
            var clearCookies = DependencyService.Get<IClearCookies>();
            clearCookies.Clear();
            Authenticated = false;
        }
        
        /// <summary>
        /// Opens the support chat through the platform's IIntercom service.
        /// </summary>
        private void SupportChat(IActionData data)
        {
            var intercom = DependencyService.Get<IIntercom>();
            intercom.Show();
        }

        /// <summary>
        /// Passes the user and organisation fields sent by the web side to IIntercom.RegisterUser
        /// in the order it takes them.
        /// </summary>
        private void UserInfo(IActionData data)
        {
            var userInfoMessage = data as UserInfoMessage;

            var intercom = DependencyService.Get<IIntercom>();
            intercom.RegisterUser(
                userInfoMessage.UserName, 
                userInfoMessage.UserId, 
                userInfoMessage.Email,
                userInfoMessage.OrgId, 
                userInfoMessage.OrgName, 
                userInfoMessage.OrgType,
                userInfoMessage.Role);
        }
        
        /// <summary>
        /// Unlike Logout, restarts with clearUserData false and without asking the user.
        /// </summary>
        private async void ForceUserLogin(IActionData data)
        {
            Analytics.TrackEvent("Force User Login");
            await RestartApplication(false);
        }
        
        /// <summary>
        /// Download and conversion run on a worker thread; on success the page push and the true
        /// result happen on the main thread, with the converted stream carried to
        /// DocViewerViewModel inside the payload. An exception from the download or conversion
        /// reports a false result instead.
        /// </summary>
        private void ViewDocument(IActionData data)
        {
            var payload = data as ViewDocumentMessage;

            Task.Run(() =>
            {
                try
                {
                    payload.PdfStream = DocViewerViewModel.DownloadAndConvert(payload);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await CoreMethods.PushPageModel<DocViewerViewModel>(payload);

                        DispatchEvent("view-document", JsonConvert.SerializeObject(new ViewDocumentResult
                        {
                            Result = true
                        }));
                    });
                }
                catch (Exception)
                {
                    DispatchEvent("view-document", JsonConvert.SerializeObject(new ViewDocumentResult
                    {
                        Result = false
                    }));
                }
            });
        }
        
        /// <summary>
        /// Every cache handler replies with a "kvcache-response" event carrying the request's
        /// MessageId, so the web side can match each reply to its request.
        /// </summary>
        private async void ClearKeyValueCache(IActionData data)
        {
            var message = data as KvCacheMessage;            

            await _keyValueCacheManager.Clear();

            var response = new KvCacheResponse
            {
                MessageId = message.MessageId
            };

            DispatchEvent("kvcache-response", JsonConvert.SerializeObject(response));
        }

        private async void GetFromKeyValueCache(IActionData data)
        {
            var message = data as KvCacheMessage;
            var kvItem = await _keyValueCacheManager.Get(message.Key);
            var stringValue = kvItem?.Value;

            // A missing item or an empty value gets a reply holding only the MessageId, so the
            // caller can tell there is no value.
            if (string.IsNullOrEmpty(stringValue))
            {
                var response = new KvCacheResponse
                {
                    MessageId = message.MessageId
                };

                DispatchEvent("kvcache-response", JsonConvert.SerializeObject(response));
            }
            else
            {
                // Non-empty values are split into 1048576-character pieces, each sent as its own
                // event with a zero-based Chunk index and the total Chunks. A 2,500,000-character
                // value gives 3 events: two of 1048576 characters and one of 402848.
                var chunks = ChunkString(stringValue, 1048576).ToArray();

                for(var i = 0; i < chunks.Length; i++)
                {
                    var response = new KvCacheChunkedResponse
                    {
                        MessageId = message.MessageId,
                        Chunk = i,
                        Chunks = chunks.Length,
                        Value = chunks[i]
                    };

                    DispatchEvent("kvcache-response", JsonConvert.SerializeObject(response));
                }
            }
        }

        /// <summary>
        /// Lazily yields consecutive substrings of chunkSize characters, the last one shorter when
        /// the length is not a multiple of it; an empty input yields nothing.
        /// </summary>
        private IEnumerable<string> ChunkString(string input, int chunkSize)
        {
            for (int i = 0; i < input.Length; i += chunkSize)
            {
                yield return input.Substring(i, Math.Min(chunkSize, input.Length - i));
            }
        }

        /// <summary>
        /// Stores the value under the key and replies only after the write has completed.
        /// </summary>
        private async void PutIntoKeyValueCache(IActionData data)
        {
            var message = data as KvCacheMessage;

            await _keyValueCacheManager.Put(message.Key, message.Value);

            var response = new KvCacheResponse
            {
                MessageId = message.MessageId
            };

            DispatchEvent("kvcache-response", JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Removes the key, then replies with the request's MessageId.
        /// </summary>
        private async void RemoveFromKeyValueCache(IActionData data)
        {
            var message = data as KvCacheMessage;

            await _keyValueCacheManager.Remove(message.Key);

            var response = new KvCacheResponse
            {
                MessageId = message.MessageId
            };

            DispatchEvent("kvcache-response", JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Single exit for all replies to the web side; nothing is sent while no handler is
        /// attached to Dispatch.
        /// </summary>
        private void DispatchEvent(string eventType, string detail)
        {
            Dispatch?.Invoke(this, new DispatchEventArgs {EventType = eventType, Detail = detail});
        }
    }
}
