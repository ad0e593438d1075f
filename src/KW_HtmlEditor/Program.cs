/*
 * Runs the editor for one RFC connection: Rfc.Accept gives a handle, and zero means no connection.
 * With a handle, FILENAME and LANGUAGE go into the shared Document first, and CHANGED ("X" or
 * empty) and COMPONENTS are sent back after the window closes.
 */
using SAP;
using System;
using System.Windows.Forms;

namespace KW_HtmlEditor
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            uint handle;
            Document document = null;
            handle = Rfc.Accept(args);
            document = Document.getInstance();
            if (handle != 0)
            {
                document.SetFileName(Rfc.GetImportParameter(handle, "FILENAME"));
                document.SetLanguage(Rfc.GetImportParameter(handle, "LANGUAGE"));
            }
            Application.Run(new HtmlPadCtr(handle));
            if (handle != 0)
            {
                Rfc.SendExportParameter(handle, "CHANGED", document.IsChanged() ? "X" : "");
                Rfc.SendExportParameter(handle, "COMPONENTS", document.GetComponents());
                Rfc.Close(handle);
            }
        }
    }
}
