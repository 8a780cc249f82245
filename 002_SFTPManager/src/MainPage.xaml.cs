using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.InAppBilling;
using SFTP_Manager.Pages;
using SFTP_Manager.Models;
using SFTP_Manager.Utilities;
using SFTP_Manager.Views;
using static SFTP_Manager.Utilities.SftpUtilities;
using static SFTP_Manager.Utilities.NetUtilities;
using static SFTP_Manager.Utilities.ProgressUtilities;

namespace SFTP_Manager
{
    public partial class MainPage : MasterDetailPage
    {
        const string ProductProId = "full_functional";
        const string PackageName = "com.sftp_manager";
        /// <summary>
        /// Passed to ratingChecker together with PackageName; ProductProId goes to licenseChecker.
        /// All three are only read when the two checkers are built, as the page's fields are
        /// initialized.
        /// </summary>
        const uint NumberOperationsCausingEvaluation = 3;
        /// <summary>
        /// Replaced by LockUILoadingAsync at the start of each long operation. The loading view's
        /// Cancel handler and the Copy, Move, Delete, Download and file-Upload calls all read
        /// whichever source is current. The Cancel button is only made visible in
        /// LockUILoadingAsync, after this field has been set.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Shared state for the current remote location. NavigateAsync sets Path only after a
        /// listing succeeds. CanNavigate and IsRootPath gate Back, Refresh and the toolbar. IsCopy
        /// and PasteButtonState carry a pending copy or cut from Copy and Cut, through LockUIAsync
        /// and UnlockUIAsync, to Paste.
        /// </summary>
        SftpClientMetadata sftpClientMetadata = new SftpClientMetadata();
        /// <summary>
        /// Holds two entries whose Text values listViewMenu_ItemSelected switches on. Index 0 is
        /// the Sftp entry that Back selects to leave Settings.
        /// </summary>
        List<ListViewMenuItem> menuItems = new List<ListViewMenuItem>();
        /// <summary>
        /// Loaded from storage in the constructor and replaced only when the login page returns Ok.
        /// EnterAsync uses it unless the anonymous-login setting is on.
        /// </summary>
        NetworkCredential credential = new NetworkCredential();
        /// <summary>
        /// The four views below are made once and swapped in and out of frameContent.Content.
        /// OnBackButtonPressed decides what Back does by checking which of them is showing.
        /// </summary>
        SftpView sftpView = new SftpView();
        LoadingView loadingView = new LoadingView();
        MessageView messageView = new MessageView();
        SettingsView settingsView = new SettingsView();
        /// <summary>
        /// Null until the first EnterAsync connects. Each later EnterAsync replaces it and disposes
        /// the previous client.
        /// </summary>
        SftpClient sftpClient;
        /// <summary>
        /// Clipboard for Copy and Cut. Both clear it and refill it from the selection, and Paste
        /// walks it, reading IsCopy to choose between copy and move.
        /// </summary>
        FileSystemItems sourceItems = new FileSystemItems();
        /// <summary>
        /// Supplies the message strings for every error path and the Settings that EnterAsync reads
        /// for anonymous login.
        /// </summary>
        Resources resources = new Resources();
        LicenseChecker licenseChecker = new LicenseChecker(ProductProId);
        RatingLimitChecker ratingChecker = new RatingLimitChecker(PackageName, NumberOperationsCausingEvaluation);


        public MainPage()
        {
            InitializeComponent();
            // The toolbar starts disabled; XAML can't set a ToolbarItem's IsEnabled.
            foreach (var toolbarItem in ToolbarItems)
                toolbarItem.IsEnabled = false;

            // Check login data used for automatic login.
            credential = LoginPage.LoadCredential();
            // A login page is offered only when both the saved user name and the saved password
            // are empty. If either one is set, the stored credential is used as it is.
            if (String.IsNullOrEmpty(credential.UserName) && String.IsNullOrEmpty(credential.Password))
            {
                // Queued on the main thread rather than awaited, since a constructor cannot await.
                // The login page therefore replaces Detail after construction has returned.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    (LoginPage.ButtonType result, var newCredential) = await ViewLoginPageAsync().ConfigureAwait(false);
                    // On any other button the loaded empty credential stays in place.
                    if (result == LoginPage.ButtonType.Ok)
                        credential = newCredential;
                });
            }

            // The Text "Sftp" must match the case label in listViewMenu_ItemSelected, or selecting
            // this entry changes nothing but the fade.
            menuItems.Add(new ListViewMenuItem("\uE968", "Sftp"));
            menuItems.Add(new ListViewMenuItem("\uE713", "Settings"));
            listViewMenu.ItemsSource = menuItems;

