// Stand-in for SAP's RFC library and the SAP Knowledge Warehouse system on its other end, which can't be had here.
// SAP starts the editor with -a<program id> among its arguments; the import parameters come from NAME=value arguments,
// the export parameters go to standard output as NAME=value, and SAP's KW link function is a small dialog.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SAP
{
    public static class Rfc
    {
        private static string[] arguments = new string[0];

        private static uint lastHandle;

        public static uint Accept(string[] argv)
        {
            foreach (string argument in argv)
            {
                if (argument.StartsWith("-a"))
                {
                    Rfc.arguments = argv;
                    Rfc.lastHandle = Rfc.lastHandle + 1;
                    return Rfc.lastHandle;
                }
            }
            return 0;
        }

        public static string GetImportParameter(uint handle, string name)
        {
            foreach (string argument in Rfc.arguments)
            {
                if (argument.StartsWith(string.Concat(name, "=")))
                {
                    return argument.Substring(name.Length + 1);
                }
            }
            return "";
        }

        public static void SendExportParameter(uint handle, string name, string value)
        {
            Console.WriteLine(string.Concat(name, "=", value));
        }

        public static string CallKWLinkFunction(uint handle, IWin32Window owner)
        {
            Form dialog = null;
            Label label = null;
            TextBox linkTextBox = null;
            Button okButton = null;
            Button cancelButton = null;
            dialog = new Form();
            dialog.Text = "SAP Knowledge Warehouse";
            dialog.ClientSize = new Size(420, 100);
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            label = new Label();
            label.Text = "Link of the info object to insert:";
            label.SetBounds(10, 10, 400, 20);
            linkTextBox = new TextBox();
            linkTextBox.SetBounds(10, 32, 400, 24);
            okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(250, 66, 75, 26);
            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(335, 66, 75, 26);
            dialog.Controls.AddRange(new Control[] { label, linkTextBox, okButton, cancelButton });
            dialog.AcceptButton = okButton;
            dialog.CancelButton = cancelButton;
            using (dialog)
            {
                return dialog.ShowDialog(owner) == DialogResult.OK ? linkTextBox.Text : "";
            }
        }

        public static void Close(uint handle)
        {
            Rfc.arguments = new string[0];
        }
    }
}
