using System.Globalization;

namespace Elnebex.Lib.Objects.Records;

/// <summary>One entry of an account's ledger: a deposit, a paid job, a dispute...</summary>
public class ElnebexEntry
{
    public string? _id { get; set; }
    public string? UserId { get; set; }
    /// <summary>Position in the account's ledger, from 0.</summary>
    public long Index { get; set; }
    public DateTime Time { get; set; }
    public string? Type { get; set; }
    public decimal Amount { get; set; }
    /// <summary>Balance after this entry.</summary>
    public decimal Balance { get; set; }
    public Dictionary<string, string>? Meta { get; set; }

    public bool HasMeta(params string[] keys) => Meta != null && keys.All(Meta.ContainsKey);

    public string? GetMeta(string key) => Meta?.GetValueOrDefault(key);

    public bool GetMetaAsBool(string key) => bool.TryParse(GetMeta(key), out var b) && b;

    public decimal? GetMetaAsDecimal(string key) =>
        decimal.TryParse(GetMeta(key), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : null;
}
