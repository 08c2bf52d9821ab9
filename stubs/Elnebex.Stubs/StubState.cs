// Stand-in for the image service's account servers: accounts, login links, API keys, the ledger
// and the stored files of paid jobs, all kept in memory.
using System.Collections.Concurrent;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using Elnebex.Lib.Objects.Enums;
using Elnebex.Lib.Objects.Records;

namespace Elnebex.Stubs;

public class StubAccount
{
    public string Id { get; } = Guid.NewGuid().ToString("N");
    public string Email { get; init; } = "";
    public List<ElnebexEntry> Ledger { get; } = new();
    public decimal Balance => Ledger.Count == 0 ? 0 : Ledger[^1].Balance;
}

public record StubLink(string Email, string ClientTokenHash, DateTime Expires)
{
    public bool Used { get; set; }
}

public record StubFile(string ContentType, byte[] Data, string Filename);

public class StubState
{
    public static readonly TimeSpan LinkLifetime = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan RequestWindow = TimeSpan.FromMinutes(10);
    public const int MaxRequestsPerWindow = 3;

    private readonly object _lock = new();
    private readonly Dictionary<string, StubAccount> _accountsByEmail = new();
    private readonly Dictionary<string, StubAccount> _accountsByKey = new();
    private readonly Dictionary<string, List<DateTime>> _linkRequests = new();

    /// <summary>Login links by token: printed to the console in place of the e-mail.</summary>
    public ConcurrentDictionary<string, StubLink> Links { get; } = new();
    public ConcurrentDictionary<string, StubFile> Files { get; } = new();
    public ConcurrentDictionary<string, ConcurrentDictionary<string, bool>> Votes { get; } = new();
    public ConcurrentQueue<string> Probes { get; } = new();

    /// <summary>Tokens of the stand-in captcha script (stubs/web/turnstile.js).</summary>
    public static bool IsCaptchaToken(string? token) => token?.StartsWith("stand-in-") == true;

    public static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    public (MagicRequestStatus, string?) RequestLink(string email, string clientTokenHash, string? captcha)
    {
        if (!MailAddress.TryCreate(email, out _))
            return (MagicRequestStatus.ERROR_INVALID_EMAIL, null);
        if (!IsCaptchaToken(captcha))
            return (MagicRequestStatus.ERROR_INVALID_TURNSTILE, null);
        if (clientTokenHash.Length != 64 || !clientTokenHash.All(Uri.IsHexDigit))
            return (MagicRequestStatus.ERROR_INVALID_CLIENT_TOKEN_HASH, null);
        lock (_lock)
        {
            var now = DateTime.UtcNow;
            var recent = _linkRequests.TryGetValue(email.ToLowerInvariant(), out var l) ? l : _linkRequests[email.ToLowerInvariant()] = new();
            recent.RemoveAll(t => now - t > RequestWindow);
            if (recent.Count >= MaxRequestsPerWindow)
                return (MagicRequestStatus.ERROR_TOO_MANY_RECENT_REQUESTS, null);
            recent.Add(now);
        }
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        Links[token] = new StubLink(email, clientTokenHash, DateTime.UtcNow + LinkLifetime);
        return (MagicRequestStatus.SUCCESS, token);
    }

    /// <summary>An API key for the link's account, once, and only on the device whose secret hashes to the link's.</summary>
    public string? Redeem(string? token, string localSecret)
    {
        if (token == null || !Links.TryGetValue(token, out var link) || link.Used || link.Expires < DateTime.UtcNow
            || !string.Equals(Hash(localSecret), link.ClientTokenHash, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        link.Used = true;
        return CreateKey(GetOrCreateAccount(link.Email));
    }

    public StubAccount GetOrCreateAccount(string email)
    {
        lock (_lock)
        {
            if (_accountsByEmail.TryGetValue(email.ToLowerInvariant(), out var account))
                return account;
            account = new StubAccount { Email = email };
            _accountsByEmail[email.ToLowerInvariant()] = account;
            AddEntry(account, "open", 0m, new());
            return account;
        }
    }

    public string CreateKey(StubAccount account)
    {
        var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
        lock (_lock) _accountsByKey[key] = account;
        return key;
    }

    public StubAccount? FindByKey(string? key)
    {
        lock (_lock) return key != null && _accountsByKey.TryGetValue(key, out var a) ? a : null;
    }

    public ElnebexEntry AddEntry(StubAccount account, string type, decimal amount, Dictionary<string, string> meta)
    {
        lock (_lock)
        {
            var entry = new ElnebexEntry
            {
                _id = Guid.NewGuid().ToString("N"),
                UserId = account.Id,
                Index = account.Ledger.Count,
                Time = DateTime.UtcNow,
                Type = type,
                Amount = amount,
                Balance = account.Balance + amount,
                Meta = meta,
            };
            account.Ledger.Add(entry);
            return entry;
        }
    }

    /// <summary>Credits an account. Only tests call it: the billing stand-in never does.</summary>
    public ElnebexEntry Credit(string email, decimal amount) =>
        AddEntry(GetOrCreateAccount(email), "deposit", amount, new() { ["stripe.sessionId"] = "test_" + Guid.NewGuid().ToString("N") });

    public string StoreFile(string contentType, byte[] data, string filename)
    {
        var id = Guid.NewGuid().ToString("N");
        Files[id] = new StubFile(contentType, data, filename);
        return id;
    }
}
