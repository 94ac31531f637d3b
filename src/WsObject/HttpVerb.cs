/*
 * Enumerates four HTTP request methods: GET, POST, PUT and DELETE.
 */
namespace FFME.WsObject
{
    public enum HttpVerb
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
