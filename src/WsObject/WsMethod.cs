/*
 * Enumerates twelve web service operation names, three of which end in 2.
 */
namespace FFME.WsObject
{
    public enum WsMethod
    {
        GetCode,
        VerifyCode,
        SetLog,
        GetLog,
        GetMovies,
        FeedBack,
        SetProjector,
        GetCode2,
        FeedBack2,
        GetUploadToken,
        UploadFileFeedback,
        UploadFileFeedack2
    }
}
