/*
 * Runs the file list's editing commands (select mode, create folder, rename, permission, copy,
 * cut, paste and delete) end to end against a session opened on the docs folder. Each test checks
 * both what the list shows (Listed) and what the server directory holds (Tree). Judging by the
 * expected trees, docs starts with b.txt, a folder src, a hidden file src/.h and src/sub/c.txt.
 * Each session is opened in a using block, so it is disposed when its test ends, even if an
 * assertion fails.
 */
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace FTP_Manager.Tests
{
    public class ChangeTests
    {
        /// <summary>
        /// These four toolbar items must be enabled while select mode is on and disabled once it is
        /// turned off.
        /// </summary>
        private static readonly string[] SelectionItems = { "toolBarButtonCopy", "toolBarButtonCut", "toolBarButtonDelete", "toolBarButtonDownload" };

        [Fact]
        public void SelectModeTurnsSelectionItemsOnAndOff()
        {
            using (var app = AppSession.Docs())
            {
                app.Select();
                Assert.True(app.Find<Button>("appBarButtonSelectAll").IsEnabled);
                Assert.All(SelectionItems, n => Assert.True(app.Find<ToolbarItem>(n).IsEnabled));
                app.Click("appBarButtonSelectAll");
                // Select all must put every list item into the selection, in the same order.
                Assert.Equal(app.List.Items, app.List.SelectedItems);

                // Clicking the select button a second time leaves select mode, which must also
                // disable these controls and clear the selection.
                app.Click("appBarButtonSelect");
                Assert.False(app.Find<Button>("appBarButtonSelectAll").IsEnabled);
                Assert.All(SelectionItems, n => Assert.False(app.Find<ToolbarItem>(n).IsEnabled));
                Assert.Empty(app.List.SelectedItems);
            }
        }

        [Fact]
        public void CreateFolderInOpenFolder()
        {
            using (var app = AppSession.Docs())
            {
                app.Menu("toolBarButtonCreateFolder");
                // An empty name must leave the navigation page as the detail page, and the final
                // tree shows that no folder was created for it.
                app.Answer("entryFolderName", "");
                Assert.Same(app.Find<NavigationPage>("navigationPage"), app.Page.Detail);

                app.Menu("toolBarButtonCreateFolder");
                // The name src already exists, yet the final tree holds a single src and no alert
                // is raised.
                app.Act(() => app.Answer("entryFolderName", "src"), 2);
                app.Menu("toolBarButtonCreateFolder");
                app.Act(() => app.Answer("entryFolderName", "new"), 2);
                Assert.Contains("new", app.Listed.Split(' '));
                Assert.Equal("b.txt new src src/.h src/sub src/sub/c.txt", AppSession.Tree(Path.Combine(app.Server, "docs")));
                Assert.Empty(app.Activity.Alerts);
            }
        }

        [Fact]
        public void RenameKeepsFileAndFolderInPlace()
        {
            using (var app = AppSession.Docs())
            {
                app.ContextAction("b.txt", "Rename");
                // After the rename dialog is cancelled, b.txt must stay where it is until the
                // second rename below.
                AppSession.Click(app.Page.Detail.FindByName<Button>("buttonCancel"));
                app.ContextAction("b.txt", "Rename");
                app.Act(() => app.Answer("entryNewName", "c.txt"), 2);
                app.ContextAction("src", "Rename");
                app.Act(() => app.Answer("entryNewName", "lib"), 2);
                // The list shows folders before files ("lib c.txt"), while Tree orders entries by
                // path ("c.txt lib").
                Assert.Equal("lib c.txt", app.Listed);
                Assert.Equal("c.txt lib lib/.h lib/sub lib/sub/c.txt", AppSession.Tree(Path.Combine(app.Server, "docs")));
            }
        }

        [Fact]
        public void PermissionChangesModeOrFails()
        {
            using (var app = AppSession.Docs())
            {
                app.ContextAction("b.txt", "Permission");
                // "600" is read as an octal mode, so the file must end up with owner read and
                // write only.
                app.Act(() => app.Answer("entryPermission", "600"), 2);
                Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(Path.Combine(app.Server, "docs", "b.txt")));
                Assert.Empty(app.Activity.Alerts);

                app.ContextAction("b.txt", "Permission");
                // A non-numeric mode must raise exactly one alert with this text.
                app.Act(() => app.Answer("entryPermission", "abc"), 2);
                Assert.Equal(new[] { "Failed to change permission" }, app.Activity.Alerts);
            }
        }

        [Fact]
        public void CopyAndPasteFilesAndFoldersWithHiddenFilesPerSetting()
        {
            using (var app = AppSession.Docs())
            {
                app.Select();
                // Copy with nothing selected must leave paste disabled.
                app.Menu("toolBarButtonCopy");
                Assert.False(app.Find<ToolbarItem>("toolBarButtonPaste").IsEnabled);

                app.Tap("src");
                app.Tap("b.txt");
                app.Menu("toolBarButtonCopy");
                app.Connect("127.0.0.1/dst");
                app.Act(() => app.Menu("toolBarButtonPaste"), 2);
                Assert.Equal("src b.txt", app.Listed);
                // While hidden files are not shown, src/.h is not copied to dst, and docs stays
                // unchanged because this is a copy.
                Assert.Equal("b.txt src src/sub src/sub/c.txt", AppSession.Tree(Path.Combine(app.Server, "dst")));
                Assert.Equal("b.txt src src/.h src/sub src/sub/c.txt", AppSession.Tree(Path.Combine(app.Server, "docs")));

                // With hidden files turned on, pasting the same clipboard again into a new folder
                // also copies src/.h.
                app.Setting<Switch>("switchIsShowHiddenFile").IsToggled = true;
                app.Back();
                app.Menu("toolBarButtonCreateFolder");
                app.Act(() => app.Answer("entryFolderName", "all"), 2);
                app.Act(() => app.Tap("all"));
                app.Act(() => app.Menu("toolBarButtonPaste"), 2);
                Assert.Equal("b.txt src src/.h src/sub src/sub/c.txt", AppSession.Tree(Path.Combine(app.Server, "dst", "all")));
            }
        }

        [Fact]
        public void CutAndPasteMoves()
        {
            using (var app = AppSession.Docs())
            {
                app.Select("src", "b.txt");
                app.Menu("toolBarButtonCut");
                app.Connect("127.0.0.1/dst");
                app.Act(() => app.Menu("toolBarButtonPaste"), 2);
                Assert.Equal("src b.txt", app.Listed);
                Assert.Equal("b.txt src src/.h src/sub src/sub/c.txt", AppSession.Tree(Path.Combine(app.Server, "dst")));
                // After a cut and paste, docs must be empty: Tree returns "" for a folder with no
                // entries.
                Assert.Equal("", AppSession.Tree(Path.Combine(app.Server, "docs")));
            }
        }

        [Fact]
        public void DeleteRemovesFileAndNonEmptyFolder()
        {
            using (var app = AppSession.Docs())
            {
                app.Select("src", "b.txt");
                // src still holds files, so this checks that a non-empty folder can be deleted
                // without raising an alert.
                app.Act(() => app.Menu("toolBarButtonDelete"), 2);
                Assert.Equal("", app.Listed);
                Assert.Equal("", AppSession.Tree(Path.Combine(app.Server, "docs")));
                Assert.Empty(app.Activity.Alerts);
            }
        }
    }
}
