/*
 * Code-behind for the main master-detail page of an FTP browser. It keeps one FtpClient, the
 * current remote directory in Path, and a set of views that are swapped into frameContent. Enter
 * connects from the address entry and lists a directory, and Navigate lists another directory over
 * the same client. Each long operation runs on a Task.Run worker in the same order: lock the UI,
 * do the FTP work, show a dialog on failure, unlock in finally, then call Navigate(Path) to
 * reload. Workers touch the UI only through OnMainThread, and the *Safe helpers wait for it to
 * finish. Copy and Cut fill SourceItems and set IsCopy for Paste to use, and one
 * CancellationTokenSource, recreated for each cancellable operation, is cancelled from the loading
 * view's button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FluentFTP;
using Xamarin.Forms;
using FTP_Manager.Pages;
using FTP_Manager.Utilities;
using System.Threading;
using FTP_Manager.Models;
using FTP_Manager.Views;

namespace FTP_Manager
{
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Entries for the master menu list. OnBackButtonPressed relies on index 0 being the Ftp
        /// entry, which is added first in the constructor.
        /// </summary>
        private List<ListViewMenuItem> listItems = new List<ListViewMenuItem>();
        /// <summary>
        /// The one client every operation shares. The constructor and the login page set its
        /// credentials, and Enter connects it.
        /// </summary>
        private FtpClient _ftpClient = new FtpClient();
        /// <summary>
        /// Each view is created once and reused: handlers put one of them into frameContent.Content
        /// instead of building a new view.
        /// </summary>
        private FtpView _ftpView = new FtpView();
        private LoadingView _loadingView = new LoadingView();
        private MessageView _messageView = new MessageView();
        private SettingsView _settingsView = new SettingsView();
        /// <summary>
        /// Items recorded by Copy or Cut and used by Paste. Its count decides whether UnlockUISafe
        /// enables Paste.
        /// </summary>
        private FileSystemItems _sourceItems = new FileSystemItems();

        /// <summary>
        /// Replaced by CreateCancellationTokenSource before each cancellable operation. Cancel
        /// reads it without a null check, so it must have been created before the loading view's
        /// cancel button can be pressed.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Only Enter and Navigate assign this, and only Enter checks it, to avoid starting a
        /// second Enter while the first is still running.
        /// </summary>
        private Task _currentTask;

        /// <summary>
        /// Path stays null until Enter has set it from a parsed address. Until then the back,
        /// refresh, select and folder buttons do nothing.
        /// </summary>
        private bool CanNavigate
        {
            get
            {
                return Path != null;
            }
        }

        /// <summary>
        /// Path is compared exactly with "/", so back navigation stops at the server root.
        /// </summary>
        private bool IsRootPath
        {
            get
            {
                return Path == "/";
            }
        }

        /// <summary>
        /// True after Copy and false after Cut. Paste reads it to choose between copying and
        /// moving.
        /// </summary>
        private bool IsCopy { get; set; }

        /// <summary>
        /// The current remote directory as an unescaped path, for example "/my dir" rather than
        /// "/my%20dir". It is written on worker threads by Enter and Navigate.
        /// </summary>
        private string Path { get; set; }

        private Uri Address
        {
            get
            {
                if (!Uri.IsWellFormedUriString(entryAddress.Text.Trim(), UriKind.Absolute))
                {
                    if (!_settingsView.IsSslTlsEnabled)
                    {
                        return new Uri(@"ftp://" + entryAddress.Text.Trim());
                    }
                    else
                    {
                        return new Uri(@"ftps://" + entryAddress.Text.Trim());
                    }
                }
                else
                {
                    var uri = new Uri(entryAddress.Text.Trim());

                    // The scheme check only runs on a URI that is already absolute. Text without a
                    // scheme never reaches it because it was prefixed above.
                    if (uri.Scheme != @"ftp" && uri.Scheme != @"ftps")
                    {
                        throw new NotSupportedException();
                    }

                    return new Uri(entryAddress.Text.Trim());
                }
            }
        }

        /// <summary>
        /// Worker-thread version of Address. The getter runs on the main thread and blocks until it
        /// is done. An exception from Address faults the task, so Wait rethrows it wrapped in an
        /// AggregateException, which is the shape Enter catches.
        /// </summary>
        private Uri AddressSafe
        {
            get
            {
                Uri uri = null;
                // The lambda assigns to the captured local, and the caller reads it only after
                // Wait returns, so the value is always set when it is returned unless the getter
                // threw.
                OnMainThread(() =>
                {
                    uri = Address;
                }).Wait();
                return uri;
            }
        }

        private FileSystemItems SourceItems
        {
            get
            {
                return _sourceItems;
            }
        }

        /// <summary>
        /// Disables the toolbar, loads saved credentials, fills the master menu, wires the view
        /// events, then selects the Ftp menu entry so the page opens on the FTP view.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // MenuItem.IsEnabled is read-only to XAML, so the toolbar items start off here.
            toolBarButtonCreateFolder.IsEnabled = false;
            toolBarButtonCopy.IsEnabled = false;
            toolBarButtonCut.IsEnabled = false;
            toolBarButtonPaste.IsEnabled = false;
            toolBarButtonDelete.IsEnabled = false;
            toolBarButtonDownload.IsEnabled = false;
            toolBarButtonUpload.IsEnabled = false;
            toolBarButtonUploadFolder.IsEnabled = false;

            // Load credentials
            _ftpClient.Credentials = LoginPage.Load();

            // Fill menu list items
            var menuItemFtp = new ListViewMenuItem("\uE968", @"Ftp");
            var menuItemSettings = new ListViewMenuItem("\uE713", @"Settings");
            
            listItems.Add(menuItemFtp);
            listItems.Add(menuItemSettings);

            // Set ItemsSource for list view menu items (MasterPage)
            listViewMenu.ItemsSource = listItems;

            // Attach event for _ftpView
            _ftpView.FileSystemView.ItemSelected += fileSystemView_ItemSelected;

            // Attach event for _loadingView
            _loadingView.CancelButtonClick += (s, e) =>
            {
                Cancel();
            };

            // Attach event
            buttonAddress.Clicked += buttonAddress_Clicked;

            // Set menu list item selected
            listViewMenu.SelectedItem = menuItemFtp;
        }

        /// <summary>
        /// Cancels the token that was handed to the running Copy, Move, Delete, Download or Upload
        /// call. That call and the handler's OperationCanceledException catch then end the
        /// operation.
        /// </summary>
        private void Cancel()
        {
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// The previous source is disposed and a new one is created, so a cancel from an earlier
        /// operation never carries into the next one.
        /// </summary>
        private void CreateCancellationTokenSource()
        {
            if (_cancellationTokenSource != null)
            {                
                _cancellationTokenSource.Dispose();
            }

            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Swaps in a new detail page and fades it from transparent to opaque over 250 ms. Several
        /// handlers repeat the same three steps inline.
        /// </summary>
        private void GoPage(Page page)
        {
            Detail = page;
            Detail.Opacity = 0;
            Detail.FadeTo(1, 250);
        }

        #region For UI

        /// <summary>
        /// Queues the action on the UI thread and returns a task that completes when the action has
        /// run, or faults with its exception. Worker code calls Wait on it so that later steps see
        /// the UI change. Wait wraps any failure in an AggregateException.
        /// </summary>
        private Task OnMainThread(Action action)
        {
            var taskCompletion = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    // The result value is not used. The TaskCompletionSource only signals that the
                    // action finished.
                    taskCompletion.SetResult(true);
                }
                catch (Exception exception)
                {
                    taskCompletion.SetException(exception);
                }
            });

            return taskCompletion.Task;
        }
        
        /// <summary>
        /// Shows the loading view and disables every address, app-bar and toolbar button. This
        /// keeps a second operation from starting while a worker is busy. It blocks until the UI
        /// has been updated.
        /// </summary>
        private void LockUISafe()
        {
            OnMainThread(() =>
            {
                frameContent.Content = _loadingView;

                buttonAddress.IsEnabled = false;
                appBarButtonBack.IsEnabled = false;
                appBarButtonRefresh.IsEnabled = false;
                appBarButtonLogin.IsEnabled = false;
                appBarButtonSelect.IsEnabled = false;
                appBarButtonSelectAll.IsEnabled = false;

                toolBarButtonCreateFolder.IsEnabled = false;

                toolBarButtonCopy.IsEnabled = false;
                toolBarButtonCut.IsEnabled = false;
                toolBarButtonPaste.IsEnabled = false;

                toolBarButtonDelete.IsEnabled = false;
                toolBarButtonDownload.IsEnabled = false;
                toolBarButtonUpload.IsEnabled = false;
                toolBarButtonUploadFolder.IsEnabled = false;
            }).Wait();
        }

        /// <summary>
        /// Used only by cancellable operations. It shows the progress text and the cancel button on
        /// top of the loading view that LockUISafe put in place.
        /// </summary>
        private void LockLoadingUISafe()
        {
            OnMainThread(() =>
            {
                _loadingView.IsProcessingTextVisible = true;
                _loadingView.IsCancelButtonVisible = true;
            }).Wait();
        }

        /// <summary>
        /// Restores the buttons after an operation and always leaves selection mode. Select All,
        /// Copy, Cut and Delete end disabled until Select turns them on. Paste is enabled only when
        /// SourceItems holds something, and create and upload need a known Path.
        /// </summary>
        private void UnlockUISafe()
        {
            OnMainThread(() =>
            {
                _ftpView.FileSystemView.IsSelectItemsEnable = false;                

                buttonAddress.IsEnabled = true;
                appBarButtonBack.IsEnabled = true;
                appBarButtonRefresh.IsEnabled = true;
                appBarButtonLogin.IsEnabled = true;
                appBarButtonSelect.IsEnabled = true;
                appBarButtonSelectAll.IsEnabled = false;

                toolBarButtonCreateFolder.IsEnabled = CanNavigate;

                toolBarButtonCopy.IsEnabled = false;
                toolBarButtonCut.IsEnabled = false;
                toolBarButtonPaste.IsEnabled = SourceItems.Count != 0;

                toolBarButtonDelete.IsEnabled = false;
                // This reads selection mode, which the first line of this block has just switched
                // off, so Download ends disabled like the other selection actions.
                toolBarButtonDownload.IsEnabled = _ftpView.FileSystemView.IsSelectItemsEnable;
                toolBarButtonUpload.IsEnabled = CanNavigate;
                toolBarButtonUploadFolder.IsEnabled = CanNavigate;
            }).Wait();
        }

        /// <summary>
        /// Resets the loading view to its idle state and re-enables its cancel button, so the next
        /// operation starts with a clean progress display.
        /// </summary>
        private void UnlockLoadingUISafe()
        {
            OnMainThread(() =>
            {
                _loadingView.ProcessingText = string.Empty;
                _loadingView.IsProcessingTextVisible = false;
                _loadingView.IsCancelButtonVisible = false;
                _loadingView.IsCancelButtonEnable = true;
                _loadingView.ProcessingExtraText = string.Empty;
                _loadingView.IsProcessingExtraTextVisible = false;
            }).Wait();
        }

        /// <summary>
        /// Unlike the other helpers, this uses the loading view's own Safe setter instead of going
        /// through OnMainThread.
        /// </summary>
        private void UnlockCancelUISafe()
        {
            _loadingView.IsCancelButtonEnableSafe = true;
        }

        #endregion

        private void Enter()
        {
            // If an Enter task is already running, the repeated press or refresh is ignored rather
            // than queued.
            if (_currentTask != null && _currentTask.Status == TaskStatus.Running)
            {
                return;
            }

            _currentTask = Task.Run(() =>
            {
                try
                {
                    // Path is set before the UI locks. If the address cannot be parsed, this
                    // throws first, and Path keeps its earlier value.
                    Path = Uri.UnescapeDataString(AddressSafe.AbsolutePath);

                    LockUISafe();

                    _ftpClient.Connect(AddressSafe, _settingsView.IsAutoConnect, _settingsView.FtpsMode);
                    ViewItemsSafe(_ftpClient.GetListing(Path));
                }
                catch (AggregateException ex) when (ex.InnerException is NotSupportedException)
                {
                    // Address throws this on the main thread, and AddressSafe hands it back wrapped.
                    ViewMessageSafe(@"Protocol not supported");
                }
                catch (Exception)
                {
                    ViewMessageSafe("Unable to load");
                }
                finally
                {
                    UpdateAddressSafe(Path);
                    UnlockUISafe();
                }
            });
        }

        /// <summary>
        /// Lists another directory over the existing connection without reconnecting. Unlike Enter
        /// it does not check for a running task. Path is updated before the listing, so after a
        /// failure Path still points at the requested directory while a message is shown.
        /// </summary>
        private void Navigate(string path)
        {
            _currentTask = Task.Run(() =>
            {
                try
                {
                    Path = path;

                    LockUISafe();

                    // The entry is updated before the listing, so it shows the target path even
                    // when the listing then fails.
                    UpdateAddressSafe(path);
                    ViewItemsSafe(_ftpClient.GetListing(Path));
                }
                catch (Exception)
                {
                    ViewMessageSafe("Unable to load");
                }
                finally
                {
                    UnlockUISafe();
                }
            });
        }     

        /// <summary>
        /// Rebuilds the visible list from a listing in two passes, so every folder comes before
        /// every file and the listing order is kept within each group. For example, [b.txt, src,
        /// a.txt] shows as src, b.txt, a.txt. When hidden files are off, names starting with "."
        /// are skipped in both passes. Each entry gets a context menu whose handlers receive the
        /// item.
        /// </summary>
        private void ViewItemsSafe(FtpListItem[] items)
        {
            OnMainThread(() =>
            {
                _ftpView.FileSystemView.Items.Clear();

                // Add item to collection only folder
                foreach (FtpListItem item in items)
                {
                    // Only File entries are skipped here. Other non-directory types get an item
                    // built, but the Directory test further down leaves them out of the list.
                    if (item.Type == FtpFileSystemObjectType.File)
                    {
                        continue;
                    }

                    // Entries whose FullName equals the current Path, or the path BackPath gives
                    // for it, are not shown as folders.
                    if (item.FullName == Path)
                    {
                        continue;
                    }

                    if (item.FullName == NetworkResource.BackPath(Path))
                    {
                        continue;
                    }
                    
                    if (!_settingsView.IsShowHiddenFiles && item.Name.StartsWith(@"."))
                    {
                        continue;
                    }

                    var directory = FileSystemItem.Folder(item.FullName);

                    // Create ContextMenu
                    MenuItem menuRename = new MenuItem();
                    // Binding CommandParameter to "." passes the item's binding context, the
                    // FileSystemItem itself. menuItemRename_Clicked and menuItemPermission_Clicked
                    // read the item back from it.
                    menuRename.SetBinding(MenuItem.CommandParameterProperty, @".");
                    menuRename.Text = "Rename";
                    menuRename.Clicked += menuItemRename_Clicked;

                    directory.ContextMenuItems.Add(menuRename);

                    if (item.Type == FtpFileSystemObjectType.Directory)
                    {
                        // Add collection directory
                        _ftpView.FileSystemView.Items.Add(directory);
                    }
                }

                // Add item to collection only file
                foreach (FtpListItem item in items)
                {
                    if (item.Type == FtpFileSystemObjectType.Directory)
                    {
                        continue;
                    }

                    if (!_settingsView.IsShowHiddenFiles && item.Name.StartsWith(@"."))
                    {
                        continue;
                    }

                    // Files keep their listing size, cast to ulong for FileSystemItem.File.
                    var file = FileSystemItem.File(item.FullName, (ulong)item.Size);

                    // Create ContextMenu
                    MenuItem menuRename = new MenuItem();
                    menuRename.SetBinding(MenuItem.CommandParameterProperty, @".");
                    menuRename.Text = "Rename";
                    menuRename.Clicked += menuItemRename_Clicked;

                    // Only files get a Permission entry. Folders get Rename alone.
                    MenuItem menuPermission = new MenuItem();
                    menuPermission.SetBinding(MenuItem.CommandParameterProperty, @".");
                    menuPermission.Text = "Permission";
                    menuPermission.Clicked += menuItemPermission_Clicked;

                    file.ContextMenuItems.Add(menuRename);
                    file.ContextMenuItems.Add(menuPermission);


                    if (item.Type == FtpFileSystemObjectType.File)
                    {
                        // Add collection file
                        _ftpView.FileSystemView.Items.Add(file);
                    }
                }

                // The list view is put back only after both passes, which replaces the loading
                // view that LockUISafe showed.
                frameContent.Content = _ftpView;
            }).Wait();
        }

        /// <summary>
        /// Main-thread-only version of ViewMessageSafe, for handlers that already run on the UI
        /// thread.
        /// </summary>
        private void ViewMessage(string message)
        {
            _messageView.Message = message;
            frameContent.Content = _messageView;
        }

        private void ViewMessageSafe(string message)
        {
            OnMainThread(() =>
            {
                _messageView.Message = message;
                frameContent.Content = _messageView;
            }).Wait();
        }

        /// <summary>
        /// The task returned by DisplayAlert is not awaited, so this returns while the alert is
        /// still open.
        /// </summary>
        private void ViewMessageDialog(string message)
        {
            DisplayAlert(string.Empty, message, @"OK");
        }

        /// <summary>
        /// This helper does not Wait. The worker goes on to unlock and reload while the alert is
        /// still queued, so the alert may appear over the refreshed list.
        /// </summary>
        private void ViewMessageDialogSafe(string message)
        {
            OnMainThread(() =>
            {
                DisplayAlert(string.Empty, message, @"OK");
            });
        }

        private void UpdateAddressSafe(string path)
        {
            OnMainThread(() =>
            {
                string scheme = @"ftp";

                if (_ftpClient.EncryptionMode != FtpEncryptionMode.None)
                {
                    scheme = @"ftps";
                }

                entryAddress.Text = scheme + @"://" + Address.Host + @"/" + path.TrimStart('/', '\\');
            }).Wait();
        }

        /// <summary>
        /// Closes the master drawer and switches the detail content by the entry's Text, which must
        /// match the names given in the constructor. Settings collapses grid rows 0 and 2 to height
        /// 0 and hides the address and toolbar grids. Ftp restores both rows to height 50.
        /// </summary>
        private void listViewMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            IsPresented = false;

            switch ((e.SelectedItem as ListViewMenuItem).Text)
            {
                case "Ftp":
                    gridMain.RowDefinitions[0].Height = 50;
                    gridMain.RowDefinitions[2].Height = 50;
                    gridAddress.IsVisible = true;
                    gridToolBar.IsVisible = true;

                    contentPage.Title = @"Ftp";
                    frameContent.Content = _ftpView;
                    break;

                case "Settings":
                    gridMain.RowDefinitions[0].Height = 0;
                    gridMain.RowDefinitions[2].Height = 0;
                    gridAddress.IsVisible = false;
                    gridToolBar.IsVisible = false;

                    contentPage.Title = @"Settings";
                    frameContent.Content = _settingsView;
                    break;
            }

            // The content fades in over 250 ms after each switch, as in GoPage.
            frameContent.Opacity = 0;
            frameContent.FadeTo(1, 250);
        }

        /// <summary>
        /// Enter does its work on a worker and handles its own errors. These catches only see
        /// exceptions thrown before the task is started. Null entry text is ignored.
        /// </summary>
        private void entryAddress_Completed(object sender, EventArgs e)
        {
            try
            {
                if (entryAddress.Text != null)
                {
                    Enter();
                }
            }
            catch (NotSupportedException)
            {
                ViewMessage(@"Protocol not supported");
            }
            catch (Exception)
            {
                // Silently
            }
        }

        /// <summary>
        /// Same behavior as pressing Completed in the address entry.
        /// </summary>
        private void buttonAddress_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (entryAddress.Text != null)
                {
                    Enter();
                }
            }
            catch (NotSupportedException)
            {
                ViewMessage(@"Protocol not supported");
            }
            catch (Exception)
            {
                // Silently
            }
        }

        /// <summary>
        /// Opens a folder when it is tapped outside selection mode. In selection mode a tap only
        /// selects, and tapping a file does nothing. A null selection is ignored, which covers the
        /// event raised when a selection is cleared.
        /// </summary>
        private void fileSystemView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (_ftpView.FileSystemView.SelectedItem == null)
            {
                return;
            }

            if (_ftpView.FileSystemView.IsSelectItemsEnable)
            {
                return;
            }

            // The item is looked up in Items by the index of the selected object, so it is the
            // same instance that was added in ViewItemsSafe.
            var item = _ftpView.FileSystemView.Items[_ftpView.FileSystemView.Items.IndexOf(_ftpView.FileSystemView.SelectedItem)];

            if (item.Type == FileSystemItem.ItemType.Folder)
            {
                Navigate(item.FullName);
            }
        }

        /// <summary>
        /// Does nothing before the first Enter or at "/". Otherwise it lists the path that BackPath
        /// gives for Path.
        /// </summary>
        private void appBarButtonBack_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate && !IsRootPath)
            {
                Navigate(NetworkResource.BackPath(Path));
            }
        }

        /// <summary>
        /// Refresh reconnects through Enter using the current entry text, instead of calling
        /// Navigate.
        /// </summary>
        private void appBarButtonRefresh_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                Enter();
            }
        }

        /// <summary>
        /// Shows the login page as the detail. Ok replaces the shared client's credentials, and
        /// either button returns to navigationPage. The new credentials are not used until a later
        /// call that uses the client.
        /// </summary>
        private void appBarButtonLogin_Clicked(object sender, EventArgs e)
        {
            var page = new LoginPage();
            page.Complete += (buttonType) =>
            {
                if (buttonType == LoginPage.ButtonType.Ok)
                {
                    _ftpClient.Credentials = page.Credential;
                }

                Detail = navigationPage;
                Detail.Opacity = 0;
                Detail.FadeTo(1, 250);
            };

            Detail = page;
            Detail.Opacity = 0;
            Detail.FadeTo(1, 250);
        }        

        /// <summary>
        /// Toggles selection mode and flips each related button instead of setting it. They stay in
        /// step because UnlockUISafe, Copy and Cut always leave them all off with selection mode
        /// off, so the first press turns them all on and the next turns them all off.
        /// </summary>
        private void appBarButtonSelect_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                _ftpView.FileSystemView.IsSelectItemsEnable = !_ftpView.FileSystemView.IsSelectItemsEnable;
                appBarButtonSelectAll.IsEnabled = !appBarButtonSelectAll.IsEnabled;

                toolBarButtonCopy.IsEnabled = !toolBarButtonCopy.IsEnabled;
                toolBarButtonCut.IsEnabled = !toolBarButtonCut.IsEnabled;
                toolBarButtonDelete.IsEnabled = !toolBarButtonDelete.IsEnabled;
                toolBarButtonDownload.IsEnabled = !toolBarButtonDownload.IsEnabled;
            }
        }

        /// <summary>
        /// Selects every listed item. It is only reachable while Select All is enabled, which is in
        /// selection mode.
        /// </summary>
        private void appBarButtonSelectAll_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                _ftpView.FileSystemView.SelectAll();
            }
        }

        /// <summary>
        /// Asks for a folder name and creates that folder under Path on a worker. An empty name
        /// does nothing. An existing folder is left as it is and no message is shown. A reply code
        /// of 550, the FTP reply for an action not taken because the file is unavailable, gets a
        /// permission-denied message. The listing reloads afterwards whatever the outcome.
        /// </summary>
        private void toolBarButtonCreateFolder_Clicked(object sender, EventArgs e)
        {
            var page = new CreateFolderPage();
            page.Complete += (buttonType) =>
            {
                if (buttonType == CreateFolderPage.ButtonType.Ok)
                {
                    Task.Run(() =>
                    {
                        if (page.FolderName == string.Empty)
                        {
                            return;
                        }

                        Task.Run(() =>
                        {
                            try
                            {
                                LockUISafe();

                                var path = NetworkResource.GetFullPath(Path, page.FolderName);

                                if (!_ftpClient.DirectoryExists(path))
                                {
                                    _ftpClient.CreateDirectory(path);
                                }
                            }
                            catch (FtpCommandException fex)
                            {
                                if (fex.CompletionCode == @"550")
                                {
                                    ViewMessageDialogSafe(@"Failed to create folder (Permission denied)");
                                }
                                else
                                {
                                    ViewMessageDialogSafe(@"Failed to create folder");
                                }
                            }
                            catch (Exception)
                            {
                                ViewMessageDialogSafe(@"Failed to create folder");
                            }
                            finally
                            {
                                UnlockUISafe();
                            }

                            // Navigate runs after the finally block, so it also runs after a
                            // failure.
                            Navigate(Path);
                        });
                    });
                }

                // The dialog page is replaced by navigationPage at once, while the worker may
                // still be creating the folder.
                Detail = navigationPage;
                Detail.Opacity = 0;
                Detail.FadeTo(1, 250);
            };

            Detail = page;
            Detail.Opacity = 0;
            Detail.FadeTo(1, 250);
        }

        /// <summary>
        /// Records the current selection for a later Paste and marks it as a copy. Nothing is
        /// transferred yet. It leaves selection mode, enables Paste, and turns the selection
        /// actions off. An empty selection changes nothing.
        /// </summary>
        private void toolBarButtonCopy_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                var items = _ftpView.FileSystemView.SelectedItems;

                if (items.Count > 0)
                {
                    SourceItems.Clear();

                    foreach (var item in items)
                    {
                        SourceItems.Add(item);
                    }

                    _ftpView.FileSystemView.IsSelectItemsEnable = false;
                    appBarButtonSelectAll.IsEnabled = false;

                    toolBarButtonPaste.IsEnabled = true;
                    toolBarButtonCopy.IsEnabled = false;
                    toolBarButtonCut.IsEnabled = false;
                    toolBarButtonDelete.IsEnabled = false;
                    toolBarButtonDownload.IsEnabled = false;

                    // Pasting a copied set leaves SourceItems intact, so the same items can be
                    // pasted into several directories.
                    IsCopy = true;
                }
            }
        }

        /// <summary>
        /// Same as Copy, but it marks the set for moving, so Paste moves the items and then clears
        /// SourceItems.
        /// </summary>
        private void toolBarButtonCut_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                var items = _ftpView.FileSystemView.SelectedItems;

                if (items.Count > 0)
                {
                    SourceItems.Clear();

                    foreach (var item in items)
                    {
                        SourceItems.Add(item);
                    }

                    _ftpView.FileSystemView.IsSelectItemsEnable = false;
                    appBarButtonSelectAll.IsEnabled = false;

                    toolBarButtonPaste.IsEnabled = true;
                    toolBarButtonCopy.IsEnabled = false;
                    toolBarButtonCut.IsEnabled = false;
                    toolBarButtonDelete.IsEnabled = false;
                    toolBarButtonDownload.IsEnabled = false;

                    IsCopy = false;
                }
            }
        }

        /// <summary>
        /// Copies or moves every SourceItems entry into the current Path on a worker, showing each
        /// name in the loading view. The first failure or cancel stops the loop, and the remaining
        /// items are skipped. The copy call also receives the hidden-files setting, and both calls
        /// receive the cancel token.
        /// </summary>
        private void toolBarButtonPaste_Clicked(object sender, EventArgs e)
        {
            CreateCancellationTokenSource();

            // For a move, Paste is disabled up front so it cannot be pressed again while items are
            // moving. If the move fails or is canceled, SourceItems is not cleared, and
            // UnlockUISafe turns Paste back on.
            if (!IsCopy)
            {
                toolBarButtonPaste.IsEnabled = false;
            }

            Task.Run(() =>
            {
                try
                {
                    LockUISafe();
                    LockLoadingUISafe();

                    foreach (var item in SourceItems)
                    {
                        if (IsCopy)
                        {
                            _loadingView.ProcessingTextSafe = @"Copying: " + item.FullName;
                            _ftpClient.Copy(item.FullName, Path, _settingsView.IsShowHiddenFiles, _cancellationTokenSource.Token);                            
                        }
                        else
                        {
                            _loadingView.ProcessingTextSafe = @"Moving: " + item.FullName;
                            _ftpClient.Move(item, Path, _cancellationTokenSource.Token);                            
                        }
                    }

                    // A moved set is no longer where it was cut, so it can't be pasted again.
                    if (!IsCopy)
                    {
                        SourceItems.Clear();
                    }
                }
                catch(UnauthorizedAccessException)
                {
                    ViewMessageDialogSafe("No access to the file system of your device");
                }
                catch (OperationCanceledException)
                {
                    ViewMessageDialogSafe(@"Operation canceled");
                }
                catch (FtpCommandException fex)
                {
                    if (fex.CompletionCode == @"550")
                    {
                        ViewMessageDialogSafe(@"Operation was interrupted (Permission denied or not found)");
                    }
                    else
                    {
                        ViewMessageDialogSafe(@"Operation was interrupted");
                    }
                }
                catch(Exception)
                {
                    ViewMessageDialogSafe(@"Operation was interrupted");
                }
                finally
                {
                    UnlockUISafe();
                    UnlockLoadingUISafe();
                    UnlockCancelUISafe();
                }

                Navigate(Path);
            });
        }

        /// <summary>
        /// Renames every selected item in turn with one reused RenamePage, indexed by position.
        /// After each Complete, whether Ok or not, the worker advances position, refills the page
        /// with the next item's name and shows it again. When position reaches the count it
        /// reloads. For example, with 3 items the third Complete makes position 3, which equals the
        /// count, so Navigate runs.
        /// </summary>
        private void toolBarButtonRename_Clicked(object sender, EventArgs e)
        {
            // The selection is copied up front, so the sequence keeps working on the same items
            // even if the list changes underneath it.
            var items = new FileSystemItems();
            
            foreach (FileSystemItem item in _ftpView.FileSystemView.SelectedItems)
            {
                items.Add(item);
            }
            
            int position = 0;
            
            var page = new RenamePage();
            page.OldName = items[position].Name;
            page.Complete += (buttonType) =>
            {
                Task.Run(() =>
                {
                    Task.Run(() =>
                    {
                        if (buttonType == RenamePage.ButtonType.Ok)
                        {
                            try
                            {
                                LockUISafe();

                                // An empty new name skips the rename, but it still advances to the
                                // next item.
                                if (page.NewName != string.Empty)
                                {
                                    _ftpClient.Rename(items[position].FullName, page.NewName);
                                }
                            }
                            catch (FtpCommandException cex)
                            {
                                if (cex.CompletionCode == @"550")
                                {
                                    ViewMessageDialogSafe(@"Failed rename (Permission denied)");
                                }
                                else
                                {
                                    ViewMessageDialogSafe(@"Failed rename");
                                }
                            }
                            catch (Exception)
                            {
                                ViewMessageDialogSafe(@"Failed rename");
                            }
                            finally
                            {
                                UnlockUISafe();
                            }
                        }

                        // Advancing and reshowing the page both happen on the main thread. Both
                        // the page and Detail are UI objects, and position is only changed here.
                        OnMainThread(() =>
                        {
                            if (++position == items.Count)
                            {
                                Navigate(Path);
                                return;
                            }

                            page.Clear();
                            page.OldName = items[position].Name;
                            Detail = page;
                        }).Wait();
                    });
                });

                // Detail goes back to navigationPage immediately. The worker then puts the page
                // back for the next item unless that was the last one.
                Detail = navigationPage;
                Detail.Opacity = 0;
                Detail.FadeTo(1, 250);
            };

            Detail = page;
            Detail.Opacity = 0;
            Detail.FadeTo(1, 250);
        }

        /// <summary>
        /// Deletes every selected item on a worker, showing each name as it goes. The first failure
        /// or cancel stops the loop. A 550 reply gets the permission-or-not-found message. The
        /// listing reloads afterwards in every case.
        /// </summary>
        private void toolBarButtonDelete_Clicked(object sender, EventArgs e)
        {
            CreateCancellationTokenSource();
            toolBarButtonDelete.IsEnabled = false;

            Task.Run(() =>
            {
                try
                {
                    LockUISafe();
                    LockLoadingUISafe();

                    // SelectedItems is read on the worker while the list is hidden behind the
                    // loading view. It is only replaced when Navigate lists again.
                    foreach (FileSystemItem item in _ftpView.FileSystemView.SelectedItems)
                    {
                        _loadingView.ProcessingTextSafe = @"Deleting: " + item.FullName;
                        _ftpClient.Delete(item.FullName, _cancellationTokenSource.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    ViewMessageDialogSafe(@"Operation canceled");
                }
                catch (FtpCommandException fex)
                {
                    if (fex.CompletionCode == @"550")
                    {
                        ViewMessageDialogSafe(@"Operation was interrupted (Permission denied or not found)");                       
                    }
                    else
                    {
                        ViewMessageDialogSafe(@"Operation was interrupted");
                    }
                }
                catch (Exception)
                {
                    ViewMessageDialogSafe(@"Operation was interrupted");
                }
                finally
                {
                    UnlockUISafe();
                    UnlockLoadingUISafe();
                    UnlockCancelUISafe();
                }

                Navigate(Path);                
            });
        }

        /// <summary>
        /// Downloads every selected item into the device's public Downloads directory, with cancel
        /// support. For a folder, the extra progress line is shown and the loading view is passed
        /// to Download so it can report into that line. For a file, the extra line stays hidden.
        /// </summary>
        private void toolBarButtonDownload_Clicked(object sender, EventArgs e)
        {
            CreateCancellationTokenSource();
            toolBarButtonDownload.IsEnabled = false;

            Task.Run(() =>
            {
                try
                {
                    LockUISafe();
                    LockLoadingUISafe();

                    var directory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;

                    foreach (FileSystemItem item in _ftpView.FileSystemView.SelectedItems)
                    {
                        _loadingView.ProcessingTextSafe = @"Download: " + item.FullName;

                        if (item.Type == FileSystemItem.ItemType.File)
                        {
                            _loadingView.ProcessingExtraTextSafe = string.Empty;
                            _loadingView.IsProcessingExtraTextVisibleSafe = false;
                        }
                        else
                        {
                            _loadingView.ProcessingExtraTextSafe = string.Empty;
                            _loadingView.IsProcessingExtraTextVisibleSafe = true;
                        }

                        _ftpClient.Download(item.FullName, directory, _settingsView.IsShowHiddenFiles, _cancellationTokenSource.Token, _loadingView);
                    }                    
                }
                catch (OperationCanceledException)
                {
                    ViewMessageDialogSafe(@"Operation canceled");
                }
                catch (UnauthorizedAccessException)
                {
                    ViewMessageDialogSafe(@"No access to the file system of your device");
                }
                catch (Exception ex)
                {                   
                    // The reply code is taken from an FtpCommandException two levels down, inside
                    // an FtpException inner exception. Exceptions of any other shape get the
                    // generic message.
                    if (ex.InnerException != null && ex.InnerException is FluentFTP.FtpException && ex.InnerException.InnerException != null && ex.InnerException.InnerException is FluentFTP.FtpCommandException)
                    {                       
                        var cex = ex.InnerException.InnerException as FluentFTP.FtpCommandException;

                        if (cex.CompletionCode == @"550")
                        {                            
                            ViewMessageDialogSafe(@"Operation was interrupted (Permission denied or not found)");
                        }
                        else
                        {
                            ViewMessageDialogSafe(@"Operation was interrupted");
                        }
                    }
                    else
                    {                        
                        ViewMessageDialogSafe(@"Operation was interrupted");
                    }                    
                }
                finally
                {
                    UnlockUISafe();
                    UnlockLoadingUISafe();
                    UnlockCancelUISafe();
                }

                Navigate(Path);
            });
        }

        /// <summary>
        /// Opens a file picker rooted at external storage. When files are selected, each one is
        /// uploaded into Path under its own name on a worker. The picker is closed with GoPage
        /// right after the worker starts, so the upload runs behind the loading view. The outer
        /// catches only cover building and showing the picker. Upload errors are handled inside the
        /// task.
        /// </summary>
        private void toolBarButtonUpload_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                var page = new OpenFilePage();
                page.Directory = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                page.SelectClick += (s, e1) =>
                {
                    var files = page.SelectedItems;

                    CreateCancellationTokenSource();
                    toolBarButtonUpload.IsEnabled = false;

                    Task.Run(() =>
                    {
                        try
                        {
                            LockUISafe();
                            LockLoadingUISafe();

                            foreach (FileSystemItem file in files)
                            {
                                _loadingView.ProcessingTextSafe = @"Upload: " + file.FullName;
                                // The remote target is Path joined with the local file's name. The
                                // second argument is the local full path.
                                _ftpClient.Upload(NetworkResource.GetFullPath(Path, file.Name), file.FullName, _cancellationTokenSource.Token);                                
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            ViewMessageDialogSafe(@"Operation canceled");
                        }
                        catch (Exception ex)
                        {
                            // An inner UnauthorizedAccessException is read as a local
                            // file-permission problem, and an FtpCommandException two levels down
                            // supplies the FTP reply code. Any other shape gets the generic
                            // message.
                            if (ex.InnerException != null && ex.InnerException is UnauthorizedAccessException)
                            {                                
                                ViewMessageDialogSafe(@"Operation was interrupted (File permission denied)");
                            }
                            else if (ex.InnerException != null && ex.InnerException is FluentFTP.FtpException && ex.InnerException.InnerException != null && ex.InnerException.InnerException is FluentFTP.FtpCommandException)
                            {
                                var cex = ex.InnerException.InnerException as FluentFTP.FtpCommandException;

                                if (cex.CompletionCode == @"550")
                                {
                                    ViewMessageDialogSafe(@"Operation was interrupted (Permission denied or not found)");
                                }
                                else
                                {
                                    ViewMessageDialogSafe(@"Operation was interrupted");
                                }
                            }
                            else
                            {
                                ViewMessageDialogSafe(@"Operation was interrupted");
                            }
                        }
                        finally
                        {
                            UnlockUISafe();
                            UnlockLoadingUISafe();
                            UnlockCancelUISafe();
                        }

                        Navigate(Path);
                    });

                    GoPage(navigationPage);
                };
                page.CancelClick += (s, e2) =>
                {                   
                    GoPage(navigationPage);
                };

                GoPage(page);
            }
            catch (UnauthorizedAccessException)
            {
                ViewMessageDialog("No access to the file system of your device");
            }
            catch (Exception)
            {
                ViewMessageDialog("Unable to open external storage");
            }
        }

        /// <summary>
        /// Opens a folder picker rooted at external storage and uploads the chosen folder into Path
        /// on a worker, reporting through the loading view's extra line. With no folder selected,
        /// nothing is uploaded, but the UI is still unlocked and the listing reloaded.
        /// </summary>
        private void toolBarButtonUploadFolder_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                var page = new OpenFolderPage();
                page.Directory = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                page.SelectClick += (s, e1) =>
                {
                    CreateCancellationTokenSource();
                    toolBarButtonUploadFolder.IsEnabled = false;

                    Task.Run(() =>
                    {
                        try
                        {
                            LockUISafe();
                            LockLoadingUISafe();

                            // The selection is read on the worker after the picker has been told
                            // to close, so it reflects the picker's state at the moment Select was
                            // pressed.
                            var directory = page.SelectedItem;

                            if (directory != null)
                            {
                                _loadingView.ProcessingTextSafe = @"Upload: " + directory.FullName;
                                _loadingView.ProcessingExtraTextSafe = string.Empty;
                                _loadingView.IsProcessingExtraTextVisibleSafe = true;
                                _ftpClient.Upload(Path, directory.FullName, _cancellationTokenSource.Token, _loadingView);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            ViewMessageDialogSafe(@"Operation canceled");
                        }
                        catch (Exception ex)
                        {
                            if (ex.InnerException != null && ex.InnerException is UnauthorizedAccessException)
                            {
                                ViewMessageDialogSafe(@"Operation was interrupted (File permission denied)");
                            }
                            else if (ex.InnerException != null && ex.InnerException is FluentFTP.FtpException && ex.InnerException.InnerException != null && ex.InnerException.InnerException is FluentFTP.FtpCommandException)
                            {
                                var cex = ex.InnerException.InnerException as FluentFTP.FtpCommandException;
                                
                                if (cex.CompletionCode == @"550")
                                {
                                    ViewMessageDialogSafe(@"Operation was interrupted (Permission denied or not found)");
                                }
                                else
                                {
                                    ViewMessageDialogSafe(@"Operation was interrupted");
                                }
                            }
                            else
                            {
                                ViewMessageDialogSafe(@"Operation was interrupted");
                            }
                        }
                        finally
                        {
                            UnlockUISafe();
                            UnlockLoadingUISafe();
                            UnlockCancelUISafe();
                        }

                        Navigate(Path);
                    });

                    GoPage(navigationPage);
                };
                page.CancelClick += (s, e2) =>
                {                   
                    GoPage(navigationPage);
                };

                GoPage(page);
            }
            catch(UnauthorizedAccessException)
            {
                ViewMessageDialog("No access to the file system of your device");
            }
            catch (Exception)
            {
                ViewMessageDialog("Unable to open external storage");
            }
        }

        /// <summary>
        /// Context-menu rename for a single item. The item comes from the CommandParameter bound in
        /// ViewItemsSafe. An empty name does nothing. This path passes the item itself to Rename,
        /// while the toolbar rename passes its FullName.
        /// </summary>
        private void menuItemRename_Clicked(object sender, EventArgs e)
        {
            var menu = sender as MenuItem;
            var item = menu.CommandParameter as FileSystemItem;

            var page = new RenamePage();
            page.OldName = item.Name;
            page.Complete += (buttonType) =>
            {
                if (buttonType == RenamePage.ButtonType.Ok)
                {
                    Task.Run(() =>
                    {                        
                        if (page.NewName == string.Empty)
                        {
                            return;
                        }

                        Task.Run(() =>
                        {
                            try
                            {
                                LockUISafe();

                                _ftpClient.Rename(item, page.NewName);
                            }
                            catch (FtpCommandException fex)
                            {
                                if (fex.CompletionCode == @"550")
                                {
                                    ViewMessageDialogSafe(@"Failed to rename file (Permission denied)");
                                }
                                else
                                {
                                    ViewMessageDialogSafe(@"Failed to rename file");
                                }
                            }
                            catch (Exception)
                            {
                                ViewMessageDialogSafe(@"Failed to rename file");
                            }
                            finally
                            {
                                UnlockUISafe();
                            }

                            Navigate(Path);
                        });                       
                    });                   
                }
                
                Detail = navigationPage;
                Detail.Opacity = 0;
                Detail.FadeTo(1, 250);
            };

            Detail = page;
            Detail.Opacity = 0;
            Detail.FadeTo(1, 250);
        }

        /// <summary>
        /// Context-menu permission change for a file. The page's text goes through int.Parse, so
        /// "755" becomes the integer 755 and is passed as-is to SetFilePermissions. Non-numeric
        /// text throws, which the general catch shows as a failure. An empty string returns before
        /// the work starts.
        /// </summary>
        private void menuItemPermission_Clicked(object sender, EventArgs e)
        {
            var menu = sender as MenuItem;
            var item = menu.CommandParameter as FileSystemItem;

            var page = new PermissionPage();
            page.Complete += (buttonType) =>
            {
                if (buttonType == PermissionPage.ButtonType.Ok)
                {
                    Task.Run(() =>
                    {
                        if (page.Permission == string.Empty)
                        {
                            return;
                        }

                        Task.Run(() =>
                        {
                            try
                            {
                                LockUISafe();

                                _ftpClient.SetFilePermissions(item.FullName, int.Parse(page.Permission));
                            }
                            catch (FtpCommandException fex)
                            {
                                if (fex.CompletionCode == @"550")
                                {
                                    ViewMessageDialogSafe(@"Failed to change permission (Permission denied)");
                                }
                                else
                                {
                                    ViewMessageDialogSafe(@"Failed to change permission");
                                }
                            }
                            catch (Exception)
                            {
                                ViewMessageDialogSafe(@"Failed to change permission");
                            }
                            finally
                            {
                                UnlockUISafe();
                            }

                            Navigate(Path);
                        });
                    });
                }

                Detail = navigationPage;
                Detail.Opacity = 0;
                Detail.FadeTo(1, 250);
            };

            Detail = page;
            Detail.Opacity = 0;
            Detail.FadeTo(1, 250);
        }

        /// <summary>
        /// Handles the hardware back button inside the app before falling back to the base
        /// behavior. Returning true marks the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Detail is NavigationPage)
            {
                // In the FTP view, back goes up a directory until "/". The press is consumed even
                // at the root or before any address was entered.
                if (frameContent.Content is FtpView)
                {
                    if (CanNavigate && !IsRootPath)
                    {
                        Navigate(NetworkResource.BackPath(Path));
                    }

                    return true;
                }

                // From Settings, back selects the Ftp menu entry, which runs the menu handler and
                // switches the content back.
                if (frameContent.Content is SettingsView)
                {
                    listViewMenu.SelectedItem = listItems[0];
                    return true;
                }

                // While the loading or message view is showing, back is swallowed so the press
                // does nothing.
                if (frameContent.Content is LoadingView || frameContent.Content is MessageView)
                {
                    return true;
                }
            }
            else if (Detail is OpenFilePage || Detail is OpenFolderPage || Detail is CreateFolderPage || Detail is LoginPage || Detail is PermissionPage || Detail is RenamePage)
            {
                // Any of the dialog pages shown as the detail returns to the main navigation page
                // without completing its action.
                GoPage(navigationPage);
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
