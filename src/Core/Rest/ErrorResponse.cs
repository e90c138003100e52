/*
 * The error body from the REST service: a code, a message and the parameter it names, each bound
 * by lowercase key.
 */
using Newtonsoft.Json;

namespace Core.Rest;

public class ErrorResponse
{
    [JsonProperty("code")]
    public string Code { get; set; }
    [JsonProperty("message")]
    public string Message { get; set; }
    [JsonProperty("parameter")]
    public string Parameter { get; set; }
}
