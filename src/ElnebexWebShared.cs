namespace Elnebex.Web.Shared;

/// <summary>Where the client runs: in the browser, or prerendered.</summary>
public class ElnebexClientInfo
{
    /// <summary>
    /// False while prerendering; pages skip browser-only work then.
    /// </summary>
    public bool IsClientSide { get; set; }
}

/// <summary>The client's settings, filled by Program from wwwroot/appsettings.json.</summary>
public class ElnebexWebClientConf
{
    public static readonly ElnebexWebClientConf Default = new();

    /// <summary>The image service's API.</summary>
    public string ApiUrl { get; set; } = "http://127.0.0.1:5080";

    /// <summary>The image service's static file host.</summary>
    public string StaticUrl { get; set; } = "http://127.0.0.1:5080/static";

    public string TurnstileSiteKey { get; set; } = "";
}
