/*
 * Request body carrying the session token for a credit-balance query.
 */
namespace SMSPanel.HodHodWebService
{
    public class HodHodCreditRequest
    {
        public string token { get; set; }
    }
}
