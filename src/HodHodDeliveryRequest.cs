namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// Request body asking for the delivery report of one send, identified by factor_id.
    /// </summary>
    public class HodHodDeliveryRequest
    {
        public string token { get; set; }
        public string factor_id { get; set; }
    }
}
