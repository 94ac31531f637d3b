/*
 * Sends a projector code together with a token, both held as strings.
 */
namespace FFME.WsObject
{
    public class SetProjectorRequest
    {
        public string Token { get; set; }
        public string ProjectorCode { get; set; }
    }
}
