/*
 * Tests drive the JovialClipboard tray form by reading its private fields (trayMenu, miClipsMenu,
 * notifyIcon, arrClips) through reflection and clicking its menu items with PerformClick, then
 * checking menu text, tooltips, the clipboard and exported files. Small helpers fetch a field,
 * find a top-level menu item by the start of its text, list the stored clip texts, and add a clip
 * by setting the clipboard before clicking Add Clip. Clicks that open a modal box would block the
 * test, so a WinForms Timer, whose ticks the box's own message loop still delivers, finds the box
 * and closes it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace JovialClipboard.Tests
{
    /// <summary>
    /// One test for each thing the tray menu does, each through the form as Main builds it and
    /// its tray menu. The clipboard and the forms are shared, so all tests stay in this one class
    /// and run one at a time.
    /// </summary>
    public class JovialClipboardTests
    {
        /// <summary>
        /// Reads a non-public instance field by name; if the field is renamed, GetField returns
        /// null and the call throws instead of returning a value.
        /// </summary>
        private static T Field<T>(JovialClipboard form, string name)
        {
            return (T)typeof(JovialClipboard).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static ToolStripItem MenuItem(JovialClipboard form, string text)
        {
            // Matches on the start of the text because the Clips item carries a count, as in
            // "Clips (2)"; First throws when no item matches.
            return Field<ContextMenuStrip>(form, "trayMenu").Items.Cast<ToolStripItem>().First(i => i.Text.StartsWith(text));
        }

        private static string[] ClipTexts(JovialClipboard form)
        {
            // Clip text is read from each item's ToolTipText, since the item's Text holds a
            // timestamp, as the Add Clip test checks.
            return Field<ToolStripMenuItem>(form, "miClipsMenu").DropDownItems.Cast<ToolStripItem>().Select(i => i.ToolTipText).ToArray();
        }

        private static void AddClip(JovialClipboard form, string text)
        {
            Clipboard.SetText(text);
            MenuItem(form, "Add Clip").PerformClick();
        }

        /// <summary>
        /// Clicks an item that opens a modal message box, closes the box from a Timer and returns
        /// its caption.
        /// </summary>
        private static string ClickAndCloseMessageBox(ToolStripItem item)
        {
            string caption = null;
            // The tick runs on this thread while PerformClick is blocked inside the modal box's
            // message loop, polling every 200 ms.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                // Ticks that fire before the box appears find no modal form and leave the timer
                // running.
                if (box != null)
                {
                    timer.Stop();
                    caption = box.Text;
                    box.Close();
                }
            };
            timer.Start();
            item.PerformClick();
            // If no modal box ever opened, caption is still null when returned.
            timer.Dispose();
            return caption;
        }

        [Fact]
        public void MainShowsTheTrayMenuAndReturnsOnExit()
        {
            JovialClipboard form = null;
            string[] items = null;
            string hoverText = null;
            // Main runs its own message loop and only returns after Exit, so the form is inspected
            // and closed from inside that loop by this tick.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Stopped first so the inspection and Exit happen on one tick only.
                timer.Stop();
                // Under Mono, a paint still pending for the form when Exit disposes it repeats
                // forever, so it is let through first, as it is long before a user can click.
                Application.DoEvents();
                form = Application.OpenForms.OfType<JovialClipboard>().Single();
                items = Field<ContextMenuStrip>(form, "trayMenu").Items.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text).ToArray();
                hoverText = Field<NotifyIcon>(form, "notifyIcon").Text;
                MenuItem(form, "Exit").PerformClick();
            };
            timer.Start();

            JovialClipboard.Main();
            // Mono leaves the quit that Exit posts in this thread's queue, where it would end the
            // next test's message box.
            Application.DoEvents();

            timer.Dispose();
            Assert.Equal(new[] { "Add Clip", "-", "Clips", "Export Clips", "-", "About", "Exit" }, items);
            Assert.Equal(Constants.APP_TITLE, hoverText);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void AddClipStoresTheClipboardTextUpToTwentyClips()
        {
            using (JovialClipboard form = new JovialClipboard())
            {
                AddClip(form, "one");
                AddClip(form, "two");
                // With the clipboard empty, Add Clip stores nothing, so the count stays at 2.
                Clipboard.Clear();
                MenuItem(form, "Add Clip").PerformClick();

                ToolStripMenuItem clips = Field<ToolStripMenuItem>(form, "miClipsMenu");
                Assert.Equal("Clips (2)", clips.Text);
                Assert.Equal(new[] { "one", "two" }, ClipTexts(form));
                Assert.All(clips.DropDownItems.Cast<ToolStripItem>(), i => Assert.Matches(@"^\d{8}-\d{6}$", i.Text));
                Assert.Equal(Constants.APP_TITLE + " (2 clips)", Field<NotifyIcon>(form, "notifyIcon").Text);

                // Nineteen more attempts bring the total to 21, one past the limit, so the list
                // must stop at 20.
                for (int i = 3; i <= 21; i++)
                {
                    AddClip(form, "clip " + i);
                }
                Assert.Equal("Clips (20)", clips.Text);
                Assert.Equal(20, Field<ArrayList>(form, "arrClips").Count);
            }
        }

        [Fact]
        public void ClickingAClipPutsItsTextBackOnTheClipboard()
        {
            using (JovialClipboard form = new JovialClipboard())
            {
                AddClip(form, "kept text");
                // Overwriting the clipboard shows that the later click, not the earlier add, is
                // what puts the text back.
                Clipboard.SetText("something else");

                Field<ToolStripMenuItem>(form, "miClipsMenu").DropDownItems[0].PerformClick();

                Assert.Equal("kept text", Clipboard.GetText());
            }
        }

        [Fact]
        public void DeleteKeyRemovesTheSelectedClipEvenWhenTimestampsMatch()
        {
            using (JovialClipboard form = new JovialClipboard())
            {
                ToolStripMenuItem clips = Field<ToolStripMenuItem>(form, "miClipsMenu");
                // OnKeyDown is protected, so it is called through reflection to send a Delete key
                // straight to the clips drop-down.
                MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                object[] delete = { new KeyEventArgs(Keys.Delete) };
                // Start early in a second, so that both clips get the same timestamp.
                while (DateTime.Now.Millisecond > 500)
                {
                    Thread.Sleep(10);
                }
                AddClip(form, "A");
                AddClip(form, "B");
                // Both items now show the same timestamp, so deletion must go by the selected item
                // and not by its text.
                Assert.Equal(clips.DropDownItems[0].Text, clips.DropDownItems[1].Text);

                // With no item selected, Delete removes nothing and both clips remain.
                onKeyDown.Invoke(clips.DropDown, delete);
                Assert.Equal(new[] { "A", "B" }, ClipTexts(form));

                // Selecting the second item must remove "B" even though its text equals that of
                // "A".
                clips.DropDownItems[1].Select();
                onKeyDown.Invoke(clips.DropDown, delete);
                Assert.Equal("Clips (1)", clips.Text);
                Assert.Equal(new[] { "A" }, ClipTexts(form));

                // A clip added after a delete goes to the end of the list.
                AddClip(form, "C");
                Assert.Equal(new[] { "A", "C" }, ClipTexts(form));
            }
        }

        [Fact]
        public void ExportWritesEachClipToATextFile()
        {
            // Export writes into the current directory, so a fresh temporary folder is made
            // current to keep its files apart.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string previous = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            try
            {
                using (JovialClipboard form = new JovialClipboard())
                {
                    // With no clips, Export still shows its box but creates no file.
                    Assert.Equal("Export Clips", ClickAndCloseMessageBox(MenuItem(form, "Export Clips")));
                    Assert.Empty(Directory.GetFiles(folder));

                    AddClip(form, "first");
                    AddClip(form, "second");
                    Assert.Equal("Export Clips", ClickAndCloseMessageBox(MenuItem(form, "Export Clips")));

                    string file = Directory.GetFiles(folder).Single();
                    Assert.Matches(@"clips-\d{8}-\d{6}\.txt$", file);
                    ToolStripItemCollection items = Field<ToolStripMenuItem>(form, "miClipsMenu").DropDownItems;
                    string stars = new string('*', 40);
                    // Each clip is written as its bracketed timestamp, its text, a line of 40
                    // stars and a blank line, and the file ends with one more newline; for "first"
                    // that gives "[20240101-120000]\nfirst\n****…\n\n".
                    string expected = "[" + items[0].Text + "]\nfirst\n" + stars + "\n\n[" + items[1].Text + "]\nsecond\n" + stars + "\n\n\n";
                    // Line endings are normalised so the comparison holds whatever
                    // Environment.NewLine is.
                    Assert.Equal(expected, File.ReadAllText(file).Replace(Environment.NewLine, "\n"));
                }
            }
            finally
            {
                // The old directory is restored before the delete, since the folder can't be
                // removed while it is still the current directory on Windows.
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AboutShowsTheAboutBox()
        {
            using (JovialClipboard form = new JovialClipboard())
            {
                Assert.Equal("About Jovial Clipboard", ClickAndCloseMessageBox(MenuItem(form, "About")));
            }
        }

        [Fact]
        public void ClickingTheTrayIconOpensTheTrayMenu()
        {
            using (JovialClipboard form = new JovialClipboard())
            {
                NotifyIcon icon = Field<NotifyIcon>(form, "notifyIcon");
                ContextMenuStrip menu = Field<ContextMenuStrip>(form, "trayMenu");

                // NotifyIcon's OnClick is not public, so it is invoked through reflection to act
                // like a click on the tray icon.
                typeof(NotifyIcon).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(icon, new object[] { EventArgs.Empty });

                Assert.True(menu.Visible);
                // The menu is closed so it does not stay open into the next test.
                menu.Close();
            }
        }
    }
}
