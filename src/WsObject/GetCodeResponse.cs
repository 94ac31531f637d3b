/*
 * Response holding a status code, a message and a single key-value entry rather than a list.
 */
namespace FFME.WsObject
{
    public class GetCodeResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public Data Data { get; set; }
    }
}
