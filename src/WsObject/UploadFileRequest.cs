/*
 * Pairs an upload key with a link to the file.
 */
namespace FFME.WsObject
{
    public class UploadFileRequest
    {
        public string UploadKey { get; set; }
        public string FileLink { get; set; }
    }
}
