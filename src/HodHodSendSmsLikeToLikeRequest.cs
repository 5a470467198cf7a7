/*
 * Caller-side bulk input, where phones and messages are paired by index into bulk items.
 */
using System.Collections.Generic;

namespace SMSPanel.HodHodWebService
{
    public class HodHodSendSmsLikeToLikeRequest
    {
        public IEnumerable<string> CellPhones { get; set; }
        public IEnumerable<string> Messages { get; set; }
        public string Token { get; set; }
    }
}
