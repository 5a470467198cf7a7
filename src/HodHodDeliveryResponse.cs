namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// Delivery report reply, whose status the manager compares against the string "100".
    /// </summary>
    public class HodHodDeliveryResponse
    {
        public string status { get; set; }
        public string count { get; set; }
        public HodHodDeliveryModel[] list { get; set; }
    }
}
