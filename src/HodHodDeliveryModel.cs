namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// Delivery state of one mobile number inside a delivery report.
    /// </summary>
    public class HodHodDeliveryModel
    {
        public string Mobile { get; set; }
        public int Status { get; set; }
    }
}
