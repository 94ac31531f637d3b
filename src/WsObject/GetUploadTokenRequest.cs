/*
 * Requests an upload token and sends a token, a title and a description string.
 */
namespace FFME.WsObject
{
    public class GetUploadTokenRequest
    {
        public string Token { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
    }
}
