/*
 * Response to a movie query whose single Data entry holds JSON text when its key is "Movies".
 * MovieList parses that text into movies, and MovieName reads the first of them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace FFME.WsObject
{
    public class GetMoviesResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public Data Data { get; set; }
        /// <summary>
        /// Parses the text again on every read, so each access builds a new list.
        /// </summary>
        public IList<Movie> MovieList
        {
            get
            {
                // A missing entry or any key other than "Movies" yields null.
                if (Data != null)
                    if (Data.Key == "Movies")
                        return JsonConvert.DeserializeObject<IList<Movie>>(Data.Value.ToString());
                return null;
            }
        }

        public string MovieName
        {
            get
            {
                if (Data != null)
                {
                    IList<Movie> movies = MovieList;
                    // Returns an empty string, not null, when there is no list or the list is
                    // empty.
                    if (movies != null && movies.Count > 0)
                        return movies[0].Name;
                }
                return String.Empty;
            }
        }
    }
}
