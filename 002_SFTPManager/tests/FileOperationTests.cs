/*
 * Drives each file operation end to end against the SFTP server and the session's storage folder.
 * Each test then checks both the real file system and the listing on screen. The operations are:
 * creating a folder, copy or cut then paste, delete, rename (including a double tap on OK and a
 * name clash), downloading and uploading files and folders, and cancelling a long download.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace SFTPManager.Tests
{
    public class FileOperationTests
    {
        [Fact]
        public void CreateFolderMakesItInTheCurrentFolder()
        {
            using var app = new AppSession();
            app.Open();

            // The button opens the folder name page; entering a name there creates the folder.
            Assert.Contains("entryFolderName", app.Do("toolBarButtonCreateFolder"));
            var screen = app.Do("entryFolderName made");

            Assert.True(Directory.Exists(Path.Combine(app.Remote, "made")));
            // made is the first and only row, since the session folder starts empty.
            Assert.Contains("listView:\n  - made\n", screen);
        }

        [Theory]
        [InlineData("toolBarButtonCopy", true)]
        [InlineData("toolBarButtonCut", false)]
        public void PasteCopiesOrMovesFilesAndWholeFolders(string button, bool isCopy)
        {
            using var app = new AppSession();
            AppSession.Make(app.Remote, "a.txt", "d/", "d/e/", "d/e/f.txt", "to/");
            app.Open();

            // a.txt and d are selected and taken by the button, then to is opened so that the
            // paste lands inside it.
            app.Do("appBarButtonSelect", "listView a.txt", "listView d", button, "listView to");
            var screen = app.Do("toolBarButtonPaste");

            // The listing shown is of to, which now holds the pasted d and a.txt.
            Assert.Contains("listView:\n  - d\n  - a.txt 5\n", screen);
            Assert.Equal("f.txt", File.ReadAllText(Path.Combine(app.Remote, "to/d/e/f.txt")));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(app.Remote, "to/a.txt")));
            Assert.Equal(isCopy, File.Exists(Path.Combine(app.Remote, "d/e/f.txt")));
            Assert.Equal(isCopy, File.Exists(Path.Combine(app.Remote, "a.txt")));
            // Paste turns disabled once it has been used.
            Assert.Contains("toolBarButtonPaste [Paste] (disabled)", screen);
        }

        [Fact]
        public void DeleteRemovesFilesAndWholeFolders()
        {
            using var app = new AppSession();
            AppSession.Make(app.Remote, "a.txt", "d/", "d/e/", "d/e/f.txt", "kept.txt");
            app.Open();

            var screen = app.Do("appBarButtonSelect", "listView a.txt", "listView d", "toolBarButtonDelete");

            // Only kept.txt remains, so d went with its nested folder and file.
            Assert.Equal(new[] { Path.Combine(app.Remote, "kept.txt") }, Directory.GetFileSystemEntries(app.Remote));
            Assert.Contains("listView:\n  - kept.txt 8\n", screen);
        }

        [Fact]
        public void RenameGivesTheNewNameInTheSameFolder()
        {
            using var app = new AppSession();
            AppSession.Make(app.Remote, "old.txt", "d/", "taken.txt");
            app.Open();

            // The row's Rename context action opens the page with entryNewName.
            Assert.Contains("entryNewName", app.Do("listView old.txt Rename"));
            app.Do("entryNewName new.txt", "listView d Rename", "entryNewName e");

            Assert.Equal("old.txt", File.ReadAllText(Path.Combine(app.Remote, "new.txt")));
            Assert.True(Directory.Exists(Path.Combine(app.Remote, "e")));

            // Two quick taps on OK, both before the page is disabled: the first one counts.
            app.Do("listView new.txt Rename");
            var error = Console.Error;
            var errors = new StringWriter();
            // The UI thread writes any exception it catches to Console.Error, so capturing it
            // reveals an error raised by the second click.
            Console.SetError(errors);
            // Runs on the UI thread and blocks until done, so both clicks are sent before any work
            // posted by the first click can disable the page.
            Host.PlatformServices.Current.Invoke(() =>
            {
                var page = ((FlyoutPage)Application.Current.MainPage).Detail;
                page.FindByName<Entry>("entryNewName").Text = "twice.txt";
                var ok = (IButtonController)page.FindByName<Button>("buttonOk");
                ok.SendClicked();
                ok.SendClicked();
            });
            Host.Screen.WaitIdle();
            Console.SetError(error);
            Assert.True(File.Exists(Path.Combine(app.Remote, "twice.txt")));
            Assert.DoesNotContain("InvalidOperationException", errors.ToString());
            // Renaming onto an existing name shows this message.
            Assert.Contains("labelMessage: The path already exists.", app.Do("listView twice.txt Rename", "entryNewName taken.txt"));
        }

        [Fact]
        public void DownloadLandsSelectedFilesAndFoldersInTheChosenLocalFolder()
        {
            using var app = new AppSession();
            AppSession.Make(app.Remote, "a.txt", "d/", "d/e/", "d/e/f.txt");
            Directory.CreateDirectory(Path.Combine(app.Storage, "here"));
            app.Open();

            // The chooser starts in the session's storage folder, which EXTERNAL_STORAGE points
            // to.
            var screen = app.Do("appBarButtonSelect", "appBarButtonSelectAll", "toolBarButtonDownload");
            Assert.Contains("labelDirectory: " + app.Storage, screen);
            // Opening here and pressing Select makes it the target folder.
            app.Do("listView here", "buttonSelect");

            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(app.Storage, "here/a.txt")));
            Assert.Equal("f.txt", File.ReadAllText(Path.Combine(app.Storage, "here/d/e/f.txt")));
        }

        [Fact]
        public void UploadPutsTheChosenFilesInTheCurrentFolder()
        {
            using var app = new AppSession();
            AppSession.Make(app.Storage, "up/", "up/x.txt", "up/y.txt", "up/z.txt");
            app.Open();

            // x.txt and z.txt are picked inside up; y.txt is left out and must not arrive.
            app.Do("toolBarButtonUpload", "listView up", "listView x.txt", "listView z.txt");
            var screen = app.Do("buttonSelect");

            // Sorted because Directory.GetFiles does not fix an order.
            Assert.Equal(new[] { "x.txt", "z.txt" }, Directory.GetFiles(app.Remote).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("listView:\n  - x.txt 5\n  - z.txt 5\n", screen);
        }

        [Fact]
        public void UploadFolderCopiesALocalFolderWithItsSubfolders()
        {
            using var app = new AppSession();
            AppSession.Make(app.Storage, "tree/", "tree/sub/", "tree/sub/deep.txt", "tree/top.txt");
            app.Open();

            app.Do("toolBarButtonUploadFolder", "listView tree");
            var screen = app.Do("buttonSelect");

            Assert.Equal("deep.txt", File.ReadAllText(Path.Combine(app.Remote, "tree/sub/deep.txt")));
            Assert.Equal("top.txt", File.ReadAllText(Path.Combine(app.Remote, "tree/top.txt")));
            // The folder keeps its name and its subfolder tree.
            Assert.Contains("listView:\n  - tree\n", screen);
        }

        [Fact]
        public void CancelStopsARunningDownloadAndTheAppGoesOn()
        {
            using var app = new AppSession();
            // Set to 1 GiB without writing data, so the download runs long enough to be cancelled.
            using (var file = File.Create(Path.Combine(app.Remote, "big.bin")))
                file.SetLength(1L << 30);
            app.Open();
            app.Do("appBarButtonSelect", "listView big.bin", "toolBarButtonDownload");

            // Entered without Do, which would wait for the app to go idle and so for the whole
            // download.
            Host.Screen.Enter("buttonSelect");
            // Waits until a progress percentage shows, so the cancel hits a running transfer.
            var running = app.WaitFor("labelProgress: ");
            Host.Screen.Enter("buttonCancel");
            // Do with no lines enters nothing and returns the current screen.
            var screen = app.Do();

            Assert.Contains("labelProcessing: Download: " + app.Remote + "/big.bin", running);
            Assert.Matches("labelProgress: [0-9]+%", running);
            Assert.Contains("labelMessage: The connection was lost or the operation was cancelled.", screen);
            // FileInfo.Length throws for a missing file, so this also requires a partial file to
            // be left in storage, shorter than the server's copy.
            Assert.True(new FileInfo(Path.Combine(app.Storage, "big.bin")).Length < 1L << 30);
            // Refresh reconnects, and the session folder still lists big.bin, so the app goes on
            // after the cancel.
            Assert.Contains("- big.bin", app.Do("appBarButtonRefresh", "listView " + app.RemoteName));
        }
    }
}
