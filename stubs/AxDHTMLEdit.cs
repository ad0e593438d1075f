// Stand-in for Microsoft's DHTML Edit control (ActiveX, interop AxDHTMLEDLib/DHTMLEDLib) and the mshtml interfaces
// that the form names; only the members that it uses. The form keeps this control hidden.
using System.ComponentModel;
using System.Windows.Forms;
using mshtml;

namespace AxDHTMLEDLib
{
    public class AxDHTMLEdit : Control, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace DHTMLEDLib
{
    public interface IDHTMLEdit
    {
        IHTMLDocument2 DOM { get; }
    }
}

namespace mshtml
{
    public interface IHTMLDocument2
    {
        IHTMLSelectionObject selection { get; }
    }

    public interface IHTMLSelectionObject
    {
        string type { get; }
    }

    public interface IHTMLElementCollection
    {
    }
}
