/*
 * Describes one error as a numeric code, a message and attached key-value entries.
 */
using System.Collections.Generic;

namespace FFME.WsObject
{
    public class Error
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public IList<Data> Data { get; set; }

    }
}
