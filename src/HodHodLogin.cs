namespace SMSPanel.HodHodWebService
{
    /// <summary>
    /// Username and password, serialized as the JSON body of the login call.
    /// </summary>
    public class HodHodLogin
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
