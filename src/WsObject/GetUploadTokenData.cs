/*
 * Holds a single upload key string; UploadFileRequest has a field of the same name.
 */
namespace FFME.WsObject
{
    public class GetUploadTokenData
    {
        public string UploadKey { get; set; }
    }
}
