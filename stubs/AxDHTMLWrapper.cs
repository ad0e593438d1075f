// Stand-in for SAP's KW HTML editing control (ActiveX, interop AxKWNetEditLib/KWNetEditLib), which can't be had here:
// a multi-line text box with the document's HTML and a "Source" check box, doing the control's work on that text.
using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DHTMLEDLib;
using KWNetEditLib;
using mshtml;

namespace KWNetEditLib
{
    public enum DHTMLWRAPPER_SAVEMODE
    {
        DHTMLWRAPPER_SAVEMODE_SILENTLY
    }
}

namespace AxKWNetEditLib
{
    public class AxDHTMLWrapper : UserControl, ISupportInitialize
    {
        private TextBox textBox;

        private CheckBox sourceCheckBox;

        private bool loading;

        public AxDHTMLWrapper()
        {
            this.textBox = new TextBox();
            this.textBox.Multiline = true;
            this.textBox.ScrollBars = ScrollBars.Vertical;
            this.textBox.Dock = DockStyle.Fill;
            this.textBox.TextChanged += new EventHandler(this.textBox_TextChanged);
            this.sourceCheckBox = new CheckBox();
            this.sourceCheckBox.Text = "Source";
            this.sourceCheckBox.Dock = DockStyle.Top;
            this.sourceCheckBox.CheckedChanged += new EventHandler(this.sourceCheckBox_CheckedChanged);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.sourceCheckBox);
            this.DocumentFile = "";
            this.Components = "";
            this.DHTMLEditing = new SelectionOfText(this.textBox);
        }

        public event EventHandler AfterSwitchToSource;

        public event EventHandler AfterSwitchToDesign;

        /// <summary>
        /// This stub only stores the state, unlike an AxHost-based wrapper, which initializes its
        /// ActiveX control from the persisted state set here.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        public int WebAuthMode { get; set; }

        public int DocChanged { get; private set; }

        public string DocumentFile { get; private set; }

        public string Components { get; private set; }

        public object DHTMLEditing { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void OpenDocument(string fileName, int mode, string language)
        {
            string text = null;
            text = File.ReadAllText(fileName);
            this.loading = true;
            this.textBox.Text = text;
            this.loading = false;
            this.DocumentFile = fileName;
            this.DocChanged = 0;
        }

        public void SaveDocument()
        {
            SaveFileDialog saveFileDialog = null;
            if (this.DocumentFile.Length == 0)
            {
                saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "(*.html)|*.html|(*.htm)|*.htm";
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                this.DocumentFile = saveFileDialog.FileName;
            }
            File.WriteAllText(this.DocumentFile, this.textBox.Text);
            this.DocChanged = 0;
        }

        public void CloseDocument(DHTMLWRAPPER_SAVEMODE saveMode)
        {
            if (this.DocChanged != 0 && this.DocumentFile.Length > 0)
            {
                File.WriteAllText(this.DocumentFile, this.textBox.Text);
            }
            this.Components = string.Join(";", this.GetImageSources());
            this.loading = true;
            this.textBox.Text = "";
            this.loading = false;
            this.DocumentFile = "";
            this.DocChanged = 0;
        }

        public void ShowUI(bool show)
        {
            this.Visible = show;
        }

        public void InsertLink(string url)
        {
            this.textBox.SelectedText = string.Concat("<a href=\"", url, "\">", this.textBox.SelectedText, "</a>");
        }

        private string[] GetImageSources()
        {
            MatchCollection matches = null;
            string[] sources = null;
            int i;
            matches = Regex.Matches(this.textBox.Text, "<img\\s[^>]*?src\\s*=\\s*[\"']?([^\"'\\s>]+)", RegexOptions.IgnoreCase);
            sources = new string[matches.Count];
            for (i = 0; i < matches.Count; i++)
            {
                sources[i] = matches[i].Groups[1].Value;
            }
            return sources;
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            if (!this.loading)
            {
                this.DocChanged = 1;
            }
        }

        private void sourceCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            EventHandler handler = null;
            handler = this.sourceCheckBox.Checked ? this.AfterSwitchToSource : this.AfterSwitchToDesign;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        // The editing object's DOM, as far as the form asks it: whether text is selected.
        private class SelectionOfText : IDHTMLEdit, IHTMLDocument2, IHTMLSelectionObject
        {
            private TextBox textBox;

            public SelectionOfText(TextBox textBox)
            {
                this.textBox = textBox;
            }

            public IHTMLDocument2 DOM
            {
                get
                {
                    return this;
                }
            }

            public IHTMLSelectionObject selection
            {
                get
                {
                    return this;
                }
            }

            public string type
            {
                get
                {
                    return this.textBox.SelectionLength > 0 ? "Text" : "None";
                }
            }
        }
    }
}
