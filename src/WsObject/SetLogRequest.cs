/*
 * Records one log event for a movie, with the token, movie id, event, type and description all
 * held as strings.
 */
using System;

namespace FFME.WsObject
{
    public class SetLogRequest
    {
        public string Token { get; set; }
        public string MovieId { get; set; }
        public string Event { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
    }
}
