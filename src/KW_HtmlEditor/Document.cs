/*
 * Keeps one shared record of the edited document: file name, language, components string, changed
 * flag and a last-modified time. getInstance creates the object on first use and hands that same
 * object to every caller. Program fills in the name and language before the window runs, and reads
 * the changed flag and components after the window closes. GetKWLink only passes the connection
 * handle and owner window on to Rfc.CallKWLinkFunction.
 */
using SAP;
using System;
using System.Windows.Forms;

namespace KW_HtmlEditor
{
    public class Document
    {
        private static Document instance;

        private string fileName;

        private string language;

        private string components;

        private bool changed;

        private DateTime lastModified;

        private Document()
        {
            this.EmptyParameters();
        }

        public static Document getInstance()
        {
            if (Document.instance == null)
            {
                Document.instance = new Document();
            }
            return Document.instance;
        }

        public string GetFileName()
        {
            return this.fileName;
        }

        public void SetFileName(string name)
        {
            this.fileName = name;
        }

        public string GetLanguage()
        {
            return this.language;
        }

        public void SetLanguage(string lang)
        {
            this.language = lang;
        }

        public DateTime GetLastModified()
        {
            return this.lastModified;
        }

        public void SetLastModified(DateTime time)
        {
            this.lastModified = time;
        }

        public string GetComponents()
        {
            return this.components;
        }

        public void SetComponents(string comps)
        {
            this.components = comps;
        }

        public bool IsChanged()
        {
            return this.changed;
        }

        /// <summary>
        /// The flag can only be set here; EmptyParameters is the one place that clears it.
        /// </summary>
        public void Change()
        {
            this.changed = true;
        }

        /// <summary>
        /// Resets the name, language, components and flag but leaves lastModified as it was.
        /// </summary>
        public void EmptyParameters()
        {
            this.fileName = "";
            this.language = "";
            this.components = "";
            this.changed = false;
        }

        public string GetKWLink(uint handle, IWin32Window owner)
        {
            return Rfc.CallKWLinkFunction(handle, owner);
        }
    }
}
