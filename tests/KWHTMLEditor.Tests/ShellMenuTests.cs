/*
 * Tests the Shell menu against verbs registered for the tests' .kwtest type. The first test runs a
 * verb from a SAP start. It expects the document saved before the command, the window disabled
 * while the notice is open, and the file reloaded on OK. The second test starts without arguments
 * and expects the messages for a missing language, a verb without a command and a deleted file.
 * xUnit makes a new instance for each test, so the keys are registered and removed around every
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace KW_HtmlEditor.Tests
{
    // Registers verbs for a file type of the tests' own (.kwtest) in HKEY_CLASSES_ROOT, and removes them afterwards.
    public class ShellMenuTests : IDisposable
    {
        private const string Page = "<html><body><p>Hello KW</p></body></html>";

        private const string Launched = "You have launched an external application. If you want to resume your KW HTML Editor session and reload the document please click the button OK";

        public ShellMenuTests()
        {
            Registry.ClassesRoot.CreateSubKey(".kwtest").SetValue("", "kwtest.file");
            Registry.ClassesRoot.CreateSubKey("kwtest.file\\shell\\replace").SetValue("", "Replace Hello");
            // The verb's default value is its menu text. The stub replaces %1 with the document
            // path before the command goes to /bin/sh.
            Registry.ClassesRoot.CreateSubKey("kwtest.file\\shell\\replace\\command").SetValue("", "sed -i s/Hello/Servus/g \"%1\"");
            // A verb key with no command subkey; it is listed under its key name and fails with
            // code 31.
            Registry.ClassesRoot.CreateSubKey("kwtest.file\\shell\\nocommand");
        }

        public void Dispose()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(".kwtest");
            Registry.ClassesRoot.DeleteSubKeyTree("kwtest.file");
        }

        [Fact]
        public void ShellVerbRunsOnTheSavedDocumentAndOKReloadsIt()
        {
            string path = User.NewFile("shell.kwtest", Page);
            List<string> entries = new List<string>();
            bool disabled = false;
            string reloaded = null;
            string output = null;
            output = User.Start(new string[] { "-aSAP_KW_HTMLEDITOR", string.Concat("FILENAME=", path), "LANGUAGE=EN" }, delegate(HtmlPadCtr form)
            {
                foreach (ToolStripItem item in User.Item(form, "shellToolStripMenuItem").DropDownItems)
                {
                    entries.Add(item.Text);
                }
                // Unsaved text; the reloaded result shows it went through sed, so it was saved
                // before the command ran.
                User.Editor(form).AppendText("<p>Hello again</p>");
                User.Answer("KW HTML Editor", delegate(Form box)
                {
                    // The command runs in its own process, so the box is answered only once sed
                    // has changed the file, and the disabled state is read while the box is still
                    // open.
                    User.WaitFor(delegate { return File.ReadAllText(path).Contains("Servus again"); });
                    disabled = !form.MainMenuStrip.Enabled && !form.GetDHTMLControl().Visible;
                    User.Press(box, "OK");
                });
                ShellMenuTests.Choose(form, "Replace Hello");
                reloaded = User.Editor(form).Text;
                User.AnswerMessage("Cancel");
                ShellMenuTests.Choose(form, "Replace Hello");
            });
            entries.Sort();
            Assert.Equal(new string[] { "nocommand", "Replace Hello" }, entries);
            Assert.True(disabled);
            // Both Hello became Servus: the one from the file and the one appended in the editor.
            Assert.Equal("<html><body><p>Servus KW</p></body></html><p>Servus again</p>", reloaded);
            Assert.StartsWith("CHANGED=X", output);
        }

        [Fact]
        public void ShellCallFailsWithoutCommandOrFileAndReloadNeedsTheLanguage()
        {
            string path = User.NewFile("standalone.kwtest", Page);
            // No arguments, so there is no handle. The two OKs answer the launch notice and the
            // refused reload. WaitFor lets the first sed finish before the file is deleted, so the
            // last choice meets a missing file.
            User.Start(new string[0], delegate(HtmlPadCtr form)
            {
                User.AnswerFile("Open", path);
                User.Click(form, "fileToolStripMenuItem", "openToolStripMenuItem");
                User.AnswerMessage("OK", "OK");
                ShellMenuTests.Choose(form, "Replace Hello");
                User.AnswerMessage("OK");
                ShellMenuTests.Choose(form, "nocommand");
                User.WaitFor(delegate { return File.ReadAllText(path).Contains("Servus"); });
                File.Delete(path);
                User.AnswerMessage("OK");
                ShellMenuTests.Choose(form, "Replace Hello");
                User.Click(form, "fileToolStripMenuItem", "exitToolStripMenuItem");
            });
            Assert.Equal(new string[] { Launched, "Reload of document not possible.", "Shell call impossible, Err = 31", "Shell call impossible: file doesn't exists" }, User.Messages);
        }

        /// <summary>
        /// The last item with the text wins. If none matches, a null reference exception follows,
        /// which the surrounding Answer records as the test's failure.
        /// </summary>
        private static void Choose(HtmlPadCtr form, string entry)
        {
            ToolStripItem chosen = null;
            foreach (ToolStripItem item in User.Item(form, "shellToolStripMenuItem").DropDownItems)
            {
                if (item.Text == entry)
                {
                    chosen = item;
                }
            }
            chosen.PerformClick();
        }
    }
}