            // Tapping a folder row navigates into it, as long as the view is not in selection
            // mode.
            sftpView.FileSystemView.ItemSelected += fileSystemView_ItemSelected;
            // Hooked once for the page's lifetime. The handler reads the field each time it fires,
            // so it always cancels the token source of the operation that is running at that
            // moment.
            loadingView.CancelButtonClick += (s, e) =>
            {
                // Cancels the token source of the running operation, made when its Cancel button
                // was shown.
                cancellationTokenSource.Cancel();
            };
            buttonAddress.Clicked += buttonAddress_Clicked;
            // Starts with the Sftp entry selected, the same selection OnBackButtonPressed makes to
            // leave Settings.
            listViewMenu.SelectedItem = menuItems.First();
        }

        /// <summary>
        /// Restores the address saved by SaveStateAsync and reconnects to it. With no saved key
        /// nothing is shown and no connection is tried. The entry is filled first because
        /// EnterAsync reads the address back from entryAddress, not from a parameter.
        /// </summary>
        internal async Task LoadStateAsync()
        {
            var addressText = String.Empty;
            if (Application.Current.Properties.ContainsKey("addressText"))
            {
                addressText = Application.Current.Properties["addressText"].ToString();
                await OnMainThreadAsync(() =>
                {
                    entryAddress.Text = addressText;
                }).ConfigureAwait(false);
                await EnterAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Saves the scheme, the host and the current Path while a session is connected, and
        /// removes the key otherwise so LoadStateAsync will not try to reconnect. Path is appended
        /// straight after the host, so Path itself supplies the slash between them.
        /// </summary>
        internal async Task SaveStateAsync()
        {
            // The type test also rules out null before IsConnected is read.
            if (sftpClient is SftpClient && sftpClient.IsConnected)
            {
                var addressText = "sftp://" + sftpClient.ConnectionInfo.Host + sftpClientMetadata.Path;
                Application.Current.Properties["addressText"] = addressText;
            }
            else
            {
                Application.Current.Properties.Remove("addressText");
            }
            // Writes Properties out now rather than leaving the change only in memory.
            await Application.Current.SavePropertiesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returning true consumes the hardware Back key. In the main navigation page, Back goes up
        /// one remote folder from the file list, returns from Settings to the Sftp entry, and does
        /// nothing while loading or while a message is shown. On any of the listed modal pages it
        /// shows navigationPage again and unlocks the UI. Anything else falls through to the base
        /// behavior.
        /// </summary>
        protected override bool OnBackButtonPressed()
        { 
            if (Detail is NavigationPage)
            {
                if (frameContent.Content is SftpView)
                {
                    if (sftpClientMetadata.CanNavigate && !sftpClientMetadata.IsRootPath)
                        NavigateAsync(NetworkResource.BackPath(sftpClientMetadata.Path));
                    // Consumed even at the root or when navigation is off, so Back never leaves
                    // the page from the file list.
                    return true;
                }
                else if (frameContent.Content is SettingsView)
                {
                    listViewMenu.SelectedItem = menuItems[0];
                    return true;
                }
                else if (frameContent.Content is LoadingView || frameContent.Content is MessageView)
                {
                    // Swallowed so that Back has no effect during an operation or over a message.
                    return true;
                }
            }
            else if (Detail is OpenFilePage || Detail is OpenFolderPage || Detail is CreateFolderPage ||
                     Detail is LoginPage || Detail is PermissionPage || Detail is RenamePage)
            {
                // Fire-and-forget for the same reason as above. UnlockUIAsync then restores the
                // toolbar that was disabled when the modal page opened.
                ViewPageAsync(navigationPage);
                UnlockUIAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Gnome sort on the first character of Name only. When an item's first character is
        /// smaller than its predecessor's, the two are swapped and i steps back one place;
        /// otherwise i moves on. Example: b, a, c gives i=1, where a &lt; b swaps them to a, b, c
        /// and i goes back to 0, then i walks to the end. Characters compare by UTF-16 code, so 'Z'
        /// (90) sorts before 'a' (97), and items with the same first character keep their input
        /// order.
        /// </summary>
        static void SortItems(ref IEnumerable<SftpFile> items)
        {
            var i = 0;
            var list = new List<SftpFile>(items);
            while(i < list.Count)
            {
                if (i == 0 || (list[i].Name[0] >= list[i - 1].Name[0]))
                {
                    i++;
                }
                else
                {
                    var tmp = list[i];
                    list[i] = list[i - 1];
                    list[i - 1] = tmp;
                    i--;
                }
            }
            // The sorted array replaces the caller's sequence through the ref parameter.
            items = list.ToArray();
        }

        /// <summary>
        /// Posts the action to the main thread and returns a task that completes once the action
        /// has run, or faults with the exception it threw. This lets code on pool threads wait for
        /// UI work. An async lambda passed here becomes an async void Action, so the task completes
        /// at that lambda's first await; callers that need its end keep their own
        /// TaskCompletionSource.
        /// </summary>
        async Task OnMainThreadAsync(Action action)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // A null action just completes the task.
                    action?.Invoke();
                    taskCompletionSource.SetResult(true);
                }
                catch(Exception ex)
                {
                    taskCompletionSource.SetException(ex);
                }
            });
            await taskCompletionSource.Task.ConfigureAwait(false);
        }

        async Task<Uri> GetAddressAsync()
        {
            var addressText = String.Empty;
            await OnMainThreadAsync(() =>
            {
                addressText = entryAddress.Text;
            }).ConfigureAwait(false);
            if (String.IsNullOrEmpty(addressText))
                return null;
            addressText = NetworkResource.NormalizePath(addressText);
            if (Uri.IsWellFormedUriString(addressText, UriKind.Relative))
                return new Uri("sftp://" + addressText);
            var address = new Uri(addressText);
            // Uri lowercases the scheme when parsing, so an upper-case SFTP prefix passes this
            // check too. Any other scheme is rejected.
            if(address.Scheme != "sftp")
                throw new NotSupportedException();
            return address;
        }

        /// <summary>
        /// Keeps the entry equal to the folder actually listed. This is why Refresh, which
        /// reconnects from the entry text, comes back to the same folder.
        /// </summary>
        async Task UpdateAddressAsync()
        {
            await OnMainThreadAsync(() =>
            {
                entryAddress.Text = "sftp://" + sftpClient.ConnectionInfo.Host + sftpClientMetadata.Path;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Forgets a pending copy or cut after Paste. Clearing PasteButtonState stops the next
        /// UnlockUIAsync from enabling Paste again.
        /// </summary>
        async Task ResetUIAsync()
        {
            await OnMainThreadAsync(() =>
            {
                sftpClientMetadata.IsCopy = false;
                sftpClientMetadata.PasteButtonState = false;
                toolBarButtonPaste.IsEnabled = false;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Disables gestures, the address bar and every toolbar action before an operation. With
        /// IsGestureEnabled off, the master menu cannot be swiped open to switch views in the
        /// middle of a run.
        /// </summary>
        async Task LockUIAsync()
        {
            await OnMainThreadAsync(() =>
            {
                // gridToolBar is disabled only here and re-enabled only in UnlockUIAsync, so a
                // disabled grid means a lock is already in force.
                var isLocked = !gridToolBar.IsEnabled;
                IsGestureEnabled = false;
                gridToolBar.IsEnabled = false;
                buttonAddress.IsEnabled = false;
                entryAddress.IsEnabled = false;

                // The paste state is saved before the button is disabled, and only by the first of
                // nested locks (NavigateAsync inside an action). UnlockUIAsync restores Paste from
                // this value, so saving the disabled state would lose a pending copy or cut.
                if (!isLocked)
                    sftpClientMetadata.PasteButtonState = toolBarButtonPaste.IsEnabled;
                toolBarButtonCreateFolder.IsEnabled = false;
                toolBarButtonCopy.IsEnabled = false;
                toolBarButtonCut.IsEnabled = false;
                toolBarButtonPaste.IsEnabled = false;
                toolBarButtonDelete.IsEnabled = false;
                toolBarButtonDownload.IsEnabled = false;
                toolBarButtonUpload.IsEnabled = false;
                toolBarButtonUploadFolder.IsEnabled = false;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Makes the token source that this operation's SFTP calls and the Cancel button share,
        /// then shows the processing lines. extraText and progress pick the optional lines. Paste
        /// passes false, false and so shows only the main line and Cancel, while Download and
        /// Upload pass true, false.
        /// </summary>
        async Task LockUILoadingAsync(bool extraText = true, bool progress = true)
        {
            // Set before the Cancel button becomes visible below, so the Cancel handler finds this
            // operation's source.
            cancellationTokenSource = new CancellationTokenSource();
            await OnMainThreadAsync(() =>
            {
                loadingView.IsProcessingTextVisible = true;
                if (extraText) loadingView.IsProcessingExtraTextVisible = true;
                if (progress) loadingView.IsProgressTextVisible = true;
                loadingView.IsCancelButtonVisible = true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Re-enables input and works out the toolbar again from the connection state and
        /// sftpClientMetadata, rather than restoring each button as it was. Actions that need a
        /// session therefore stay off after a failed connect or a cancel that disconnected. Copy,
        /// Cut and Delete are left as LockUIAsync set them; appBarButtonSelect_Clicked turns them
        /// on together with selection mode.
        /// </summary>
        async Task UnlockUIAsync()
        {
            await OnMainThreadAsync(() =>
            {
                // Also false before the first connect, when sftpClient is still null.
                var isConnected = sftpClient != null && sftpClient.IsConnected;
                IsGestureEnabled = true;
                gridToolBar.IsEnabled = true;
                buttonAddress.IsEnabled = true;
                entryAddress.IsEnabled = true;

                sftpView.FileSystemView.IsSelectItemsEnable = false;
                appBarButtonSelectAll.IsEnabled = false;                   
                toolBarButtonCreateFolder.IsEnabled = sftpClientMetadata.CanNavigate && isConnected;
                // PasteButtonState was saved by the outermost LockUIAsync, so a copy or cut that
                // was still pending survives any operation run in between.
                toolBarButtonPaste.IsEnabled = sftpClientMetadata.PasteButtonState && isConnected;
                toolBarButtonDownload.IsEnabled = sftpView.FileSystemView.IsSelectItemsEnable && isConnected;
                toolBarButtonUpload.IsEnabled = sftpClientMetadata.CanNavigate && isConnected;
                toolBarButtonUploadFolder.IsEnabled = sftpClientMetadata.CanNavigate && isConnected;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears and hides every loading line and the Cancel button after an operation. It also
        /// re-enables Cancel, so the next operation starts with the button clickable.
        /// </summary>
        async Task UnlockUILoadingAsync()
        {
            await OnMainThreadAsync(() =>
            {
                loadingView.ProcessingText = String.Empty;
                loadingView.IsProcessingTextVisible = false;
                loadingView.ProcessingExtraText = String.Empty;
                loadingView.IsProcessingExtraTextVisible = false;
                loadingView.ProgressText = String.Empty;
                loadingView.IsProgressTextVisible = false;
                loadingView.IsCancelButtonVisible = false;
                loadingView.IsCancelButtonEnable = true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Only re-enables Cancel, leaving the loading text and visibility as they are.
        /// </summary>
        async Task UnlockUICancelAsync()
        {
            await OnMainThreadAsync(() =>
            {
                loadingView.IsCancelButtonEnable = true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Connects to the address in the entry and lists the server's current directory. Callers
        /// are the address button, the entry's Completed event, Refresh and LoadStateAsync. resetUI
        /// false keeps the old listing instead of clearing it first. Connect errors become
        /// messages: network and socket errors by their socket code, authentication failure as
        /// AccessDenied, and bad addresses as the link messages. UnlockUIAsync runs in finally, so
        /// the early return on an empty address also unlocks.
        /// </summary>
        async Task EnterAsync(bool resetUI = true)
        {
            if(resetUI)
                sftpView.FileSystemView.Items.Clear();
            await LockUIAsync().ConfigureAwait(false);
            try
            {
                var address = await GetAddressAsync().ConfigureAwait(false);
                if (address == null)
                    return;
                await ViewLoadingAsync().ConfigureAwait(false);
                // The anonymous setting replaces the credential for this connect only; the field
                // keeps the user's own login.
                var credential = resources.Settings.AnnonymousLogin ? LoginPage.AnonymousCredential : this.credential;
                var previousClient = sftpClient;
                // The field is assigned only after ConnectAsync succeeds, so a failed connect
                // keeps the earlier client in place and never reaches the Dispose below.
                sftpClient = await ConnectAsync(address, credential).ConfigureAwait(false);
                // The replaced client's session is closed once the new one is connected.
                previousClient?.Dispose();
                // Lists the folder the server reports as current after login. NavigateAsync locks
                // again, and the nesting check in LockUIAsync keeps the Paste state that was saved
                // by the lock above.
                await NavigateAsync(this.sftpClient.GetCurrentDirectory()).ConfigureAwait(false);
            }
            catch (NetworkException ex)
            {
                await ViewConnectErrorAsync(ex.SocketErrorCode).ConfigureAwait(false);
            }
            catch (SshAuthenticationException)
            {
                await ViewMessageAsync(resources.AccessDenied).ConfigureAwait(false);
            }
            catch (SocketException ex)
            {
                await ViewConnectErrorAsync((SocketError)ex.ErrorCode).ConfigureAwait(false);
            }
            catch (NotSupportedException)
            {
                await ViewMessageAsync(resources.ConnectLinkNotSupported).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                await ViewMessageAsync(resources.ConnectLinkInvalidFormat).ConfigureAwait(false);
            }
            finally
            {
                await UnlockUIAsync().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Lists path while the loading view is shown, fills the file view, and only then stores
        /// Path and rewrites the address. A failed listing therefore leaves the previous Path as
        /// the current folder. Known SSH and socket errors go to the message view, and anything
        /// else gets an alert. Called on folder taps and Back, from EnterAsync, and after each
        /// action that changes the folder's contents.
        /// </summary>
        async Task NavigateAsync(string path)
        {
            await LockUIAsync().ConfigureAwait(false);
            // Started before the loading view is shown so the request is already in flight. An
            // exception thrown by ListDirectory is held in the task and only surfaces at the await
            // inside the try.
            var task = Task.Run(() => sftpClient.ListDirectory(path)).ConfigureAwait(false);
            try
            {
                await ViewLoadingAsync().ConfigureAwait(false);
                var items = await task;
                await ViewItemsAsync(items).ConfigureAwait(false);
                sftpClientMetadata.Path = path;
                await UpdateAddressAsync().ConfigureAwait(false);
            }
            catch (SshConnectionException ex)
            {
                await ViewMessageAsync(ex.Message).ConfigureAwait(false);
            }
            catch (SshAuthenticationException ex)
            {
                await ViewMessageAsync(ex.Message).ConfigureAwait(false);
            }
            catch (SftpPathNotFoundException)
            {
                await ViewMessageAsync(resources.NavigatePathNotFound).ConfigureAwait(false);
            }
            catch (SshException ex)
            {
                await ViewMessageAsync(ex.Message).ConfigureAwait(false);
            }
            catch (SocketException ex)
            {
                await ViewConnectErrorAsync((SocketError)ex.ErrorCode).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
            }
            finally
            {
                await UnlockUIAsync().ConfigureAwait(false);
            }
        }

        async Task ViewLoadingAsync()
        {
            await OnMainThreadAsync(() =>
            {
                frameContent.Content = loadingView;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Gives specific messages for a timeout, a refused connection and an unknown host. Every
        /// other code goes to the generic NetworkError, including values cast from error numbers
        /// that match no named member.
        /// </summary>
        async Task ViewConnectErrorAsync(SocketError error)
        {
            switch(error)
            {
                case SocketError.TimedOut:
                    await ViewMessageAsync(resources.ConnectTimeout).ConfigureAwait(false);
                    break;
                case SocketError.ConnectionRefused:
                    await ViewMessageAsync(resources.ConnectRefused).ConfigureAwait(false);
                    break;
                case SocketError.HostNotFound:
                    await ViewMessageAsync(resources.ConnectHostNotFound).ConfigureAwait(false);
                    break;
                default:
                    await ViewMessageAsync(resources.NetworkError).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the file view on the main thread from a listing. After sorting, one pass adds
        /// folders and a second pass adds files, so all folders come before all files, each group
        /// in SortItems order. The hidden-files switch is read once, so both passes apply the same
        /// rule. The content frame then switches from the loading view to the file view.
        /// </summary>
        async Task ViewItemsAsync(IEnumerable<SftpFile> items)
        {
            await OnMainThreadAsync(() =>
            {
                SortItems(ref items);
                var isShowHiddenFiles = settingsView.IsShowHiddenFiles;
                sftpView.FileSystemView.Items.Clear();
                foreach (var item in items)
                {
                    var renameCommand = new MenuItem();
                    // Binding to "." makes the command parameter the row's own FileSystemItem,
                    // which menuItemRename_Clicked casts back.
                    renameCommand.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    renameCommand.Text = "Rename";
                    renameCommand.Clicked += menuItemRename_Clicked;
                    var itemFolder = FileSystemItem.Folder(item.FullName);
                    itemFolder.ContextMenuItems.Add(renameCommand);
                    // The . and .. entries are never shown. Other names starting with a dot, such
                    // as .config, appear only when hidden files are switched on.
                    if (item.IsDirectory)
                        if (item.Name != "." && item.Name != "..")
                            if (!item.Name.StartsWith(".") || isShowHiddenFiles)
                                sftpView.FileSystemView.Items.Add(itemFolder);
                }
                foreach (var item in items)
                {
                    var renameCommand = new MenuItem();
                    renameCommand.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    renameCommand.Text = "Rename";
                    renameCommand.Clicked += menuItemRename_Clicked;
                    // Size comes from the server attributes and is cast to ulong for the file row.
                    var itemFile = FileSystemItem.File(item.FullName, (ulong)item.Attributes.Size);
                    itemFile.ContextMenuItems.Add(renameCommand);
                    if (!item.IsDirectory)
                        if (!item.Name.StartsWith(".") || isShowHiddenFiles)
                            sftpView.FileSystemView.Items.Add(itemFile);
                }
                frameContent.Content = sftpView;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Shows the text inside the content frame rather than in a dialog. The file list stays out
        /// of view until a listing, a menu switch or a finished action puts sftpView back.
        /// </summary>
        async Task ViewMessageAsync(string message)
        {
            await OnMainThreadAsync(() =>
            {
                messageView.Message = message;
                frameContent.Content = messageView;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Makes page the Detail and fades it in from fully transparent. The fade runs in an async
        /// lambda, which OnMainThreadAsync treats as an Action that returns at its first await. The
        /// result therefore comes through this method's own TaskCompletionSource, which completes
        /// only when the fade ends, and FadeTo's bool is passed on unchanged.
        /// </summary>
        async Task<bool> ViewPageAsync(Page page)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            await OnMainThreadAsync(async () =>
            {
                Detail = page;
                Detail.Opacity = 0;
                var result = await Detail.FadeTo(1).ConfigureAwait(false);
                taskCompletionSource.SetResult(result);
            }).ConfigureAwait(false);
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Shows a modal alert and completes only when the user dismisses it, using the same
        /// TaskCompletionSource pattern as ViewPageAsync. It always returns true.
        /// </summary>
        async Task<bool> ViewMessageDialogAsync(string message)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            await OnMainThreadAsync(async () =>
            {
                await DisplayAlert(String.Empty, message, "OK").ConfigureAwait(false);
                taskCompletionSource.SetResult(true);
            }).ConfigureAwait(false);
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Shows the create-folder page, waits for its button, shows navigationPage again, and then
        /// returns the button together with the typed name. The name is read from the page object
        /// after it has left the screen. The three helpers below follow the same order.
        /// </summary>
        async Task<(CreateFolderPage.ButtonType result, string folderName)> ViewCreateFolderPageAsync()
        {
            var taskCompletionSource = new TaskCompletionSource<(CreateFolderPage.ButtonType, string)>();
            await OnMainThreadAsync(async () =>
            {
                var createFolderPage = new CreateFolderPage();
                await ViewPageAsync(createFolderPage).ConfigureAwait(false);
                var result = await createFolderPage.ShowAsync().ConfigureAwait(false);
                await ViewPageAsync(navigationPage).ConfigureAwait(false);
                taskCompletionSource.SetResult((result, createFolderPage.FolderName));
            }).ConfigureAwait(false);
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Returns whatever credential the page holds, whichever button was pressed; callers keep
        /// it only on Ok.
        /// </summary>
        async Task<(LoginPage.ButtonType result, NetworkCredential credential)> ViewLoginPageAsync()
        {
            var taskCompletionSource = new TaskCompletionSource<(LoginPage.ButtonType, NetworkCredential)>();
            await OnMainThreadAsync(async () =>
            {
                var loginPage = new LoginPage();
                await ViewPageAsync(loginPage).ConfigureAwait(false);
                var result = await loginPage.ShowAsync().ConfigureAwait(false);
                await ViewPageAsync(navigationPage).ConfigureAwait(false);
                taskCompletionSource.SetResult((result, loginPage.Credential));
            }).ConfigureAwait(false);
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the permission text the page holds alongside the pressed button.
        /// </summary>
        async Task<(PermissionPage.ButtonType result, string permission)> ViewPermissionPageAsync()
        {
            var taskCompletionSource = new TaskCompletionSource<(PermissionPage.ButtonType, string)>();
            await OnMainThreadAsync(async () =>
            {
                var permissionPage = new PermissionPage();
                await ViewPageAsync(permissionPage).ConfigureAwait(false);
                var result = await permissionPage.ShowAsync().ConfigureAwait(false);
                await ViewPageAsync(navigationPage).ConfigureAwait(false);
                taskCompletionSource.SetResult((result, permissionPage.Permission));
            }).ConfigureAwait(false);
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the new name the page holds alongside the pressed button.
        /// </summary>
        async Task<(RenamePage.ButtonType result, string newName)> ViewRenamePageAsync()
        {
            var taskCompletionSource = new TaskCompletionSource<(RenamePage.ButtonType, string)>();
            await OnMainThreadAsync(async () =>
            {
                var renamePage = new RenamePage();
                await ViewPageAsync(renamePage).ConfigureAwait(false);
                var result = await renamePage.ShowAsync().ConfigureAwait(false);
                await ViewPageAsync(navigationPage).ConfigureAwait(false);
                taskCompletionSource.SetResult((result, renamePage.NewName));
            }).ConfigureAwait(false);
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Opens the local file picker in the Android external storage directory. Unlike the modal
        /// helpers, the result arrives through the picker's Cancel and Select events. Each event
        /// shows navigationPage first and then completes the task, with null on Cancel or the
        /// selected items on Select, so the caller resumes with the main page already on screen.
        /// </summary>
        async Task<FileSystemItems> ViewOpenFilePageAsync()
        {
            var taskCompletionSource = new TaskCompletionSource<FileSystemItems>();
            await OnMainThreadAsync(async () =>
            {
                var openFilePage = new OpenFilePage()
                {
                    Directory = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,
                };
                openFilePage.CancelClick += async (s, e) =>
                {
                    await ViewPageAsync(navigationPage).ConfigureAwait(false);
                    taskCompletionSource.SetResult(null);
                };
                openFilePage.SelectClick += async (s, e) =>
                {
                    await ViewPageAsync(navigationPage).ConfigureAwait(false);
                    taskCompletionSource.SetResult(openFilePage.SelectedItems);
                };
                await ViewPageAsync(openFilePage).ConfigureAwait(false);
            }).ConfigureAwait(false);
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Same as the file picker, but Select returns one FileSystemItem, which callers check is a
        /// folder before using it.
        /// </summary>
        async Task<FileSystemItem> ViewOpenFolderPageAsync()
        {
            var taskCompletionSource = new TaskCompletionSource<FileSystemItem>();
            await OnMainThreadAsync(async () =>
            {
                var openFolderPage = new OpenFolderPage
                {
                    Directory = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,
                };
                openFolderPage.CancelClick += async (s, e) =>
                {
                    await ViewPageAsync(navigationPage).ConfigureAwait(false);
                    taskCompletionSource.SetResult(null);
                };
                openFolderPage.SelectClick += async (s, e) =>
                {
                    await ViewPageAsync(navigationPage).ConfigureAwait(false);
                    taskCompletionSource.SetResult(openFolderPage.SelectedItem);
                };
                await ViewPageAsync(openFolderPage).ConfigureAwait(false);
            }).ConfigureAwait(false);
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Turns off Paste without touching PasteButtonState, so the next UnlockUIAsync can enable
        /// it again.
        /// </summary>
        void DisablePasteButton()
        {
            toolBarButtonPaste.IsEnabled = false;
        }

        /// <summary>
        /// Empties the second loading line and hides it.
        /// </summary>
        void HideProcessingExtraText()
        {
            loadingView.ProcessingExtraText = String.Empty;
            loadingView.IsProcessingExtraTextVisible = false;
        }

        /// <summary>
        /// Shows the second loading line with empty text, ready for a caller to fill in.
        /// </summary>
        void ShowProcessingExtraText()
        {
            loadingView.ProcessingExtraText = String.Empty;
            loadingView.IsProcessingExtraTextVisible = true;
        }

        /// <summary>
        /// Closes the menu and lays out the page for the chosen entry. Sftp gives rows 0 and 2 of
        /// gridMain a height of 50 and shows the address bar and the toolbar. Settings sets both
        /// rows to 0 and hides the bars. The content then fades in from transparent without being
        /// awaited; a Text that matches no case skips the layout change but still fades.
        /// </summary>
        void listViewMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            IsPresented = false;

            switch ((e.SelectedItem as ListViewMenuItem).Text)
            {
                case "Sftp":
                    // Height is changed together with visibility, so a hidden bar leaves no empty
                    // band.
                    gridMain.RowDefinitions[0].Height = 50;
                    gridMain.RowDefinitions[2].Height = 50;
                    gridAddress.IsVisible = true;
                    gridToolBar.IsVisible = true;
                    contentPage.Title = "Sftp";
                    frameContent.Content = sftpView;
                    break;
                case "Settings":
                    gridMain.RowDefinitions[0].Height = 0;
                    gridMain.RowDefinitions[2].Height = 0;
                    gridAddress.IsVisible = false;
                    gridToolBar.IsVisible = false;
                    contentPage.Title = "Settings";
                    frameContent.Content = settingsView;
                    break;
            }

            frameContent.Opacity = 0;
            frameContent.FadeTo(1);
        }

        /// <summary>
        /// async void because it is an event handler. EnterAsync catches the connection errors it
        /// expects and unlocks the UI itself.
        /// </summary>
        async void entryAddress_Completed(object sender, EventArgs e)
        {
            await EnterAsync().ConfigureAwait(false);
        }

        async void buttonAddress_Clicked(object sender, EventArgs e)
        {
            await EnterAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Opens a tapped folder, but only outside selection mode; in selection mode a tap selects
        /// the row instead. A null SelectedItem, as on deselection, is ignored. The row is looked
        /// up again in Items to get the list's own FileSystemItem, and files do nothing.
        /// </summary>
        async void fileSystemView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sftpView.FileSystemView.SelectedItem == null)
                return;
            if (sftpView.FileSystemView.IsSelectItemsEnable)
                return;
            var item = sftpView.FileSystemView.Items[sftpView.FileSystemView.Items.IndexOf(sftpView.FileSystemView.SelectedItem)];
            if (item.Type == FileSystemItem.ItemType.Folder)
                await NavigateAsync(item.FullName).ConfigureAwait(false);
        }

        /// <summary>
        /// Goes up one level from Path. Nothing happens at the root or while CanNavigate is false.
        /// </summary>
        async void appBarButtonBack_Clicked(object sender, EventArgs e)
        {
            if (sftpClientMetadata.CanNavigate && !sftpClientMetadata.IsRootPath)
                await NavigateAsync(NetworkResource.BackPath(sftpClientMetadata.Path)).ConfigureAwait(false);
        }

        /// <summary>
        /// Reconnects through EnterAsync from the entry text, which UpdateAddressAsync keeps equal
        /// to the current folder, and keeps the old rows until the new listing replaces them.
        /// </summary>
        async void appBarButtonRefresh_Clicked(object sender, EventArgs e)
        {
            if (sftpClientMetadata.CanNavigate)
                await EnterAsync(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes the stored login without reconnecting, so the new credential takes effect on the
        /// next EnterAsync. A FormatException is shown as an invalid-credential alert and an
        /// UnauthorizedAccessException as a file-access alert, and the UI is unlocked either way.
        /// </summary>
        async void appBarButtonLogin_Clicked(object sender, EventArgs e)
        {
            try
            {
                await LockUIAsync().ConfigureAwait(false);
                (LoginPage.ButtonType result, var newCredential) = await ViewLoginPageAsync().ConfigureAwait(false);
                if (result == LoginPage.ButtonType.Ok)
                    credential = newCredential;
            }
            catch(FormatException)
            {
                await ViewMessageDialogAsync(resources.CredentialInvalidFormat).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException)
            {
                await ViewMessageDialogAsync(resources.CredentialFileAccessDenied).ConfigureAwait(false);
            }
            finally
            {
                await UnlockUIAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Toggles selection mode, and with it Select All, Copy, Cut, Delete and Download, by
        /// flipping each one. They stay in step because UnlockUIAsync and the Copy and Cut handlers
        /// turn them all off together when they leave selection mode.
        /// </summary>
        void appBarButtonSelect_Clicked(object sender, EventArgs e)
        {
            if (sftpClientMetadata.CanNavigate && sftpClient.IsConnected)
            {
                sftpView.FileSystemView.IsSelectItemsEnable = !sftpView.FileSystemView.IsSelectItemsEnable;
                appBarButtonSelectAll.IsEnabled = !appBarButtonSelectAll.IsEnabled;
                toolBarButtonCopy.IsEnabled = !toolBarButtonCopy.IsEnabled;
                toolBarButtonCut.IsEnabled = !toolBarButtonCut.IsEnabled;
                toolBarButtonDelete.IsEnabled = !toolBarButtonDelete.IsEnabled;
                toolBarButtonDownload.IsEnabled = !toolBarButtonDownload.IsEnabled;
            }
        }

        /// <summary>
        /// Selects every row in the view, for the Copy, Cut, Delete or Download that follows.
        /// </summary>
        void appBarButtonSelectAll_Clicked(object sender, EventArgs e)
        {
            if (sftpClientMetadata.CanNavigate)
                sftpView.FileSystemView.SelectAll();
        }

        /// <summary>
        /// Asks for a name, joins it to Path, creates the folder on a pool thread, and adds its row
        /// without relisting. The inner try maps server and network errors to the message view, and
        /// a cancel there disconnects the client. The outer try catches errors raised before the
        /// lock: a FormatException is shown as NameInvalidFormat, and an OperationCanceledException
        /// ends silently.
        /// </summary>
        async void toolBarButtonCreateFolder_Clicked(object sender, EventArgs e)
        {
            try
            {
                var response = await ViewCreateFolderPageAsync().ConfigureAwait(false);
                if (response.result != CreateFolderPage.ButtonType.Ok)
                    return;
                var path = NetworkResource.GetFullPath(sftpClientMetadata.Path, response.folderName);
                await LockUIAsync().ConfigureAwait(false);
                await ViewLoadingAsync().ConfigureAwait(false);
                await LockUILoadingAsync().ConfigureAwait(false);
                try
                {
                    await OnMainThreadAsync(() => loadingView.ProcessingText = path).ConfigureAwait(false);
                    await Task.Run(() => sftpClient.CreateDirectory(path)).ConfigureAwait(false);
                    // The folder is added to the list only once the server has made it.
                    await OnMainThreadAsync(() =>
                    {
                        var renameCommand = new MenuItem();
                        renameCommand.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        renameCommand.Text = "Rename";
                        renameCommand.Clicked += menuItemRename_Clicked;
                        var item = FileSystemItem.Folder(path);
                        item.ContextMenuItems.Add(renameCommand);
                        sftpView.FileSystemView.Items.Add(item);
                    }).ConfigureAwait(false);
                    // On success Cancel is re-enabled, navigationPage is shown again, and the file
                    // view replaces the loading view. The finally block then clears the loading
                    // lines and unlocks the UI.
                    await UnlockUICancelAsync().ConfigureAwait(false);
                    await ViewPageAsync(navigationPage).ConfigureAwait(false);
                    await OnMainThreadAsync(() => frameContent.Content = sftpView).ConfigureAwait(false);
                }
                catch (PathTooLongException)
                {
                    await ViewMessageAsync(resources.PathTooLong).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    await ViewMessageAsync(resources.ConnectionLost).ConfigureAwait(false);
                }
                catch (SshConnectionException ex)
                {
                    await ViewMessageAsync(ex.Message).ConfigureAwait(false);
                }
                catch (SocketException)
                {
                    await ViewMessageAsync(resources.ConnectionLost).ConfigureAwait(false);
                }
                catch (SftpPermissionDeniedException)
                {
                    await ViewMessageAsync(resources.AccessDenied).ConfigureAwait(false);
                }
                catch (SftpPathNotFoundException)
                {
                    await ViewMessageAsync(resources.PathNotFound).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Closes the session, so UnlockUIAsync then leaves the connection-bound
                    // buttons off until EnterAsync reconnects.
                    await Task.Run(() => sftpClient.Disconnect()).ConfigureAwait(false);
                    await ViewMessageAsync(resources.ConnectionCancelled).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await ViewMessageAsync(ex.Message).ConfigureAwait(false);
                }
                finally
                {
                    await UnlockUILoadingAsync().ConfigureAwait(false);
                    await UnlockUIAsync().ConfigureAwait(false);
                }
            }
            catch (FormatException)
            {
                await ViewMessageDialogAsync(resources.NameInvalidFormat).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Copies the selected rows into sourceItems, leaves selection mode and arms Paste with
        /// IsCopy true. Nothing reaches the server until Paste runs. A later Copy or Cut replaces
        /// this clipboard, and an empty selection changes nothing.
        /// </summary>
        void toolBarButtonCopy_Clicked(object sender, EventArgs e)
        {
            if (sftpClientMetadata.CanNavigate)
            {
                var selectedItems = sftpView.FileSystemView.SelectedItems;
                if (selectedItems?.Count > 0)
                {
                    sourceItems.Clear();
                    foreach (var item in selectedItems)
                        sourceItems.Add(item);
                    sftpView.FileSystemView.IsSelectItemsEnable = false;
                    appBarButtonSelectAll.IsEnabled = false;                   
                    toolBarButtonPaste.IsEnabled = true;
                    toolBarButtonCopy.IsEnabled = false;
                    toolBarButtonCut.IsEnabled = false;
                    toolBarButtonDelete.IsEnabled = false;
                    sftpClientMetadata.IsCopy = true;
                }
            }
        }

        /// <summary>
        /// Same as Copy but sets IsCopy false, so Paste moves the items instead of copying them.
        /// </summary>
        void toolBarButtonCut_Clicked(object sender, EventArgs e)
        {
            if (sftpClientMetadata.CanNavigate)
            {
                var selectedItems = sftpView.FileSystemView.SelectedItems;
                if (selectedItems?.Count > 0)
                {
                    sourceItems.Clear();
                    foreach (var item in selectedItems)
                        sourceItems.Add(item);
                    sftpView.FileSystemView.IsSelectItemsEnable = false;
                    appBarButtonSelectAll.IsEnabled = false;
                    toolBarButtonPaste.IsEnabled = true;
                    toolBarButtonCopy.IsEnabled = false;
                    toolBarButtonCut.IsEnabled = false;
                    toolBarButtonDelete.IsEnabled = false;
                    sftpClientMetadata.IsCopy = false;
                }
            }
        }

        /// <summary>
        /// Copies or moves each clipboard item into Path, one at a time with the shared token, then
        /// relists. The first failure stops the loop, and items already handled stay where they
        /// ended up. In finally, ResetUIAsync runs after UnlockUIAsync on purpose: unlocking would
        /// otherwise enable Paste again from the saved state, so Paste always ends disabled.
        /// </summary>
        async void toolBarButtonPaste_Clicked(object sender, EventArgs e)
        {
            try
            {
                await LockUIAsync().ConfigureAwait(false);
                await ViewLoadingAsync().ConfigureAwait(false);
                // No extra line and no progress line; only the item in progress and Cancel are
                // shown.
                await LockUILoadingAsync(false, false).ConfigureAwait(false);
                try
                {
                    foreach (var item in sourceItems)
                    {
                        if (sftpClientMetadata.IsCopy == true)
                            await OnMainThreadAsync(() => loadingView.ProcessingText = "Copying: " + item.FullName).ConfigureAwait(false);
                        else
                            await OnMainThreadAsync(() => loadingView.ProcessingText = "Moving: " + item.FullName).ConfigureAwait(false);
                        // Every item lands in the current folder under its own name: a copy keeps
                        // the source, a move renames it.
                        if (sftpClientMetadata.IsCopy == true)
                            await sftpClient.CopyAsync(item.FullName, sftpClientMetadata.Path, cancellationTokenSource.Token).ConfigureAwait(false);
                        else
                            await sftpClient.MoveAsync(item, sftpClientMetadata.Path, cancellationTokenSource.Token).ConfigureAwait(false);
                    }
                    // The listing is reloaded, because items arrived in the current folder.
                    await NavigateAsync(sftpClientMetadata.Path).ConfigureAwait(false);
                    await UnlockUIAsync().ConfigureAwait(false);
                }
                catch (NotImplementedException)
                {
                    await ViewMessageDialogAsync(resources.OSFunctionNotEmplemented).ConfigureAwait(false);
                }
                catch (SftpPermissionDeniedException)
                {
                    await ViewMessageAsync(resources.AccessDenied).ConfigureAwait(false);
                }
                catch (SftpPathAlreadyExistsException)
                {
                    await ViewMessageAsync(resources.PathAlreadyExists).ConfigureAwait(false);
                }
                catch (SftpPathNotFoundException)
                {
                    await ViewMessageAsync(resources.PathNotFound).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // A cancel from the token ends up here and is reported with the
                    // lost-connection text.
                    await ViewMessageAsync(resources.ConnectionLost).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
                }
                finally
                {
                    await UnlockUILoadingAsync().ConfigureAwait(false);
                    await UnlockUIAsync().ConfigureAwait(false);
                    await ResetUIAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes each selected row on the server, one call per item with the shared token, then
        /// relists. A failure stops the loop, and earlier deletions are not undone. An empty
        /// selection returns before anything is locked.
        /// </summary>
        async void toolBarButtonDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                var selectedItems = sftpView.FileSystemView.SelectedItems;
                if (selectedItems?.Count <= 0)
                    return;
                await LockUIAsync().ConfigureAwait(false);
                await ViewLoadingAsync().ConfigureAwait(false);
                await LockUILoadingAsync().ConfigureAwait(false);
                try
                {
                    foreach (var item in selectedItems)
                    {
                        await OnMainThreadAsync(() => loadingView.ProcessingText = "Deleting: " + item.FullName).ConfigureAwait(false);
                        await sftpClient.DeleteAsync(item.FullName, cancellationTokenSource.Token).ConfigureAwait(false);
                    }
                    await NavigateAsync(sftpClientMetadata.Path).ConfigureAwait(false);
                }
                catch (NotImplementedException)
                {
                    await ViewMessageDialogAsync(resources.OSFunctionNotEmplemented).ConfigureAwait(false);
                }
                catch (SftpPermissionDeniedException)
                {
                    await ViewMessageAsync(resources.AccessDenied).ConfigureAwait(false);
                }
                catch (SftpPathNotFoundException)
                {
                    await ViewMessageAsync(resources.PathNotFound).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    await ViewMessageAsync(resources.ConnectionLost).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
                }
                finally
                {
                    await UnlockUILoadingAsync().ConfigureAwait(false);
                    await UnlockUIAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asks for a local folder first, then downloads each selected remote item into it. An
        /// InvalidOperationException, thrown when nothing is selected or the pick is not a folder,
        /// is swallowed by the outer catch, so that case ends silently before any lock. No relist
        /// follows success, because the remote folder has not changed; the file view is simply put
        /// back.
        /// </summary>
        async void toolBarButtonDownload_Clicked(object sender, EventArgs e)
        {
            try
            {
                var response = await ViewOpenFolderPageAsync().ConfigureAwait(false);
                if (response == null)
                    return;
                var selectedItems = sftpView.FileSystemView.SelectedItems;

                if (selectedItems?.Count <= 0 || response.Type != FileSystemItem.ItemType.Folder)
                    throw new InvalidOperationException();
                var localPath = response.FullName;

                await LockUIAsync().ConfigureAwait(false);
                await ViewLoadingAsync().ConfigureAwait(false);
                // The extra line is on and the progress line off. loadingView is also handed to
                // DownloadAsync.
                await LockUILoadingAsync(true, false).ConfigureAwait(false);
                try
                {
                    foreach (var item in selectedItems)
                    {
                        await OnMainThreadAsync(() => loadingView.ProcessingText = "Download: " + item.FullName).ConfigureAwait(false);
                        // This call takes the token before the view, while the file upload below
                        // takes the view before the token, so the argument order differs per call.
                        await sftpClient.DownloadAsync(item.FullName, localPath, cancellationTokenSource.Token, loadingView).ConfigureAwait(false);
                    }
                    await OnMainThreadAsync(() => frameContent.Content = sftpView).ConfigureAwait(false);
                }
                catch (NotImplementedException)
                {
                    await ViewMessageDialogAsync(resources.OSFunctionNotEmplemented).ConfigureAwait(false);
                }
                catch (FileAlreadyExistsException ex)
                {
                    await ViewMessageAsync(String.Format(resources.FileAlreadyExists, ex.Message)).ConfigureAwait(false);
                }
                catch (FileMovedException ex)
                {
                    await ViewMessageAsync(String.Format(resources.FileMoved, ex.Message)).ConfigureAwait(false);
                }
                catch (SftpPermissionDeniedException)
                {
                    await ViewMessageAsync(resources.AccessDenied).ConfigureAwait(false);
                }
                catch (SftpPathNotFoundException)
                {
                    await ViewMessageAsync(resources.PathNotFound).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    await ViewMessageAsync(resources.ConnectionLost).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await ViewMessageAsync(ex.Message).ConfigureAwait(false);
                }
                finally
                {
                    await UnlockUILoadingAsync().ConfigureAwait(false);
                    await UnlockUIAsync().ConfigureAwait(false);
                    await ViewPageAsync(navigationPage).ConfigureAwait(false);
                }
            }
            catch (FormatException)
            {
                await ViewMessageDialogAsync(resources.NameInvalidFormat).ConfigureAwait(false);
            }
            catch (InvalidOperationException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Picks local files and uploads each one to Path plus a slash plus the name GetName
        /// returns, then relists. With Path /data and the name a.txt, the remote path is
        /// /data/a.txt. A null result means the picker was cancelled.
        /// </summary>
        async void toolBarButtonUpload_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                var selectedItems = await ViewOpenFilePageAsync().ConfigureAwait(false);
                if (selectedItems == null)
                    return;
                if (selectedItems?.Count <= 0)
                    return;

                await LockUIAsync().ConfigureAwait(false);
                await ViewLoadingAsync().ConfigureAwait(false);
                await LockUILoadingAsync(true, false).ConfigureAwait(false);
                try
                {
                    foreach (var file in selectedItems)
                    {
                        await OnMainThreadAsync(() => loadingView.ProcessingText = "Upload: " + file.FullName).ConfigureAwait(false);
                        var localPath = file.FullName;
                        // Joined by hand with a slash, not through GetFullPath as create-folder
                        // does.
                        var remotePath = sftpClientMetadata.Path + "/" + NetworkResource.GetName(localPath);
                        // Uses the shared token, so Cancel reaches each upload.
                        await sftpClient.UploadAsync(remotePath, localPath, loadingView, cancellationTokenSource.Token).ConfigureAwait(false);
                    }
                    await NavigateAsync(sftpClientMetadata.Path).ConfigureAwait(false);
                }
                catch (NotImplementedException)
                {
                    await ViewMessageDialogAsync(resources.OSFunctionNotEmplemented).ConfigureAwait(false);
                }
                catch (FileAlreadyExistsException ex)
                {
                    await ViewMessageAsync(String.Format(resources.FileAlreadyExists, ex.Message)).ConfigureAwait(false);
                }
                catch (FileMovedException ex)
                {
                    await ViewMessageAsync(String.Format(resources.FileMoved, ex.Message)).ConfigureAwait(false);
                }
                catch (SftpPermissionDeniedException)
                {
                    await ViewMessageAsync(resources.AccessDenied).ConfigureAwait(false);
                }
                catch (SftpPathNotFoundException)
                {
                    await ViewMessageAsync(resources.PathNotFound).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    await ViewMessageAsync(resources.ConnectionLost).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await ViewMessageAsync(ex.Message).ConfigureAwait(false);
                }
                finally
                {
                    await UnlockUILoadingAsync().ConfigureAwait(false);
                    await UnlockUIAsync().ConfigureAwait(false);
                    await ViewPageAsync(navigationPage).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uploads a whole local folder into Path with one call, then relists. A pick that is not a
        /// folder throws InvalidOperationException, which the outer catch swallows, so that case
        /// ends silently.
        /// </summary>
        async void toolBarButtonUploadFolder_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                var folder = await ViewOpenFolderPageAsync().ConfigureAwait(false);
                if (folder == null)
                    return;
                if (folder.Type != FileSystemItem.ItemType.Folder)
                    throw new InvalidOperationException();

                await LockUIAsync().ConfigureAwait(false);
                await ViewLoadingAsync().ConfigureAwait(false);
                // The loading lines are set up by hand instead of through LockUILoadingAsync.
                // Cancel stays hidden and no new token source is made.
                await OnMainThreadAsync(() =>
                {
                    loadingView.ProcessingText = "Upload: " + folder.FullName;
                    loadingView.ProcessingExtraText = String.Empty;
                    loadingView.IsProcessingExtraTextVisible = true;
                }).ConfigureAwait(false);
                try
                {
                    // Passes CancellationToken.None, so nothing the user does stops this upload
                    // once it has started.
                    await sftpClient.UploadAsync(sftpClientMetadata.Path, folder.FullName, CancellationToken.None, loadingView).ConfigureAwait(false);
                    await NavigateAsync(sftpClientMetadata.Path).ConfigureAwait(false);
                }
                catch (NotImplementedException)
                {
                    await ViewMessageDialogAsync(resources.OSFunctionNotEmplemented).ConfigureAwait(false);
                }
                catch (FileAlreadyExistsException ex)
                {
                    await ViewMessageAsync(String.Format(resources.FileAlreadyExists, ex.Message)).ConfigureAwait(false);
                }
                catch (FileMovedException ex)
                {
                    await ViewMessageAsync(String.Format(resources.FileMoved, ex.Message)).ConfigureAwait(false);
                }
                catch (SftpPermissionDeniedException)
                {
                    await ViewMessageAsync(resources.AccessDenied).ConfigureAwait(false);
                }
                catch (SftpPathNotFoundException)
                {
                    await ViewMessageAsync(resources.PathNotFound).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    await ViewMessageAsync(resources.ConnectionLost).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await ViewMessageAsync(ex.Message).ConfigureAwait(false);
                }
                finally
                {
                    await UnlockUILoadingAsync().ConfigureAwait(false);
                    await UnlockUIAsync().ConfigureAwait(false);
                    await ViewPageAsync(navigationPage).ConfigureAwait(false);
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Renames the row whose context item was tapped, using the name typed on the rename page,
        /// then relists. Errors raised before the lock, such as a FormatException, become alerts.
        /// Server and network errors go to the message view, and a cancel closes the session.
        /// </summary>
        async void menuItemRename_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The rename item carries its bound FileSystemItem as the command parameter.
                var item = (sender as MenuItem).CommandParameter as FileSystemItem;
                (RenamePage.ButtonType result, string newName) = await ViewRenamePageAsync().ConfigureAwait(false);
                // Any button other than Ok returns before the UI is locked or the server is
                // called.
                if (result != RenamePage.ButtonType.Ok)
                    return;                
                await LockUIAsync().ConfigureAwait(false);
                await ViewLoadingAsync().ConfigureAwait(false);
                try
                {
                    // The item stays in its folder and only its name changes.
                    await OnMainThreadAsync(() => loadingView.ProcessingText = item.FullName).ConfigureAwait(false);
                    // Passes the whole item, not only its path, along with the new name.
                    await sftpClient.RenameAsync(item, newName).ConfigureAwait(false);
                    await NavigateAsync(sftpClientMetadata.Path).ConfigureAwait(false);
                }
                catch (SftpPathNotFoundException)
                {
                    await ViewMessageAsync(resources.PathNotFound).ConfigureAwait(false);
                }
                catch (SftpPathAlreadyExistsException)
                {
                    await ViewMessageAsync(resources.PathAlreadyExists).ConfigureAwait(false);
                }
                catch (SftpPermissionDeniedException)
                {
                    await ViewMessageAsync(resources.AccessDenied).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    await ViewMessageAsync(resources.ConnectionLost).ConfigureAwait(false);
                }
                catch (SshConnectionException ex)
                {
                    await ViewMessageAsync(ex.Message).ConfigureAwait(false);
                }
                catch (SocketException ex)
                {
                    await ViewConnectErrorAsync((SocketError)ex.ErrorCode).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    await Task.Run(() => sftpClient.Disconnect()).ConfigureAwait(false);
                    await ViewMessageAsync(resources.ConnectionCancelled).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await ViewMessageAsync(ex.Message).ConfigureAwait(false);
                }
                finally
                {
                    await UnlockUILoadingAsync().ConfigureAwait(false);
                    await UnlockUIAsync().ConfigureAwait(false);
                }
            }
            catch (FormatException)
            {
                await ViewMessageDialogAsync(resources.NameInvalidFormat).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await ViewMessageDialogAsync(ex.Message).ConfigureAwait(false);
            }
        }

    }
}
