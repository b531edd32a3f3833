namespace Common.Core.Interfaces
{
    /// <summary>
    /// Rewrites the links in HtmlView's text; registered with DependencyService.
    /// </summary>
    public interface ILinkReplacer
    {
        string Exec(string text);
    }
}
