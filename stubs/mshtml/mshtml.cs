// Stand-in for the mshtml interop library (see README.md): declarations only. Mono's WebBrowser has
// no engine here, so nothing implements them.
namespace mshtml
{
    public interface IHTMLDocument2
    {
        IHTMLSelectionObject selection { get; }
    }

    public interface IHTMLSelectionObject
    {
        object createRange();
    }

    public interface IHTMLTxtRange
    {
        string text { get; }
    }
}
