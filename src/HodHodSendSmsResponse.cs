namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// Single-send reply, where Success is derived and is true only for status 100; the manager
    /// sets status 88 when an exception occurs.
    /// </summary>
    public class HodHodSendSmsResponse
    {
        public int status { get; set; }
        public string factor_id { get; set; }
        public long amount { get; set; }
        public string message { get; set; }
        public bool Success { get { return this.status == 100; } }
    }
}
