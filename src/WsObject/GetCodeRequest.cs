/*
 * Asks for a code and carries both a phone number and an email string.
 */
namespace FFME.WsObject
{
    public class GetCodeRequest
    {
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
    }
}
