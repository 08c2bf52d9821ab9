namespace Elnebex.Web.Client.Shared.Ads;

/// <summary>A video ad shown while a free job runs.</summary>
public interface IVideoAdComponent
{
    /// <summary>
    /// FreestarPrimis implements this by creating its player anew.
    /// </summary>
    void SmartRefreshAd();
    void ScheduleClosing();
}
