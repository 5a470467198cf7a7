/*
 * One recipient entry of a bulk send, serialized into the posted JSON array.
 */
namespace SMSPanel.HodHodWebService
{
    public class HodHodBulkSmsItem
    {
        public string message { get; set; }
        public int unique_id { get; set; }
        public string to { get; set; }
    }
}
