/*
 * Requests logs and sends a token, a type string and an integer count.
 */
using System;

namespace FFME.WsObject
{
    public class GetLogRequest
    {
        public string Token { get; set; }
        public string Type { get; set; }
        public int Count { get; set; }
    }
}
