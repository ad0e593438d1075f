/*
 * Drives the editor as SAP starts it, with the -a, FILENAME and LANGUAGE arguments from
 * StartFromSap. The tests expect the Open item to be hidden and the KW functions shown. They
 * expect edits written back on exit, with CHANGED and COMPONENTS on standard output. A KW link
 * must wrap the selection or bring a "Nothing selected" message. The KW functions must be hidden
 * in source view only.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace KW_HtmlEditor.Tests
{
    public class SapTests
    {
        /// <summary>
        /// Two img tags, one with double quotes and one with single quotes and upper-case SRC, so
        /// the expected components pic1.gif;images/pic2.png cover both forms.
        /// </summary>
        private const string Page = "<html><body><p>Hello KW</p><img src=\"pic1.gif\"><img SRC='images/pic2.png'></body></html>";

        private static string[] StartFromSap(string path)
        {
            return new string[] { "-aSAP_KW_HTMLEDITOR", string.Concat("FILENAME=", path), "LANGUAGE=EN" };
        }

        [Fact]
        public void SapStartEditsItsDocumentAndGetsChangedMarkAndComponentsBack()
        {
            string path = User.NewFile("sap.html", Page);
            bool open = true;
            bool kwFunctions = false;
            string text = null;
            string output = null;
            output = User.Start(SapTests.StartFromSap(path), delegate(HtmlPadCtr form)
            {
                open = User.Item(form, "fileToolStripMenuItem", "openToolStripMenuItem").Available;
                kwFunctions = User.Item(form, "kWFunctionsToolStripMenuItem").Available;
                text = User.Editor(form).Text;
                User.Editor(form).AppendText("<p>more</p>");
                User.Click(form, "fileToolStripMenuItem", "exitToolStripMenuItem");
            });
            Assert.False(open);
            Assert.True(kwFunctions);
            Assert.Equal(Page, text);
            // Only Exit is clicked and never Save, so the appended paragraph must reach the file
            // when the editor closes.
            Assert.Equal(string.Concat(Page, "<p>more</p>"), File.ReadAllText(path));
            // Carriage returns are dropped so the comparison holds whatever line ending
            // Console.WriteLine uses.
            Assert.Equal("CHANGED=X\nCOMPONENTS=pic1.gif;images/pic2.png\n", output.Replace("\r", ""));
        }

        [Fact]
        public void InsertSapKWLinkLinksTheSelectionOrSaysNothingIsSelected()
        {
            string path = User.NewFile("link.html", Page);
            User.Start(SapTests.StartFromSap(path), delegate(HtmlPadCtr form)
            {
                User.Editor(form).Select(Page.IndexOf("Hello"), 5);
                // Answer only starts a timer, so the dialog's answer is set up before the click
                // that opens it; the timer acts once the modal dialog shows.
                User.Answer("SAP Knowledge Warehouse", delegate(Form dialog)
                {
                    foreach (Control control in dialog.Controls)
                    {
                        if (control is TextBox)
                        {
                            control.Text = "KW:IO_4711";
                        }
                    }
                    User.Press(dialog, "OK");
                });
                User.Click(form, "kWFunctionsToolStripMenuItem", "insertSAPKWLinkToolStripMenuItem");
                // An empty selection; the message box that follows is answered with OK and its
                // text is recorded.
                User.Editor(form).Select(0, 0);
                User.AnswerMessage("OK");
                User.Click(form, "kWFunctionsToolStripMenuItem", "insertSAPKWLinkToolStripMenuItem");
                User.Click(form, "fileToolStripMenuItem", "exitToolStripMenuItem");
            });
            Assert.Contains("<p><a href=\"KW:IO_4711\">Hello</a> KW</p>", File.ReadAllText(path));
            Assert.Equal(new string[] { "Nothing selected" }, User.Messages);
        }

        [Fact]
        public void SourceViewHidesKWFunctionsAndDesignViewShowsThemAgain()
        {
            string path = User.NewFile("views.html", Page);
            bool inSource = true;
            bool inDesign = false;
            User.Start(SapTests.StartFromSap(path), delegate(HtmlPadCtr form)
            {
                // Setting Checked raises the stub's CheckedChanged handler, which fires
                // AfterSwitchToSource or AfterSwitchToDesign as a user's click would.
                User.Source(form).Checked = true;
                inSource = User.Item(form, "kWFunctionsToolStripMenuItem").Available;
                User.Source(form).Checked = false;
                inDesign = User.Item(form, "kWFunctionsToolStripMenuItem").Available;
                form.Close();
            });
            Assert.False(inSource);
            Assert.True(inDesign);
        }
    }
}
