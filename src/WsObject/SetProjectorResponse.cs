/*
 * Wraps the result of a projector call as one raw, unparsed response string.
 */
namespace FFME.WsObject
{
    public class SetProjectorResponse
    {
        public string Response { get; set; }
    }
}
