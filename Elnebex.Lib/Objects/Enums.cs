/*
 * Outcome of a login-link request, written to and read from JSON by its member name.
 */
using System.Text.Json.Serialization;

namespace Elnebex.Lib.Objects.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum MagicRequestStatus
{
    SUCCESS,
    ERROR_INVALID_EMAIL,
    ERROR_INVALID_TURNSTILE,
    ERROR_TOO_MANY_RECENT_REQUESTS,
    ERROR_INVALID_CLIENT_TOKEN_HASH,
}
