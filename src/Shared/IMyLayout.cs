namespace Elnebex.Web.Client.Shared;

/// <summary>The layout that shows the page's title in the app bar.</summary>
public interface IMyLayout
{
    /// <summary>
    /// Pages call this to replace the title shown in the app bar.
    /// </summary>
    void SetTitle(string title);
}
