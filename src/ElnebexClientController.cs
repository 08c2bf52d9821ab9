/*
 * Holds the client state that every page shares and keeps its persistent part in the browser's
 * local storage under a single key. The constructor loads that part, creates a device secret if
 * none is stored, and starts fetching the last ledger entry when an API key is present. Methods
 * that change a stored field call Save and then StateChanged, so the new value survives a reload
 * and every OnStateChange listener redraws. Ledger entries come from the account API or from a
 * paid job's response headers, and both pass through TryUpdateEntry, which keeps only the newest.
 * The device secret also gives the login-link hash and the experiment split.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Blazored.LocalStorage;
using Elnebex.Lib.Objects.Api;
using Elnebex.Lib.Objects.Records;
using Elnebex.Web.Client.Api;
using MudBlazor;

namespace Elnebex.Web.Client;

/// <summary>The client's state and its calls to the API, shared by every page.</summary>
public class ElnebexClientController
{
    private const string StorageKey = "com.elnebex.state";
    public const string HeaderTxIndex = "x-tx-index";
    public const string HeaderTxBalance = "x-tx-balance";

    private readonly ISyncLocalStorageService _storage;
    private readonly ISnackbar _snackbar;

    public ElnebexClientController(HttpClient http, ISyncLocalStorageService storage, ISnackbar snackbar)
    {
        Http = http;
        _storage = storage;
        _snackbar = snackbar;
        // The account client gets a lambda rather than the key itself, so it can see the key as it
        // stands after a later login or logout; at construction time the key may still be null.
        AccountApiClient = new ElnebexAccountApiClient(http, () => State.Persistent.ApiKey);
        WorkApiClient = new ElnebexWorkApiClient(http);

        // State is already built by its initializer here. A missing storage item falls back to a
        // new PersistentState with an empty secret, which the next step fills.
        State.Persistent = _storage.GetItem<PersistentState>(StorageKey) ?? new PersistentState();
        if (string.IsNullOrEmpty(State.Persistent.LocalSecret))
        {
            // 32 random bytes become a 64-character hex string. It is saved at once so the device
            // keeps the same secret on later visits, and the login hash and experiment sides
            // depend on that.
            State.Persistent.LocalSecret = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            Save();
        }
        if (IsLoggedIn())
        {
            // The task is discarded on purpose: RefreshLastEntry catches its own exceptions, so a
            // failed fetch is only logged.
            _ = RefreshLastEntry();
        }
    }

    public HttpClient Http { get; }
    public ElnebexAccountApiClient AccountApiClient { get; }
    public ElnebexWorkApiClient WorkApiClient { get; }
    public ClientState State { get; } = new();

    public event Action<ClientState>? OnStateChange;

    /// <summary>Run was clicked: the argument is true for a paid job.</summary>
    public event Action<bool>? OnFunctionCallRequested;

    public void StateChanged() => OnStateChange?.Invoke(State);

    private void Save() => _storage.SetItem(StorageKey, State.Persistent);

    public bool IsLoggedIn() => State.Persistent.ApiKey != null;

    public void LoginWithKey(string apiKey)
    {
        State.Persistent.ApiKey = apiKey;
        Save();
        StateChanged();
        // The new account's balance arrives later through RefreshLastEntry; until then LastEntry
        // stays null.
        _ = RefreshLastEntry();
    }

    public void Logout()
    {
        State.Persistent.ApiKey = null;
        // The old account's entry must go: its index could be higher than the new account's, and
        // TryUpdateEntry would then refuse the new entries.
        State.LastEntry = null;
        Save();
        StateChanged();
    }

    /// <summary>Fetches the account's last ledger entry: its balance and index.</summary>
    private async Task RefreshLastEntry()
    {
        try
        {
            var apiKey = State.Persistent.ApiKey;
            var call = new GetAccountTxLast();
            await AccountApiClient.Call(call);
            // If a logout or another login happened during the await, the answer belongs to a
            // different account and is dropped.
            if (State.Persistent.ApiKey == apiKey)
            {
                TryUpdateEntry(call.Output);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"Failed to fetch the last entry: {e.Message}");
        }
    }

    /// <summary>Keeps the entry if it is newer than the one known.</summary>
    public void TryUpdateEntry(ElnebexEntry? entry)
    {
        // An entry with an equal index replaces the known one, and a lower index is ignored. For
        // example, with index 7 known, header index 9 is kept, and a late fetch answering 8 is
        // then dropped.
        if (entry == null || (State.LastEntry != null && entry.Index < State.LastEntry.Index))
        {
            return;
        }
        State.LastEntry = entry;
        StateChanged();
    }

    public async Task<UserInfo?> RefreshUserInfo()
    {
        // Unlike RefreshLastEntry, exceptions from the call reach the caller.
        if (!IsLoggedIn())
        {
            return null;
        }
        var call = new GetUserInfo();
        await AccountApiClient.Call(call);
        return call.Output;
    }

    public void Display(string message, Severity severity = Severity.Normal) => _snackbar.Add(message, severity);

    public void DisplayError(Exception e)
    {
        Console.WriteLine(e);
        _snackbar.Add($"Error: {e.Message}", Severity.Error);
    }

    public bool IsPowerMode() => State.Persistent.PowerMode;

    public bool IsFreeMode() => !IsPowerMode();

    public void UpdatePowerMode(bool powerMode)
    {
        // Returning early avoids a needless storage write and redraw.
        if (State.Persistent.PowerMode == powerMode)
        {
            return;
        }
        State.Persistent.PowerMode = powerMode;
        Save();
        StateChanged();
    }

    public void UpdateQuote(decimal? quote)
    {
        if (State.Quote == quote)
        {
            return;
        }
        State.Quote = quote;
        StateChanged();
    }

    public void RequestCall() => OnFunctionCallRequested?.Invoke(IsPowerMode());

    // A page that replaces another registers before the other unregisters
    private int _registeredFunctions;

    public void RegisterNewFunction(string? functionId)
    {
        // Pages are counted, not stored. If page B registers (count 2) before page A unregisters
        // (count 1), B's function stays active, and only the last unregister clears the function
        // and its quote.
        _registeredFunctions++;
        State.CurrentActiveFunction = functionId;
        StateChanged();
    }

    public void UnregisterFunction()
    {
        if (--_registeredFunctions > 0)
        {
            return;
        }
        State.CurrentActiveFunction = null;
        State.Quote = null;
        StateChanged();
    }

    public bool IsFunctionActive() => State.CurrentActiveFunction != null;

    /// <summary>Hash of this device's secret, sent with a login link request.</summary>
    public string GetClientTokenHash() =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(State.Persistent.LocalSecret)));

    public string? GetRawLocalStorage(string key) => _storage.GetItemAsString(key);

    /// <summary>Each device falls in one half of an experiment, from its secret.</summary>
    private bool IsInExperiment(string name) =>
        SHA256.HashData(Encoding.UTF8.GetBytes(State.Persistent.LocalSecret + name))[0] % 2 == 0;

    /// <summary>
    /// Each side comes from the parity of the first hash byte of the secret plus the experiment
    /// name. A device stays on the same side of a given experiment while its secret is unchanged,
    /// and different names can split devices differently.
    /// </summary>
    public bool ExperimentIsPrimisFloat() => IsInExperiment("primis_float");

    public bool ExperimentIsFooter() => IsInExperiment("footer");

    /// <summary>The ledger entry of a paid job, as its answer's headers give it.</summary>
    public static ElnebexEntry? ExtractEntryFromHeaders(HttpResponseHeaders headers)
    {
        // Both headers are needed. Only Index and Balance are set on the new entry, so its Time,
        // Type and Amount keep their defaults, and a value that does not parse throws.
        if (!headers.TryGetValues(HeaderTxIndex, out var index) || !headers.TryGetValues(HeaderTxBalance, out var balance))
        {
            return null;
        }
        return new ElnebexEntry
        {
            Index = long.Parse(index.First(), CultureInfo.InvariantCulture),
            Balance = decimal.Parse(balance.First(), CultureInfo.InvariantCulture),
        };
    }
}
