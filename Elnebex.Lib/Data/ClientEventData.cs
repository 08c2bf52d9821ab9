using System.Text.Json.Nodes;

namespace Elnebex.Lib.Data;

/// <summary>An event reported by the web client to the probe endpoint.</summary>
public record ClientEventData(string Source, string EventId, JsonNode? Data = null);
