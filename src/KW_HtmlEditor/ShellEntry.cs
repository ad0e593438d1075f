/*
 * Holds a menu entry's text together with its command; the constructor sets both and they are only
 * read afterwards.
 */
namespace KW_HtmlEditor
{
    public class ShellEntry
    {
        private string menuEntry;

        private string menuCommand;

        public ShellEntry(string entry, string command)
        {
            this.menuEntry = entry;
            this.menuCommand = command;
        }

        public string GetMenuEntry()
        {
            return this.menuEntry;
        }

        public string GetMenuCommand()
        {
            return this.menuCommand;
        }
    }
}
