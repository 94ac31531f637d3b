/*
 * Has the same shape as FeedBackResponse: a code, a message and a list of key-value entries.
 */
using System.Collections.Generic;

namespace FFME.WsObject
{
    public class SetLogResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public IList<Data> Data { get; set; }
    }

}
