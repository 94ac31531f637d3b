/*
 * Response to a feedback call: a status code, a message and a list of key-value entries.
 */
using System.Collections.Generic;

namespace FFME.WsObject
{
    public class FeedBackResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public IList<Data> Data { get; set; }

    }
}
