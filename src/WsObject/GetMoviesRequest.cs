/*
 * Requests movie data and sends a token and a movie identifier string.
 */
namespace FFME.WsObject
{
    public class GetMoviesRequest
    {
        public string Token { get; set; }
        public string MovieId { get; set; }
    }
}
