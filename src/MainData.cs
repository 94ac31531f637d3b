namespace FFME
{
    /// <summary>
    /// State of the current session: the sign-in token and user, and the movie that is open.
    /// </summary>
    public static class MainData
    {
        public static string Token { get; set; }
        public static string User { get; set; }
        public static string MovieId { get; set; }
        public static string MovieName { get; set; }
    }
}
