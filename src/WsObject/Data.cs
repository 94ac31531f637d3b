/*
 * Holds one key-value entry, the payload unit used by the response classes here.
 */
namespace FFME.WsObject
{
    public class Data
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }
}
