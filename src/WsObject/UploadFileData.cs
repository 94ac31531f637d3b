/*
 * Describes one stored file: a numeric ID, its PicName, Descryption, FileAddress and PicType, and
 * a numeric UserId.
 */
namespace FFME.WsObject
{
    public class UploadFileData
    {
        public int ID { get; set; }
        public string PicName { get; set; }
        public string Descryption { get; set; }
        public string FileAddress { get; set; }
        public string PicType { get; set; }
        public int UserId { get; set; }
    }
}
