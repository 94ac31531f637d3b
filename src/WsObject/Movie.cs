namespace FFME.WsObject
{
    /// <summary>
    /// One movie of the "Movies" entry of a GetMovies reply.
    /// </summary>
    public class Movie
    {
        public string Name { get; set; }
    }
}
