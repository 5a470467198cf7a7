namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// Login reply, whose token the other service calls take as input.
    /// </summary>
    public class HodHodLoginResult
    {
        public string token { get; set; }
    }
}
