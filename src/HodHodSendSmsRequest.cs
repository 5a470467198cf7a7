namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// JSON body of a single send, which the manager posts unchanged with the token included.
    /// </summary>
    public class HodHodSendSmsRequest
    {
        public string token { get; set; }
        public string to { get; set; }
        public string message { get; set; }
        public string sender { get; set; }
        public string date { get; set; }
        public string time { get; set; }
    }
}
