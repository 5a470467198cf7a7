namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// Credit query reply, where status 100 marks success and credit arrives as text.
    /// </summary>
    public class HodHodCreditResult
    {
        public int status { get; set; }
        public string credit { get; set; }
    }
}
