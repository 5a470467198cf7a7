namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// Per-recipient bulk send result, where SmsId and Mobile are filled in by the manager rather
    /// than by the service.
    /// </summary>
    public class HodHodLikeToLikeSendResultModel
    {
        public int unique_id { get; set; }
        public int amount { get; set; }
        public int factor_id { get; set; }
        public int status { get; set; }
        public string message { get; set; }

        public string SmsId { get; set; }
        public string Mobile { get; set; }
    }
}
