/*
 * Wraps the result of a log query as one raw, unparsed response string.
 */
namespace FFME.WsObject
{
    public class GetLogResponse
    {
        public string Response { get; set; }
    }
}
