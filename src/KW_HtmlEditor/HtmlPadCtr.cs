/*
 * Hosts an ActiveX HTML editing control in a form and edits one HTML file, whose name and language
 * come from the object returned by Document.getInstance(). A nonzero handle from the constructor
 * hides File > Open and enables the link-insert menu, while zero does the reverse. Saving, closing
 * and shell launches compare the file's last-write time with the one stored in that object and
 * call Change() when the document was written. A Shell menu is built from the registry verbs for
 * the file's extension and runs them through ShellExecuteW. Window bounds are restored from a
 * one-line ini file and written back on close.
 */
using DHTMLEDLib;
using KWNetEditLib;
using Microsoft.Win32;
using mshtml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace KW_HtmlEditor
{
    public partial class HtmlPadCtr : Form
    {
        /// <summary>
        /// Static, so every instance of this form shares one list; GetShellItems clears and refills
        /// it, and ShellMenuItem_Click looks entries up in it by their display text.
        /// </summary>
        private static List<ShellEntry> shell_Items = new List<ShellEntry>();

        /// <summary>
        /// Holds the file name, language, last-write time and components for the document being
        /// edited; the file name is checked for length before most file operations.
        /// </summary>
        private Document instDoc;

        /// <summary>
        /// Path of the ini file holding Top;Left;Height;Width; it may point to the application
        /// folder on load but always points to local app data after SetSizeAndLocation.
        /// </summary>
        private string settingsFile;

        /// <summary>
        /// Zero selects the standalone mode with File &gt; Open; nonzero hides Open, shows the
        /// link-insert menu in design view and is passed to GetKWLink.
        /// </summary>
        private uint handle;

        /// <summary>
        /// Rebuilt by AddMenuItemsForShell with one entry per element of shell_Items, index for
        /// index.
        /// </summary>
        private ToolStripItem[] shellMenuItems;

        /// <summary>
        /// Set to silent saving in the constructor and passed to every CloseDocument call.
        /// </summary>
        private DHTMLWRAPPER_SAVEMODE saveMode;

        private ToolStripMenuItem fileToolStripMenuItem;

        private ToolStripMenuItem openToolStripMenuItem;

        private ToolStripMenuItem saveToolStripMenuItem;

        private ToolStripMenuItem exitToolStripMenuItem;

        private ToolStripMenuItem kWFunctionsToolStripMenuItem;

        private ToolStripMenuItem insertSAPKWLinkToolStripMenuItem;

        private MenuStrip menuStrip1;

        private ToolStripMenuItem shellToolStripMenuItem;

        private OpenFileDialog openFileDialog1;

        /// <summary>
        /// Created hidden in InitializeComponent; editing goes through ctrlDHTMLWrapper instead.
        /// </summary>
        private AxDHTMLEDLib.AxDHTMLEdit axDHTMLEdit1;

        /// <summary>
        /// Set to null once a close path has shut the document, which makes kwEdit_ChangePosition
        /// return early and lets a later QuitForm skip closing it again.
        /// </summary>
        private AxKWNetEditLib.AxDHTMLWrapper ctrlDHTMLWrapper;

        private Container components;

        /// <summary>
        /// The document's timestamp is stored before the controls exist, so later comparisons
        /// measure writes made after this point. Then the menus are set for the mode, the shell
        /// menu is built, bounds are loaded and the file is opened. If any step throws, initialized
        /// stays false and the finally block disposes the form before the exception leaves the
        /// constructor.
        /// </summary>
        public HtmlPadCtr(uint rfcHandle)
        {
            string path = null;
            Icon icon = null;
            string localAppData;
            localAppData = null;
            bool initialized = false;
            try
            {
                // The returned path ends in a separator, so the icon and ini names can be appended
                // directly; an empty result skips the icon.
                path = this.GetApplicationPath();
                if (path.Length > 0)
                {
                    icon = new Icon(string.Concat(path, "HtmlEditor.ico"));
                    base.Icon = icon;
                }
                this.handle = rfcHandle;
                this.instDoc = Document.getInstance();
                // An empty file name means nothing to open yet, so there is no timestamp to
                // record.
                if (this.instDoc.GetFileName().Length > 0)
                {
                    try
                    {
                        DateTime lastWriteTime = File.GetLastWriteTime(this.instDoc.GetFileName());
                        this.instDoc.SetLastModified(lastWriteTime);
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(string.Concat("set time-stamp fails, ", exception.Message), "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                this.InitializeComponent();
                // Only one of the two menus stays visible: a nonzero handle hides Open, zero hides
                // the link-insert menu.
                if (this.handle != 0)
                {
                    this.openToolStripMenuItem.Visible = false;
                }
                else
                {
                    this.kWFunctionsToolStripMenuItem.Visible = false;
                }
                // The registry verbs depend on the file extension, so the list must be filled
                // before the menu items are built from it.
                this.GetShellItems();
                this.AddMenuItemsForShell();
                // A user copy in local app data takes precedence; the application folder's copy is
                // only a fallback when the user copy does not exist.
                localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                this.settingsFile = string.Concat(localAppData, "\\KW_HtmlEditor.ini");
                if (!File.Exists(this.settingsFile))
                {
                    this.settingsFile = string.Concat(path, "KW_HtmlEditor.ini");
                }
                // Reads the bounds and shows the form, so the layout below uses the restored
                // Height and Width.
                this.GetSizeAndLocation();
                // Same layout as kwEdit_ChangePosition: with a 28-pixel menu and a 600-pixel form,
                // the control gets Top 38, Height 516 and a width of the form minus 20.
                this.ctrlDHTMLWrapper.Top = this.menuStrip1.Height + 10;
                this.ctrlDHTMLWrapper.Left = 0;
                this.ctrlDHTMLWrapper.Height = base.Height - this.menuStrip1.Height * 3;
                this.ctrlDHTMLWrapper.Width = base.Width - 20;
                this.ctrlDHTMLWrapper.WebAuthMode = 0;
                if (this.instDoc.GetFileName().Length > 0)
                {
                    try
                    {
                        this.ctrlDHTMLWrapper.OpenDocument(this.instDoc.GetFileName(), 0, this.instDoc.GetLanguage());
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        // Rethrowing leaves initialized false, so the finally block disposes the
                        // form.
                        throw exception;
                    }
                }
                base.Text = this.instDoc.GetFileName();
                base.WindowState = FormWindowState.Normal;
                // Every later CloseDocument call uses this mode.
                this.saveMode = DHTMLWRAPPER_SAVEMODE.DHTMLWRAPPER_SAVEMODE_SILENTLY;
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Returns null once a close path has released the control.
        /// </summary>
        public AxKWNetEditLib.AxDHTMLWrapper GetDHTMLControl()
        {
            return this.ctrlDHTMLWrapper;
        }

        /// <summary>
        /// Builds the File menu (Open, Save, Exit), the link-insert menu and an empty Shell menu
        /// that AddMenuItemsForShell fills later, plus both ActiveX hosts, whose state is loaded
        /// from resources. It also wires FormClosing to QuitForm and both Resize and ResizeEnd to
        /// kwEdit_ChangePosition. StartPosition is Manual so the Top and Left set from the ini file
        /// are kept.
        /// </summary>
        private void InitializeComponent()
        {
            ToolStripItem[] toolStripItemArray = null;
            ToolStripItem[] toolStripItemArray1 = null;
            ToolStripItem[] toolStripItemArray2 = null;
            ComponentResourceManager componentResourceManager = null;
            componentResourceManager = new ComponentResourceManager(typeof(HtmlPadCtr));
            this.openFileDialog1 = new OpenFileDialog();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.saveToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.kWFunctionsToolStripMenuItem = new ToolStripMenuItem();
            this.insertSAPKWLinkToolStripMenuItem = new ToolStripMenuItem();
            this.menuStrip1 = new MenuStrip();
            this.shellToolStripMenuItem = new ToolStripMenuItem();
            this.axDHTMLEdit1 = new AxDHTMLEDLib.AxDHTMLEdit();
            this.ctrlDHTMLWrapper = new AxKWNetEditLib.AxDHTMLWrapper();
            this.menuStrip1.SuspendLayout();
            ((ISupportInitialize)this.axDHTMLEdit1).BeginInit();
            ((ISupportInitialize)this.ctrlDHTMLWrapper).BeginInit();
            base.SuspendLayout();
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.InitialDirectory = "C:\\temp";
            toolStripItemArray2 = new ToolStripItem[] { this.openToolStripMenuItem, this.saveToolStripMenuItem, this.exitToolStripMenuItem };
            this.fileToolStripMenuItem.DropDownItems.AddRange(toolStripItemArray2);
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(44, 24);
            this.fileToolStripMenuItem.Text = "File";
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new Size(114, 24);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new EventHandler(this.openToolStripMenuItem_Click);
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new Size(114, 24);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new EventHandler(this.saveToolStripMenuItem_Click);
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(114, 24);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            toolStripItemArray = new ToolStripItem[] { this.insertSAPKWLinkToolStripMenuItem };
            this.kWFunctionsToolStripMenuItem.DropDownItems.AddRange(toolStripItemArray);
            this.kWFunctionsToolStripMenuItem.Name = "kWFunctionsToolStripMenuItem";
            this.kWFunctionsToolStripMenuItem.Size = new Size(110, 24);
            this.kWFunctionsToolStripMenuItem.Text = "KW Functions";
            this.insertSAPKWLinkToolStripMenuItem.Name = "insertSAPKWLinkToolStripMenuItem";
            this.insertSAPKWLinkToolStripMenuItem.Size = new Size(201, 24);
            this.insertSAPKWLinkToolStripMenuItem.Text = "Insert SAP KW Link";
            this.insertSAPKWLinkToolStripMenuItem.Click += new EventHandler(this.insertSAPKWLinkToolStripMenuItem_Click);
            toolStripItemArray1 = new ToolStripItem[] { this.fileToolStripMenuItem, this.kWFunctionsToolStripMenuItem, this.shellToolStripMenuItem };
            this.menuStrip1.Items.AddRange(toolStripItemArray1);
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(901, 28);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            this.shellToolStripMenuItem.Name = "shellToolStripMenuItem";
            this.shellToolStripMenuItem.Size = new Size(53, 24);
            this.shellToolStripMenuItem.Text = "Shell";
            this.axDHTMLEdit1.Enabled = true;
            this.axDHTMLEdit1.Location = new Point(83, 111);
            this.axDHTMLEdit1.Name = "axDHTMLEdit1";
            this.axDHTMLEdit1.OcxState = (AxHost.State)componentResourceManager.GetObject("axDHTMLEdit1.OcxState");
            this.axDHTMLEdit1.Size = new Size(369, 306);
            this.axDHTMLEdit1.TabIndex = 3;
            this.axDHTMLEdit1.Visible = false;
            this.ctrlDHTMLWrapper.Enabled = true;
            this.ctrlDHTMLWrapper.Location = new Point(576, 99);
            this.ctrlDHTMLWrapper.Name = "ctrlDHTMLWrapper";
            this.ctrlDHTMLWrapper.OcxState = (AxHost.State)componentResourceManager.GetObject("ctrlDHTMLWrapper.OcxState");
            this.ctrlDHTMLWrapper.Size = new Size(233, 227);
            this.ctrlDHTMLWrapper.TabIndex = 4;
            this.ctrlDHTMLWrapper.AfterSwitchToSource += new EventHandler(this.ctrlDHTMLWrapper_AfterSwitchToSource);
            this.ctrlDHTMLWrapper.AfterSwitchToDesign += new EventHandler(this.ctrlDHTMLWrapper_AfterSwitchToDesign);
            this.AutoScaleDimensions = new SizeF(8f, 16f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(901, 558);
            this.Controls.Add(this.ctrlDHTMLWrapper);
            this.Controls.Add(this.axDHTMLEdit1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            base.Name = "HtmlPadCtr";
            base.StartPosition = FormStartPosition.Manual;
            base.FormClosing += new FormClosingEventHandler(this.QuitForm);
            base.ResizeEnd += new EventHandler(this.kwEdit_ChangePosition);
            base.Resize += new EventHandler(this.kwEdit_ChangePosition);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((ISupportInitialize)this.axDHTMLEdit1).EndInit();
            ((ISupportInitialize)this.ctrlDHTMLWrapper).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void insertSAPKWLinkToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string kWLink;
            IDHTMLEdit controlInterface = null;
            kWLink = null;
            controlInterface = (IDHTMLEdit)this.ctrlDHTMLWrapper.DHTMLEditing;
            // MSHTML reports the selection type "None" when nothing is selected, and a link needs
            // selected content to wrap.
            if (controlInterface.DOM.selection.type == "None")
            {
                MessageBox.Show("Nothing selected", "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                // The form is hidden while GetKWLink runs with this form as owner, then shown
                // again whatever it returns.
                base.Visible = false;
                kWLink = this.instDoc.GetKWLink(this.handle, this);
                base.Visible = true;
                // A null or empty result means no link was chosen, so the document is left
                // unchanged.
                if (!string.IsNullOrEmpty(kWLink))
                {
                    try
                    {
                        this.ctrlDHTMLWrapper.InsertLink(kWLink);
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                // Repaints and reactivates the editor after it was hidden and shown again.
                base.Invalidate();
                base.Update();
                this.Activate();
            }
        }

        /// <summary>
        /// Menu items carry no other link to their entries, so the clicked item's text is matched
        /// against each entry's display text. The first exact match, compared case-sensitively,
        /// supplies the verb, so entries with duplicate texts resolve to the first one.
        /// </summary>
        private void ShellMenuItem_Click(object sender, EventArgs e)
        {
            string menuCommand;
            ShellEntry shellEntry;
            string text;
            ToolStripMenuItem toolStripMenuItem = null;
            menuCommand = null;
            text = null;
            shellEntry = null;
            toolStripMenuItem = (ToolStripMenuItem)sender;
            menuCommand = "";
            text = toolStripMenuItem.Text;
            List<ShellEntry>.Enumerator enumerator = HtmlPadCtr.shell_Items.GetEnumerator();
            while (enumerator.MoveNext())
            {
                shellEntry = enumerator.Current;
                if (string.Compare(text, shellEntry.GetMenuEntry()) != 0)
                {
                    continue;
                }
                menuCommand = shellEntry.GetMenuCommand();
                break;
            }
            // An empty command means no entry matched the clicked text.
            if (menuCommand != "")
            {
                this.StartShellProcess(menuCommand);
            }
            else
            {
                MessageBox.Show(string.Concat("call '", text, "' failed: empty command"), "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.openFileDialog1.Filter = "(*.html)|*.html|(*.htm)|*.htm";
            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if (File.Exists(this.openFileDialog1.FileName))
                {
                    // Clears the previous document's parameters before the new name is set, then
                    // records the new file's timestamp and rebuilds the Shell menu for its
                    // extension.
                    this.instDoc = Document.getInstance();
                    this.instDoc.EmptyParameters();
                    this.instDoc.SetFileName(this.openFileDialog1.FileName);
                    DateTime lastWriteTime = File.GetLastWriteTime(this.instDoc.GetFileName());
                    this.instDoc.SetLastModified(lastWriteTime);
                    this.GetShellItems();
                    this.AddMenuItemsForShell();
                    try
                    {
                        // Files opened this way always use the language code "DE"; the document
                        // object's language is not consulted here.
                        this.ctrlDHTMLWrapper.OpenDocument(this.openFileDialog1.FileName, 0, "DE");
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        // A failed open is fatal: NativeMethods._exit(1) is called instead of
                        // returning to the form.
                        NativeMethods._exit(1);
                    }
                    base.Text = this.openFileDialog1.FileName;
                }
                else
                {
                    MessageBox.Show(string.Concat("file '", this.openFileDialog1.FileName, "' doesn't exist"), "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as QuitForm, but only calls Close when the document was not left
        /// changed. Close raises FormClosing, so QuitForm runs afterwards, finds ctrlDHTMLWrapper
        /// already null and simply saves the bounds again.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool docChanged;
            string components = null;
            docChanged = false;
            components = "";
            DateTime lastWriteTime;
            DateTime dateTime;
            if (this.ctrlDHTMLWrapper != null)
            {
                // Closing with the silent save mode writes pending edits; a nonzero DocChanged
                // afterwards means the document is still unsaved and the editor stays open.
                this.ctrlDHTMLWrapper.CloseDocument(this.saveMode);
                docChanged = this.ctrlDHTMLWrapper.DocChanged != 0;
                if (!docChanged)
                {
                    // Components are read before the control is released, because the reference is
                    // dropped right after.
                    components = this.ctrlDHTMLWrapper.Components;
                    this.ctrlDHTMLWrapper.ShowUI(false);
                    this.ctrlDHTMLWrapper = null;
                }
            }
            if (!docChanged)
            {
                if (this.instDoc != null && this.instDoc.GetFileName().Length > 0)
                {
                    lastWriteTime = File.GetLastWriteTime(this.instDoc.GetFileName());
                    // A different last-write time means the file was written during the session,
                    // so Change() is called and the new time and components are stored.
                    if (this.instDoc.GetLastModified() != lastWriteTime)
                    {
                        this.instDoc.Change();
                        dateTime = File.GetLastWriteTime(this.instDoc.GetFileName());
                        this.instDoc.SetLastModified(dateTime);
                        this.instDoc.SetComponents(components);
                    }
                }
                this.SetSizeAndLocation();
                base.Close();
            }
        }

        /// <summary>
        /// Keeps the editor filling the form below the menu: Top is the menu height plus 10, Height
        /// is the form height minus three menu heights, Width is the form width minus 20. After the
        /// control is released, resize events do nothing.
        /// </summary>
        private void kwEdit_ChangePosition(object sender, EventArgs e)
        {
            if (this.ctrlDHTMLWrapper == null)
            {
                return;
            }
            this.ctrlDHTMLWrapper.Top = this.menuStrip1.Height + 10;
            this.ctrlDHTMLWrapper.Left = 0;
            this.ctrlDHTMLWrapper.Height = base.Height - this.menuStrip1.Height * 3;
            this.ctrlDHTMLWrapper.Width = base.Width - 20;
        }

        private void RemovePathFromImg(IHTMLElementCollection old_collImages)
        {
        }

        /// <summary>
        /// Runs on every close of the form, including the Close calls in
        /// exitToolStripMenuItem_Click and StartShellProcess. If the document is still changed
        /// after the silent close, closing is cancelled and the control is kept. Otherwise the
        /// timestamp check and the bounds save match the Exit path.
        /// </summary>
        private void QuitForm(object sender, FormClosingEventArgs e)
        {
            bool docChanged;
            string components = null;
            docChanged = false;
            components = "";
            if (this.ctrlDHTMLWrapper != null)
            {
                this.ctrlDHTMLWrapper.CloseDocument(this.saveMode);
                docChanged = this.ctrlDHTMLWrapper.DocChanged != 0;
                if (!docChanged)
                {
                    components = this.ctrlDHTMLWrapper.Components;
                    this.ctrlDHTMLWrapper.ShowUI(false);
                    this.ctrlDHTMLWrapper = null;
                }
            }
            if (!docChanged)
            {
                if (this.instDoc != null && this.instDoc.GetFileName().Length > 0)
                {
                    DateTime lastWriteTime = File.GetLastWriteTime(this.instDoc.GetFileName());
                    if (this.instDoc.GetLastModified() != lastWriteTime)
                    {
                        this.instDoc.Change();
                        DateTime dateTime = File.GetLastWriteTime(this.instDoc.GetFileName());
                        this.instDoc.SetLastModified(dateTime);
                        this.instDoc.SetComponents(components);
                    }
                }
                this.SetSizeAndLocation();
            }
            else
            {
                // Cancelling keeps the form open with the control still attached, so the user can
                // act on the unsaved document.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// With a nonzero handle, a document with a file name is required, and any failure calls
        /// NativeMethods._exit(1). In standalone mode, a document saved without a known name takes
        /// its path from the control's DocumentFile. Afterwards the stored timestamp is set to the
        /// saved file's time, so close paths do not count this save a second time.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string fullFileName;
            fullFileName = null;
            if (this.handle != 0)
            {
                if (this.instDoc == null || this.instDoc.GetFileName().Length <= 0)
                {
                    MessageBox.Show("Wrong Document!", "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    NativeMethods._exit(1);
                }
                else
                {
                    try
                    {
                        this.ctrlDHTMLWrapper.SaveDocument();
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        NativeMethods._exit(1);
                    }
                }
            }
            else
            {
                try
                {
                    this.ctrlDHTMLWrapper.SaveDocument();
                    // The control chooses the file when none was set, so its DocumentFile becomes
                    // the document's file name.
                    if (this.instDoc.GetFileName().Length == 0)
                    {
                        fullFileName = this.ctrlDHTMLWrapper.DocumentFile;
                        this.instDoc.SetFileName(fullFileName);
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    NativeMethods._exit(1);
                }
            }
            if (this.instDoc != null && this.instDoc.GetFileName().Length > 0)
            {
                this.instDoc.Change();
                DateTime dateTime = File.GetLastWriteTime(this.instDoc.GetFileName());
                this.instDoc.SetLastModified(dateTime);
            }
        }

        /// <summary>
        /// Disables every child control and hides the editor while an external application holds
        /// the file.
        /// </summary>
        private void DisableForm()
        {
            IEnumerator enumerator = null;
            IDisposable disposable;
            Control control = null;
            enumerator = this.Controls.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    control = (Control)enumerator.Current;
                    control.Enabled = false;
                }
            }
            finally
            {
                disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            this.ctrlDHTMLWrapper.Visible = false;
        }

        /// <summary>
        /// Re-enables the controls and reloads the file from disk, so any changes made by the
        /// external application are shown. Reloading needs both a file name and a language; if
        /// either is empty only a message is shown, yet the editor is still made visible again.
        /// </summary>
        private void EnableForm()
        {
            IEnumerator enumerator;
            IDisposable disposable;
            Control control;
            enumerator = null;
            control = null;
            enumerator = this.Controls.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    control = (Control)enumerator.Current;
                    control.Enabled = true;
                }
            }
            finally
            {
                disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            if (this.instDoc == null || this.instDoc.GetFileName().Length <= 0 || this.instDoc.GetLanguage().Length <= 0)
            {
                MessageBox.Show("Reload of document not possible.", "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                // Change() is called before reopening because the external application may have
                // modified the file.
                this.instDoc.Change();
                try
                {
                    this.ctrlDHTMLWrapper.OpenDocument(this.instDoc.GetFileName(), 0, this.instDoc.GetLanguage());
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    NativeMethods._exit(1);
                }
            }
            this.ctrlDHTMLWrapper.Visible = true;
            this.Activate();
        }

        /// <summary>
        /// Requires an existing file, then closes the document silently so the external program
        /// sees the saved content. It stops only when DocChanged equals 1. The verb and path are
        /// copied to unmanaged memory for ShellExecuteW, freed after the call, and on success the
        /// form waits for the user to either reload the file or close the form.
        /// </summary>
        private unsafe void StartShellProcess(string command)
        {
            int result;
            char* file = null;
            char* operation = null;
            int docChanged;
            docChanged = 0;
            if (this.instDoc == null || this.instDoc.GetFileName().Length <= 0)
            {
                MessageBox.Show("Shell call impossible: there is no document for editing", "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (!File.Exists(this.instDoc.GetFileName()))
            {
                MessageBox.Show("Shell call impossible: file doesn't exists", "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            try
            {
                this.ctrlDHTMLWrapper.CloseDocument(this.saveMode);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // After the silent close, a value of 1 means the document still holds unsaved edits,
            // so the file is not handed to another program.
            docChanged = this.ctrlDHTMLWrapper.DocChanged;
            if (docChanged == 1)
            {
                return;
            }
            this.instDoc.Change();
            DateTime lastWriteTime = File.GetLastWriteTime(this.instDoc.GetFileName());
            this.instDoc.SetLastModified(lastWriteTime);
            try
            {
                // StringToHGlobalAuto produces a null-terminated wide string on current Windows,
                // which matches ShellExecuteW's parameters; the verb is passed as the operation.
                IntPtr intPtr = Marshal.StringToHGlobalAuto(command);
                operation = (char*)intPtr.ToPointer();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            try
            {
                IntPtr intPtr1 = Marshal.StringToHGlobalAuto(this.instDoc.GetFileName());
                file = (char*)intPtr1.ToPointer();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // Runs the registry verb on the document file with no parameters or directory;
            // ShellExecuteW reports errors with values of 32 or less, hence the test against 33.
            result = NativeMethods.ShellExecuteW(0, operation, file, 0, 0, 1);
            IntPtr intPtr2 = new IntPtr((void*)file);
            Marshal.FreeHGlobal(intPtr2);
            IntPtr intPtr3 = new IntPtr((void*)operation);
            Marshal.FreeHGlobal(intPtr3);
            if (result < 33)
            {
                MessageBox.Show(string.Concat("Shell call impossible, Err = ", Convert.ToString(result)), "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                this.DisableForm();
                // The timestamp is stored right after the launch, so writes by the external
                // program show up as differences in later checks.
                DateTime dateTime = File.GetLastWriteTime(this.instDoc.GetFileName());
                this.instDoc.SetLastModified(dateTime);
                // OK reloads the document through EnableForm; Cancel releases the control, stores
                // the current timestamp and closes the form.
                if (MessageBox.Show("You have launched an external application. If you want to resume your KW HTML Editor session and reload the document please click the button OK", "KW HTML Editor", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
                {
                    this.EnableForm();
                }
                else
                {
                    this.ctrlDHTMLWrapper.CloseDocument(this.saveMode);
                    this.ctrlDHTMLWrapper.ShowUI(false);
                    this.ctrlDHTMLWrapper = null;
                    DateTime dateTime1 = File.GetLastWriteTime(this.instDoc.GetFileName());
                    this.instDoc.SetLastModified(dateTime1);
                    // The wrapper is already null here, so QuitForm only runs the timestamp check
                    // and saves the bounds.
                    base.Close();
                }
            }
        }

        /// <summary>
        /// Rebuilds the Shell submenu from shell_Items, naming items shellMenuItems0,
        /// shellMenuItems1 and so on, all with the same click handler. An empty list leaves the
        /// submenu with no entries.
        /// </summary>
        private void AddMenuItemsForShell()
        {
            int i;
            this.shellToolStripMenuItem.DropDownItems.Clear();
            this.shellMenuItems = new ToolStripItem[HtmlPadCtr.shell_Items.Count];
            i = 0;
            while (i < HtmlPadCtr.shell_Items.Count)
            {
                this.shellMenuItems[i] = new ToolStripMenuItem();
                this.shellMenuItems[i].Name = string.Concat("shellMenuItems", Convert.ToString(i));
                this.shellMenuItems[i].Size = new Size(40, 22);
                this.shellMenuItems[i].Text = HtmlPadCtr.shell_Items[i].GetMenuEntry();
                this.shellMenuItems[i].Click += new EventHandler(this.ShellMenuItem_Click);
                this.shellToolStripMenuItem.DropDownItems.Add(this.shellMenuItems[i]);
                i = i + 1;
            }
        }

        /// <summary>
        /// Returns the directory of the executing assembly with a trailing separator, so
        /// "dir\app.exe" gives "dir\".
        /// </summary>
        private string GetApplicationPath()
        {
            string path = null;
            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return string.Concat(path, Path.DirectorySeparatorChar.ToString());
        }

        /// <summary>
        /// Resolves the document's extension to its file type through the default value of its key
        /// under HKEY_CLASSES_ROOT, then lists the subkeys of that type's shell key. Each subkey
        /// name is a verb, and its default value, or the verb itself when that value is empty,
        /// becomes the menu text. The list is cleared first, so any early return leaves it empty.
        /// </summary>
        private void GetShellItems()
        {
            RegistryKey key = null;
            RegistryKey verbKey = null;
            string fileType = null;
            string menuEntry = null;
            HtmlPadCtr.shell_Items.Clear();
            if (this.instDoc.GetFileName().Length <= 0)
            {
                return;
            }
            key = Registry.ClassesRoot.OpenSubKey(Path.GetExtension(this.instDoc.GetFileName()));
            if (key == null)
            {
                return;
            }
            fileType = key.GetValue("") as string;
            key.Close();
            if (string.IsNullOrEmpty(fileType))
            {
                return;
            }
            key = Registry.ClassesRoot.OpenSubKey(string.Concat(fileType, "\\shell"));
            if (key == null)
            {
                return;
            }
            foreach (string verb in key.GetSubKeyNames())
            {
                verbKey = key.OpenSubKey(verb);
                menuEntry = verbKey.GetValue("") as string;
                verbKey.Close();
                if (string.IsNullOrEmpty(menuEntry))
                {
                    menuEntry = verb;
                }
                HtmlPadCtr.shell_Items.Add(new ShellEntry(menuEntry, verb));
            }
            key.Close();
        }

        /// <summary>
        /// Applies only the first line that does not start with an apostrophe, then shows the form.
        /// When the file is missing, it shows a message and returns without calling Show.
        /// </summary>
        private void GetSizeAndLocation()
        {
            IEnumerator<string> enumerator = null;
            string line = null;
            if (!File.Exists(this.settingsFile))
            {
                MessageBox.Show("Settings file doesn't exist", "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            enumerator = File.ReadLines(this.settingsFile).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    line = enumerator.Current;
                    if (line.StartsWith("'"))
                    {
                        continue;
                    }
                    this.ParseLine(line);
                    break;
                }
            }
            finally
            {
                IDisposable disposable = enumerator;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            base.Show();
        }

        /// <summary>
        /// Restores a minimized form first, so the normal window bounds are saved. It writes
        /// "Top;Left;Height;Width" to local app data, and later constructors prefer that copy over
        /// the application folder's file.
        /// </summary>
        private void SetSizeAndLocation()
        {
            string settings = null;
            string path;
            if (base.WindowState == FormWindowState.Minimized)
            {
                base.WindowState = FormWindowState.Normal;
            }
            settings = string.Concat(Convert.ToString(this.Top), ";", Convert.ToString(this.Left), ";", Convert.ToString(this.Height), ";", Convert.ToString(this.Width));
            path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            this.settingsFile = path + "\\KW_HtmlEditor.ini";
            try
            {
                File.WriteAllText(this.settingsFile, settings);
            }
            catch (Exception exception)
            {
                MessageBox.Show("Can not save application settings, " + exception.Message, "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Parses "Top;Left;Height;Width", applying each value before reading the next:
        /// "100;50;600;900" sets Top 100, Left 50, Height 600 and Width 900. A missing or leading
        /// separator stops with a message, leaving earlier values applied. int.Parse throws on
        /// non-numeric fields, and nothing here catches it.
        /// </summary>
        private void ParseLine(string line)
        {
            int separator;
            int value;
            separator = 0;
            value = 0;
            separator = line.IndexOf(";");
            if (separator <= 0)
            {
                MessageBox.Show("Wrong application settings in the KW_HtmlEditor.ini file", "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            value = int.Parse(line.Substring(0, separator));
            this.Top = value;
            line = line.Substring(separator + 1);
            separator = line.IndexOf(";");
            if (separator <= 0)
            {
                MessageBox.Show("Wrong application settings in the KW_HtmlEditor.ini file", "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            value = int.Parse(line.Substring(0, separator));
            this.Left = value;
            line = line.Substring(separator + 1);
            separator = line.IndexOf(";");
            if (separator <= 0)
            {
                MessageBox.Show("Wrong application settings in the KW_HtmlEditor.ini file", "KW HTML Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            value = int.Parse(line.Substring(0, separator));
            this.Height = value;
            line = line.Substring(separator + 1);
            value = int.Parse(line);
            this.Width = value;
        }

        /// <summary>
        /// In source view the link-insert menu is hidden; design view restores it only when a
        /// handle was given.
        /// </summary>
        private void ctrlDHTMLWrapper_AfterSwitchToSource(object sender, EventArgs e)
        {
            this.kWFunctionsToolStripMenuItem.Visible = false;
        }

        private void ctrlDHTMLWrapper_AfterSwitchToDesign(object sender, EventArgs e)
        {
            if (this.handle != 0)
            {
                this.kWFunctionsToolStripMenuItem.Visible = true;
            }
        }

        /// <summary>
        /// disposing true releases the components and then always disposes the base form, even if
        /// the first step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        private void DisposeComponents()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }
    }
}
