using Elnebex.Lib.Objects.Records;

namespace Elnebex.Web.Client;

/// <summary>What is kept in the browser's local storage across visits.</summary>
public class PersistentState
{
    /// <summary>
    /// Null means logged out; IsLoggedIn checks only this.
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>Secret of this device: a login link only works on the device that asked for it.</summary>
    public string LocalSecret { get; set; } = "";

    public bool PowerMode { get; set; }
}

/// <summary>
/// Lives for the page; only Persistent is written to local storage.
/// </summary>
public class ClientState
{
    public PersistentState Persistent { get; set; } = new();

    /// <summary>Last known ledger entry of the account: its balance and index.</summary>
    public ElnebexEntry? LastEntry { get; set; }

    /// <summary>Function whose page is open, if any.</summary>
    public string? CurrentActiveFunction { get; set; }

    /// <summary>Price of the current form in Power Mode.</summary>
    public decimal? Quote { get; set; }
}
