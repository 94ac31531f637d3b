/*
 * Submits a code with the phone number, email, movie id and projector code for verification.
 */
namespace FFME.WsObject
{
    public class VerifyCodeRequest
    {
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Code { get; set; }
        public string MovieId { get; set; }
        public string ProjectorCode { get; set; }
    }
}
