namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// Bulk send reply, where Success is set afterwards by the manager from whether data came back.
    /// </summary>
    public class HodHodSendSmsLikeToLikeResponse
    {
        public int total_status { get; set; }
        public string message { get; set; }
        public bool Success { get; set; }
        public HodHodLikeToLikeSendResultModel[] data { get; set; }
    }
}
