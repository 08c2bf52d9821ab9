/*
 * Describes each account API call as an object that carries its HTTP method, route, request body
 * and the type of its answer. A caller creates a call and sets Input, then hands it to the account
 * client. The client reads the route and body through IApiCall, sends them, and stores the decoded
 * answer with SetOutput, after which Output holds it. The records and classes around the calls are
 * the request and answer shapes they carry.
 */
using Elnebex.Lib.Objects.Enums;
using Elnebex.Lib.Objects.Records;

namespace Elnebex.Lib.Objects.Api;

/// <summary>A call of the account API: its route, what it sends and what it gets back.</summary>
public interface IApiCall
{
    HttpMethod Method { get; }
    string Path { get; }
    object? InputObject { get; }
    Type OutputType { get; }
    void SetOutput(object? output);
}

/// <summary>
/// The explicit IApiCall members expose the typed Input and Output as object and Type, so one
/// client method serves every call; SetOutput casts, so an output of another type throws
/// InvalidCastException.
/// </summary>
public abstract class ApiCall<TIn, TOut> : IApiCall
{
    public TIn? Input { get; set; }
    public TOut? Output { get; set; }
    public abstract HttpMethod Method { get; }
    public abstract string Path { get; }
    object? IApiCall.InputObject => Input;
    Type IApiCall.OutputType => typeof(TOut);
    void IApiCall.SetOutput(object? output) => Output = (TOut?)output;
}

/// <summary>Which ledger entries to list.</summary>
public class TxFilter
{
    /// <summary>
    /// Marked for JSON so that deserialization uses this empty constructor and then the setters,
    /// not the constructor with parameters.
    /// </summary>
    [System.Text.Json.Serialization.JsonConstructor]
    public TxFilter()
    {
    }

    /// <summary>
    /// resultsPerPage becomes Count, and Descending is left false.
    /// </summary>
    public TxFilter(long? fromIndex, long? toIndex, DateTime? fromTime, DateTime? toTime, string? type,
        int resultsPerPage, bool requiresValidation)
    {
        FromIndex = fromIndex;
        ToIndex = toIndex;
        FromTime = fromTime;
        ToTime = toTime;
        Type = type;
        Count = resultsPerPage;
        RequiresValidation = requiresValidation;
    }

    public long? FromIndex { get; set; }
    public long? ToIndex { get; set; }
    public DateTime? FromTime { get; set; }
    public DateTime? ToTime { get; set; }
    public string? Type { get; set; }
    public bool Descending { get; set; }
    public int Count { get; set; }
    public bool RequiresValidation { get; set; }
}

public class PostAccountTx : ApiCall<TxFilter, ElnebexEntry[]>
{
    public override HttpMethod Method => HttpMethod.Post;
    public override string Path => "account/tx";
}

/// <summary>
/// When Input is left null, the client sends this GET without a body.
/// </summary>
public class GetAccountTxLast : ApiCall<object, ElnebexEntry>
{
    public override HttpMethod Method => HttpMethod.Get;
    public override string Path => "account/tx/last";
}

public record UserInfo(string _id, string Email);

public class GetUserInfo : ApiCall<object, UserInfo>
{
    public override HttpMethod Method => HttpMethod.Get;
    public override string Path => "account/user";
}

public record CreateKeyRequest(int? Days, string? CaptchaToken);

public record CreateKeyResult(string ApiKey);

public class PostCreateKey : ApiCall<CreateKeyRequest, CreateKeyResult>
{
    public override HttpMethod Method => HttpMethod.Post;
    public override string Path => "account/key";
}

public record MagicAuthRequest(string Email, string ClientTokenHash, string TurnstileToken);

public record AuthResponse(MagicRequestStatus Status);

public class PostAuthLinkRequest : ApiCall<MagicAuthRequest, AuthResponse>
{
    public override HttpMethod Method => HttpMethod.Post;
    public override string Path => "auth/link";
}

/// <summary>Redeems a login link's token on the device that asked for it.</summary>
public record AuthRedeem(string LocalSecret, string? Token);

/// <summary>
/// ApiKey is nullable, so a redeem answer may carry no key.
/// </summary>
public record AuthRedeemResult(string? ApiKey);

public class PostAuthRedeem : ApiCall<AuthRedeem, AuthRedeemResult>
{
    public override HttpMethod Method => HttpMethod.Post;
    public override string Path => "auth/redeem";
}

/// <summary>Answer to a paid job stored in the ledger.</summary>
public class JobSubmitResponse
{
    public ElnebexEntry? Tx { get; set; }
}

/// <summary>A stored file of a job, as the API serves it.</summary>
public class HttpFile
{
    /// <summary>
    /// A single shared instance with empty Data and no content type or headers; every use refers to
    /// the same object.
    /// </summary>
    public static readonly HttpFile Deleted = new();

    public string? ContentType { get; set; }
    /// <summary>
    /// Empty rather than null when nothing was set.
    /// </summary>
    public byte[] Data { get; set; } = Array.Empty<byte>();
    public Dictionary<string, IEnumerable<string>>? Headers { get; set; }
}

public record DepositRequest(decimal Amount);

/// <summary>Where to pay the deposit.</summary>
public record DepositResult(string Url);

public class PostDeposit : ApiCall<DepositRequest, DepositResult>
{
    public override HttpMethod Method => HttpMethod.Post;
    public override string Path => "account/deposit";
}
