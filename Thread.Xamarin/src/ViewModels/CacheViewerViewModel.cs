/*
 * Shows the whole key-value cache as indented JSON text, with commands to copy it, share it as a
 * file, or reload it. SetCacheData is the single loader. It runs each time the view appears and on
 * refresh, and fills CacheDataString and CacheDataCharacterCount, which the copy and share
 * commands then read. Sharing writes that text to a file in the documents folder, and the page's
 * disappearing handler deletes that same path.
 */
using FreshMvvm;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Thread.Mobile.Core.Models;
using Thread.Xamarin.Helpers;
using Thread.Xamarin.Interfaces;
using IDialogHelper = Thread.Xamarin.Interfaces.IDialogHelper;
using Thread.Xamarin.Resources;
using Xamarin.Essentials;

namespace Thread.Xamarin.ViewModels
{
    public class CacheViewerViewModel : FreshBasePageModel
    {
        public CacheViewerViewModel() { }
        /// <summary>
        /// SetCacheData needs both services: the cache manager supplies the data and the dialog
        /// helper shows progress around the load and the clipboard copy.
        /// </summary>
        public CacheViewerViewModel(
            IKeyValueCacheManager keyValueCacheManager,
            IDialogHelper dialogHelper
        )
        {
            _keyValueCacheManager = keyValueCacheManager;
            _dialogHelper = dialogHelper;
        }

        #region Properties

        public string CacheDataString
        {
            get => _cacheDataString;
            set
            {
                if (string.Equals(_cacheDataString, value, StringComparison.Ordinal)) return;
                _cacheDataString = value;
                RaisePropertyChanged("CacheDataString");
            }
        }

        public int CacheDataCharacterCount
        {
            get => _cacheDataCharacterCount;
            set
            {
                if (_cacheDataCharacterCount == value) return;
                _cacheDataCharacterCount = value;
                RaisePropertyChanged("CacheDataCharacterCount");
            }
        }

        #endregion

        #region Commands

        public ICommand CopyCommand
        {
            get
            {
                // The command is built on first read and kept in the field, so every binding that
                // reads CopyCommand gets the same instance.
                return _copyCommand ?? (_copyCommand = new CanExecuteCommand(async () =>
                {
                    _dialogHelper.ShowDialog(Resource.Copying);
                    await Clipboard.SetTextAsync(CacheDataString);
                    _dialogHelper.HideDialog();
                }));
            }
        }

        public ICommand ShareCommand
        {
            get
            {
                return _shareCommand ?? (_shareCommand = new CanExecuteCommand(async () =>
                       {
                           var docPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                           var filePath = Path.Combine(docPath, CACHE_FILE_NAME);
                           // Overwrites any earlier share file at the same path, so the shared
                           // content is the text currently displayed, including the no-data
                           // message.
                           File.WriteAllText(filePath, CacheDataString);

                           // On iOS tablets the share sheet is shown as a popover anchored to
                           // these bounds. The zero-size rectangle at x 0, y 20 places it near the
                           // top-left corner, while other devices pass Rectangle.Empty.
                           await Share.RequestAsync(new ShareFileRequest
                           {
                               Title = "Share Cache File",
                               File = new ShareFile(filePath),
                               PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS
                                            && DeviceInfo.Idiom == DeviceIdiom.Tablet
                                                ? new Rectangle(0, 20, 0, 0)
                                                : Rectangle.Empty
                           });
                       }));
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return _refreshCacheCommand ?? (_refreshCacheCommand = new CanExecuteCommand(async () =>
                {
                    await SetCacheData();
                }));
            }
        }

        #endregion

        /// <summary>
        /// Reloads on every appearance, so returning to the page shows the current cache rather
        /// than the text from the last visit.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            await SetCacheData();
        }

        /// <summary>
        /// The shared file is removed when the page goes, not once RequestAsync returns, since the
        /// share target may read it later; each share rewrites it from the current CacheDataString.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), CACHE_FILE_NAME));
        }

        private async Task SetCacheData()
        {
            _dialogHelper.ShowDialog(Resource.RefreshingCacheData);

            var cacheData = await _keyValueCacheManager.GetAllCacheData();

            // A null result and an empty collection are handled alike; the count is 0 here rather
            // than the length of the placeholder text.
            if (cacheData == null || !cacheData.Any())
            {
                CacheDataString = "No data in cache";
                CacheDataCharacterCount = 0;
            }
            else
            {
                // Indented output spreads each entry over its own lines. The count below is the
                // length of this formatted string, so it includes indentation and line breaks, not
                // just the stored values.
                CacheDataString = JsonConvert.SerializeObject(cacheData, Formatting.Indented);
                CacheDataCharacterCount = CacheDataString.Length;
            }

            _dialogHelper.HideDialog();
        }

        private string _cacheDataString;
        private int _cacheDataCharacterCount;
        private ICommand _copyCommand;
        private ICommand _shareCommand;
        private ICommand _refreshCacheCommand;
        private readonly IKeyValueCacheManager _keyValueCacheManager;
        private readonly IDialogHelper _dialogHelper;
        /// <summary>
        /// ShareCommand writes this file and ViewIsDisappearing deletes it, and both build the path
        /// from this one name.
        /// </summary>
        private const string CACHE_FILE_NAME = "cacheFile.json";
    }
}
