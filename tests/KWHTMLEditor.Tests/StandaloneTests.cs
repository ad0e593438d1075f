/*
 * Covers starts without SAP: the empty window and its menus, opening a file, saving a new
 * document, and closing with its saved state. It also covers the settings file of
 * Top;Left;Height;Width and its errors. Each test runs a script through User.Start and checks the
 * locals the script set once the program ends. The locals start at values that fail the asserts,
 * so a script that never runs cannot pass.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace KW_HtmlEditor.Tests
{
    public class StandaloneTests
    {
        private const string Page = "<html><body><p>Hello KW</p><img src=\"pic1.gif\"><img SRC='images/pic2.png'></body></html>";

        [Fact]
        public void StartOpensEmptyWindowWithFileAndShellMenusAtTheDefaultPlace()
        {
            bool open = false;
            bool kwFunctions = true;
            bool kwFunctionsAfterDesign = true;
            int shellEntries = -1;
            Rectangle bounds = Rectangle.Empty;
            string title = null;
            bool editorBelowMenu = false;
            // With no user settings file, the window is expected at the default place.
            File.Delete(User.SettingsFile);
            // Toggling source view on and off leaves the KW functions hidden here, unlike a SAP
            // start, where design view shows them again.
            User.Start(new string[0], delegate(HtmlPadCtr form)
            {
                open = User.Item(form, "fileToolStripMenuItem", "openToolStripMenuItem").Available;
                kwFunctions = User.Item(form, "kWFunctionsToolStripMenuItem").Available;
                shellEntries = User.Item(form, "shellToolStripMenuItem").DropDownItems.Count;
                bounds = form.Bounds;
                title = form.Text;
                editorBelowMenu = form.GetDHTMLControl().Top >= form.MainMenuStrip.Bottom;
                User.Source(form).Checked = true;
                User.Source(form).Checked = false;
                kwFunctionsAfterDesign = User.Item(form, "kWFunctionsToolStripMenuItem").Available;
                User.Click(form, "fileToolStripMenuItem", "exitToolStripMenuItem");
            });
            Assert.True(open);
            Assert.False(kwFunctions);
            Assert.False(kwFunctionsAfterDesign);
            Assert.Equal(0, shellEntries);
            // Rectangle takes x, y, width and height, so this is Left 100, Top 100, Width 1000 and
            // Height 850.
            Assert.Equal(new Rectangle(100, 100, 1000, 850), bounds);
            // No document is open yet; after Open the title is expected to be the file's path.
            Assert.Equal("", title);
            Assert.True(editorBelowMenu);
        }

        [Fact]
        public void OpenShowsTheChosenFileAndRefusesAMissingOne()
        {
            string path = User.NewFile("open.html", Page);
            string missing = Path.Combine(User.Folder, "missing.html");
            string text = null;
            string title = null;
            // The first Open loads the file. Reflection then turns off CheckFileExists on the
            // private openFileDialog1. The dialog therefore accepts the missing path, and the
            // program's own check has to report it.
            User.Start(new string[0], delegate(HtmlPadCtr form)
            {
                User.AnswerFile("Open", path);
                User.Click(form, "fileToolStripMenuItem", "openToolStripMenuItem");
                text = User.Editor(form).Text;
                title = form.Text;
                ((OpenFileDialog)typeof(HtmlPadCtr).GetField("openFileDialog1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).CheckFileExists = false;
                User.AnswerFile("Open", missing);
                User.AnswerMessage("OK");
                User.Click(form, "fileToolStripMenuItem", "openToolStripMenuItem");
                User.Click(form, "fileToolStripMenuItem", "exitToolStripMenuItem");
            });
            Assert.Equal(Page, text);
            Assert.Equal(path, title);
            Assert.Equal(new string[] { string.Concat("file '", missing, "' doesn't exist") }, User.Messages);
        }

        [Fact]
        public void SaveAsksANewDocumentForItsFileOnce()
        {
            string path = Path.Combine(User.Folder, "new.html");
            string documentFile = null;
            File.Delete(path);
            // Only the first save has a Save As answer waiting. If the second save asked again, no
            // one would answer and the watchdog would fail the test with a timeout.
            User.Start(new string[0], delegate(HtmlPadCtr form)
            {
                User.Editor(form).Text = "<p>first</p>";
                User.AnswerFile("Save As", path);
                User.Click(form, "fileToolStripMenuItem", "saveToolStripMenuItem");
                documentFile = Document.getInstance().GetFileName();
                User.Editor(form).Text = "<p>second</p>";
                User.Click(form, "fileToolStripMenuItem", "saveToolStripMenuItem");
                User.Click(form, "fileToolStripMenuItem", "exitToolStripMenuItem");
            });
            // Saving through the dialog stores the chosen path in the shared Document.
            Assert.Equal(path, documentFile);
            Assert.Equal("<p>second</p>", File.ReadAllText(path));
        }

        [Fact]
        public void ClosingTheWindowSavesEditsAndKeepsPlaceAndComponents()
        {
            string path = User.NewFile("close.html", Page);
            Rectangle bounds = Rectangle.Empty;
            // Closes through form.Close rather than Exit, after moving and resizing the window so
            // the saved bounds differ from the defaults.
            User.Start(new string[0], delegate(HtmlPadCtr form)
            {
                User.AnswerFile("Open", path);
                User.Click(form, "fileToolStripMenuItem", "openToolStripMenuItem");
                User.Editor(form).Text = string.Concat(Page, "<p>edited</p>");
                form.Top = 120;
                form.Height = 700;
                bounds = form.Bounds;
                form.Close();
            });
            Assert.Equal(string.Concat(Page, "<p>edited</p>"), File.ReadAllText(path));
            Assert.True(Document.getInstance().IsChanged());
            Assert.Equal("pic1.gif;images/pic2.png", Document.getInstance().GetComponents());
            // The bounds are written in Top;Left;Height;Width order, the same order the next test
            // reads.
            Assert.Equal(string.Concat(bounds.Top, ";", bounds.Left, ";", bounds.Height, ";", bounds.Width), File.ReadAllText(User.SettingsFile));
        }

        [Fact]
        public void SettingsComeFromTheFirstLineThatIsNoCommentAndAreChecked()
        {
            string defaults = Path.Combine(Path.GetDirectoryName(typeof(HtmlPadCtr).Assembly.Location), "KW_HtmlEditor.ini");
            Rectangle bounds = Rectangle.Empty;
            // The line starting with an apostrophe is skipped. 40;30;600;800 means Top 40, Left
            // 30, Height 600 and Width 800, which as a Rectangle gives x 30, y 40, width 800 and
            // height 600.
            File.WriteAllText(User.SettingsFile, "' Top;Left;Height;Width\n40;30;600;800\n");
            User.Start(new string[0], delegate(HtmlPadCtr form)
            {
                bounds = form.Bounds;
                form.Close();
            });
            Assert.Equal(new Rectangle(30, 40, 800, 600), bounds);
            // A single field instead of four is expected to bring the wrong-settings message.
            File.WriteAllText(User.SettingsFile, "100\n");
            // Answered ahead of Start; the timer first ticks once Program.Main runs the message
            // loop.
            User.AnswerMessage("OK");
            User.Start(new string[0], delegate(HtmlPadCtr form)
            {
                form.Close();
            });
            Assert.Equal(new string[] { "Wrong application settings in the KW_HtmlEditor.ini file" }, User.Messages);
            File.Delete(User.SettingsFile);
            // With neither the user's file nor KW_HtmlEditor.ini beside the assembly, the
            // missing-file message is expected. The finally block puts the defaults back even when
            // Start throws.
            File.Move(defaults, string.Concat(defaults, ".away"));
            try
            {
                User.AnswerMessage("OK");
                User.Start(new string[0], delegate(HtmlPadCtr form)
                {
                    form.Close();
                });
            }
            finally
            {
                File.Move(string.Concat(defaults, ".away"), defaults);
            }
            Assert.Equal(new string[] { "Settings file doesn't exist" }, User.Messages);
        }
    }
}
