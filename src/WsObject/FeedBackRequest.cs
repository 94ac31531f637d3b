/*
 * Carries the fields of one feedback submission as plain properties. Every field is a string
 * except the flag that marks a previous feedback.
 */
namespace FFME.WsObject
{
    public class FeedBackRequest
    {
        public string Token { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string NumberOfContacts { get; set; }
        public string MovieId { get; set; }
        public string country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Town { get; set; }
        /// <summary>
        /// Prices, counts and the file list are held as strings, so nothing here parses or
        /// validates them.
        /// </summary>
        public string TotalTicketPricesEkhtiyari { get; set; }
        public string TotalTicketPricesEjbari { get; set; }
        public string UnitCurrency { get; set; }
        public string TicketType { get; set; }
        public string FileList { get; set; }
        public bool IsPreviousFeedback { get; set; }
    }
}
