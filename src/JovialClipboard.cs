/*
 * Runs as a system tray icon whose menu copies the current clipboard text into an in-memory list
 * of at most twenty clips. It lists the clips under a Clips submenu, puts a chosen clip back on
 * the clipboard, and exports them to a text file. Each clip is stored as a fifteen-character
 * timestamp followed by its text. The add handler rebuilds the submenu from that list, so submenu
 * positions match list positions, and the Delete key handler removes from both in step. Exporting
 * reads the submenu items rather than the list. The form itself is kept hidden, and the remaining
 * helpers work on files under the current directory.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Text;
using JovialClipboard.Properties;
using System.Xml;
using System.Resources;

namespace JovialClipboard
{
    public class JovialClipboard : Form
    {
        /**
         * Maximum number of clips to save. The maximum depends on the
         * total number of bitmap icons available on the resource file.
         */
        private const int MAX_NO_OF_CLIPS = 20;

        /**
         * This notify icon object will be the one to reside in the System 
         * Tray.
         * 
         * @see https://msdn.microsoft.com/en-my/library/system.windows.forms.notifyicon(v=vs.71).aspx
         */
        private NotifyIcon notifyIcon;
        /**
         * This context menu will be the one to pop up to show all of the commands when the right button of the mouse
         * is pressed on top of the Jovial Clipboard tray icon.
         * 
         * @see https://msdn.microsoft.com/en-my/library/system.windows.forms.contextmenustrip(v=vs.110).aspx
         */
        private readonly ContextMenuStrip trayMenu;
        /// <summary>
        /// Each entry is the 15-character yyyyMMdd-HHmmss timestamp immediately followed by the
        /// clipboard text, kept in the same order as the Clips submenu items.
        /// </summary>
        private System.Collections.ArrayList arrClips = new System.Collections.ArrayList();
        /**
         * This is the menu item that will show the total number of clips in parenthesis.
         * It is declared here so that the value (of this number) can be changed within certain
         * handling methods.
         */
        private ToolStripMenuItem miClipsMenu;

        /// <summary>
        /// Builds the tray menu in this order: Add Clip, a separator, the Clips submenu, Export
        /// Clips, a separator, About and Exit; it then shows the tray icon, and a left or right
        /// click on the icon opens this same menu.
        /// </summary>
        public JovialClipboard()
        {
            trayMenu = new ContextMenuStrip();

            ToolStripMenuItem miAddClip = new ToolStripMenuItem("Add Clip", Resources.ResourceManager.GetObject("clipboard_add_icon") as Image, actionAddNewClipboardContent);
            trayMenu.Items.Add(miAddClip);
            trayMenu.Items.Add("-");

            miClipsMenu = new ToolStripMenuItem("Clips");
            // Hook delete keydown
            miClipsMenu.DropDown.KeyDown += new KeyEventHandler((s, e) =>
                {
                    if (e.KeyCode == Keys.Delete)
                    {
                        ToolStripItemCollection items =
                        ((ToolStripDropDown)s).Items;
                        // Every item here is a ToolStripMenuItem, since the add handler only adds
                        // those, so the cast in this foreach holds.
                        foreach (ToolStripMenuItem menuitem in items)
                        {
                            if (menuitem.Selected)
                            {
                                // The menu is rebuilt from arrClips in order, so the item's
                                // position is its clip's position.
                                arrClips.RemoveAt(items.IndexOf(menuitem));
                                items.Remove(menuitem);
                                miClipsMenu.Text = "Clips (" + arrClips.Count + ")";
                                // The loop stops at the first selected item because going on would
                                // enumerate a collection that has just been changed, which throws.
                                break;
                            }
                        }
                    }
                });
            trayMenu.Items.Add(miClipsMenu);

            ToolStripMenuItem miSave = new ToolStripMenuItem("Export Clips", Resources.ResourceManager.GetObject("save_icon") as Image, actionSaveClips);
            miSave.ToolTipText = "Export current saved Clips to file system as a text file.";
            trayMenu.Items.Add(miSave);
            trayMenu.Items.Add("-");
            trayMenu.Items.Add("About", null, actionAbout);
            trayMenu.Items.Add("Exit", null, actionExit);

            notifyIcon = new NotifyIcon();
            notifyIcon.Text = Constants.APP_TITLE;
            notifyIcon.Icon = Resources.ResourceManager.GetObject("app_icon") as Icon;
            notifyIcon.ContextMenuStrip = trayMenu;
            notifyIcon.Visible = true;
            notifyIcon.Click += new EventHandler(this.TrayIconSingleClick);

        }

        /// <summary>
        /// Clipboard calls need a single-threaded apartment, which this attribute gives the UI
        /// thread; Application.Run starts the form, and OnLoad then hides it.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.Run(new JovialClipboard());
        }

        /// <summary>
        /// Writes the clipboard text to clips\clip-&lt;yyyyMMdd-HHmmss&gt;.txt under the current
        /// directory. If the clips folder is missing, the first StreamWriter throws
        /// DirectoryNotFoundException; the folder is then created and the same path is tried once
        /// more.
        /// </summary>
        private void createNewClipInFileSystem()
        {
            StreamWriter writer = null;

            try
            {
                writer = new StreamWriter(Environment.CurrentDirectory + "\\clips\\clip-" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt");
            }
            catch (DirectoryNotFoundException)
            {
                Directory.CreateDirectory(Environment.CurrentDirectory + "\\clips");

                writer = new StreamWriter(Environment.CurrentDirectory + "\\clips\\clip-" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt");
            }
            writer.WriteLine(Clipboard.GetText());
            writer.Close();
            
            string[] files = Directory.GetFiles(Environment.CurrentDirectory + "\\clips");

            foreach (string docName in files)
            {
                if (files.Length == 11)
                {
                    MessageBox.Show("there are 11 files now");
                }
            }
        }

        private void actionAddNewClipboardContent(object sender, EventArgs e)
        {
            // Holds one icon resource name per possible clip, and a clip's index in arrClips picks
            // its icon, so this array needs at least MAX_NO_OF_CLIPS names.
            string[] whiteIcons = {
                                      "white01",
                                      "white02",
                                      "white03",
                                      "white04",
                                      "white05",
                                      "white06",
                                      "white07",
                                      "white08",
                                      "white09",
                                      "white10",
                                      "white11",
                                      "white12",
                                      "white13",
                                      "white14",
                                      "white15",
                                      "white16",
                                      "white17",
                                      "white18",
                                      "white19",
                                      "white20"
                                  };
            
            // Non-text clipboard content, such as an image, is ignored and no balloon is shown.
            if (Clipboard.ContainsText() == true)
            {
                notifyIcon.BalloonTipTitle = Constants.APP_TITLE_ABOUT_BOX;

                // A clip is added only while the list is below the cap, so Count never passes 20
                // and counter in the loop below stays between 0 and 19, within whiteIcons.
                if (arrClips.Count == MAX_NO_OF_CLIPS)
                {
                    notifyIcon.BalloonTipText = "Maximum Clips reached. Please delete some Clips first.";
                    notifyIcon.ShowBalloonTip(500);
                }
                else
                {
                    notifyIcon.BalloonTipText = "Clip Added!";
                    arrClips.Add(System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + Clipboard.GetText());

                    // Clear old clips and replace with new clips
                    this.miClipsMenu.Text = "Clips (" + arrClips.Count + ")";
                    // The whole submenu is rebuilt from arrClips on each add, which keeps item
                    // positions equal to list positions, as the Delete handler relies on.
                    this.miClipsMenu.DropDownItems.Clear();

                    // Iterate through our array of clips and add them into the trayMenu clips
                    int counter = 0;
                    foreach (string str in arrClips)
                    {
                        // The label is the first 15 characters, exactly the timestamp (8 digits, a
                        // hyphen, 6 digits). The tooltip holds the rest, the clip text, which is
                        // what clicks and exports read back.
                        ToolStripMenuItem mi = new ToolStripMenuItem(str.Substring(0, 15), Resources.ResourceManager.GetObject(whiteIcons[counter]) as Image, this.actionClipClicked);
                        mi.ToolTipText = str.Substring(15);
                        this.miClipsMenu.DropDownItems.Add(mi);
                        counter++;
                    }

                    // After the loop, counter equals arrClips.Count, so the tooltip shows the
                    // current number of clips.
                    notifyIcon.Text = Constants.APP_TITLE + " (" + counter + " clips)";
                    // The timeout is in milliseconds, and the balloon shows the "Clip Added!" text
                    // set above.
                    notifyIcon.ShowBalloonTip(500);
                }
            }
        }

        /// <summary>
        /// Export reads the Clips submenu rather than arrClips. Each item's label becomes a
        /// bracketed timestamp line and its tooltip gives the clip text. Entries are separated by a
        /// line of 40 asterisks and a blank line.
        /// </summary>
        private void actionSaveClips(object sender, EventArgs e)
        {
            if (arrClips.Count == 0)
            {
                MessageBox.Show("There are no saved Clips to be exported.", "Export Clips");
            }
            else
            {
                StringBuilder builder = new StringBuilder();
                
                // Iterate trough Clips menu to get the corresponding internal strings
                var dropDowns = this.miClipsMenu.DropDownItems;
                foreach (ToolStripMenuItem menuitem in dropDowns)
                {
                    builder.Append("[").Append(menuitem.Text).Append("]").Append(Environment.NewLine);
                    builder.Append(menuitem.ToolTipText).Append(Environment.NewLine).Append("****************************************").Append(Environment.NewLine).Append(Environment.NewLine);
                }

                StreamWriter writer = null;
                // The export file goes into the current directory itself, not the clips subfolder,
                // and is named clips-<yyyyMMdd-HHmmss>.txt; StreamWriter replaces any existing
                // file with that name.
                string exportedFilename = Environment.CurrentDirectory + "\\clips-" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt";

                writer = new StreamWriter(exportedFilename);
                writer.WriteLine(builder.ToString());
                writer.Close();

                MessageBox.Show("File saved to: " + exportedFilename, "Export Clips");
            }
        }

        private void actionClipClicked(object sender, EventArgs e)
        {
            try
            {
                // Each clip's text lives in its menu item's tooltip, so this puts that text back
                // on the clipboard. SetText throws ArgumentNullException for null or empty text,
                // and the click is then ignored.
                Clipboard.SetText(((ToolStripMenuItem)sender).ToolTipText);
            }
            catch (System.ArgumentNullException)
            {
                // Not error in this context
                // Just do nothing because the value is not relevant at all
            }
            
        }

        private void actionAbout(object sender, EventArgs e)
        {
            MessageBox.Show(Constants.APP_TITLE_ABOUT_BOX + "\n" + Constants.APP_VERSION_ABOUT_BOX + "\n" + Constants.APP_DATE + "\n\nSam Writer\nemail: sam.writer@mail.example\nblog: samwriter.example", "About Jovial Clipboard");
        }
        private void actionExit(object sender, EventArgs e)
        {
            Application.Exit();
        }
        
        protected override void OnLoad(EventArgs e)
        {
            // Hiding the form here, once Application.Run has started showing it, leaves the tray
            // icon as the program's only visible part.
            Visible = false; // Hide form window
            ShowInTaskbar = false; // Remove from taskbar

            base.OnLoad(e);
        }

        protected override void Dispose(bool isDisposing)
        {
            // The NotifyIcon is disposed only on the explicit path (true), which takes the icon
            // out of the tray; the finalizer path skips it.
            if (isDisposing)
            {
                // Release the icon resource.
                notifyIcon.Dispose();
            }

            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Copies JovialClipboard.xml from the current directory to testoutput.xml node by node,
        /// with indentation. It writes elements, text, comments, processing instructions and the
        /// XML declaration; whitespace, CDATA and other node types are not written.
        /// </summary>
        private void loadXmlFile()
        {
            try
            {
                XmlReader reader = XmlReader.Create(Environment.CurrentDirectory + "\\JovialClipboard.xml");

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                XmlWriter writer = XmlWriter.Create(Environment.CurrentDirectory + "\\testoutput.xml", settings);

                using (XmlWriter w = writer)
            using (XmlReader r = reader)
            {
                while (r.Read())
                {
                    switch (r.NodeType)
                    {
                        case XmlNodeType.Element:
                            w.WriteStartElement(r.Name);
                            // A self-closing element has no EndElement node, so it is closed here.
                            if (r.IsEmptyElement)
                            {
                                w.WriteEndElement();
                            }
                            break;
                        case XmlNodeType.Text:
                            w.WriteString(r.Value);
                            break;
                        case XmlNodeType.ProcessingInstruction:
                        case XmlNodeType.XmlDeclaration:
                            w.WriteProcessingInstruction(r.Name, r.Value);
                            break;
                        case XmlNodeType.Comment:
                            w.WriteComment(r.Value);
                            break;
                        case XmlNodeType.EndElement:
                            // WriteFullEndElement writes an explicit closing tag even when the
                            // element had no content between its tags.
                            w.WriteFullEndElement();
                            break;
                        // Read moves from node to node and never lands on attribute nodes, so
                        // attributes are not carried into the output. This case and EndEntity do
                        // nothing.
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.EndEntity:
                            break;
                    }
                }
            }
            }
            catch (XmlException e)
            {
                // Only XmlException is caught here, and it is shown to the user as a message box
                // with the parser's message.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Opens the same context menu on a left click. ShowContextMenu is not public on
        /// NotifyIcon, so it is reached through reflection; where no such member exists (Mono),
        /// the menu is shown at the cursor instead.
        /// </summary>
        private void TrayIconSingleClick(object sender, EventArgs e)
        {
            MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.NonPublic | BindingFlags.Instance);
            if (mi != null)
            {
                // Passing null as the arguments calls the parameterless method on this program's
                // tray icon.
                mi.Invoke(this.notifyIcon, null);
            }
            else
            {
                trayMenu.Show(Cursor.Position);
            }
        }
        
        /// <summary>
        /// Adds one top-level menu item per file in the clips folder, labelled with its full path.
        /// The items are appended after the existing entries, so they appear below Exit.
        /// </summary>
        private void loadClipsFromFileSystem()
        {
            string[] filePaths = Directory.GetFiles(Environment.CurrentDirectory + "\\clips");
            for (int i = 0; i < filePaths.Length; i++)
            {                
                ToolStripMenuItem clipItem = new ToolStripMenuItem(filePaths[i]);
                trayMenu.Items.Add(clipItem);
            }
        }
    }
}
