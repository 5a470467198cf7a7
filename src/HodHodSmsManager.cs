/*
 * Wraps an SMS web service over HTTP POST, using a new WebClient for each request. Login exchanges
 * the stored username and password for a token, and every other call takes a token from the
 * caller, so Login must run first; the manager keeps no token itself. A single send posts JSON,
 * and when the status is 100 it records the returned factor_id in SQL Server through a stored
 * procedure. A bulk send posts form data with the recipients as an escaped JSON array. Failures
 * are logged through QuickLog: SendSms turns exceptions into a status-88 response, while the other
 * calls rethrow them.
 */
using System;
using SMSPanel.Common;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using System.Threading;
using SMSPanel.HodHodWebService;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Linq;

namespace SMSPanel.HodHodWebService
{
    public enum HodHodSendSmsType
    {
        [Description("ارسال معمولی")]
        Normal = 0,
        [Description("ارسال فلش")]
        Flash = 1
    }

    public class HodHodSmsManager
    {
        public const int SysavikUserId = 2191;
        public const int TaldeviaUserId = 2201;

        /// <summary>
        /// The base address comes from the HodHodApiUrl app setting, with a built-in fallback. The
        /// endpoint URLs are fixed once when the type initializes, so a changed setting only
        /// applies in a new AppDomain.
        /// </summary>
        static readonly string apiURL = ConfigurationManager.AppSettings["HodHodApiUrl"] ?? @"https://hodhodpanel.com/api";
        static readonly string loginURL = apiURL + @"/login";
        static readonly string sendURL = apiURL + @"/send";
        static readonly string bulkURL = apiURL + @"/bulk-send";
        static readonly string creditURL = apiURL + @"/get-credit";
        static readonly string deliveryURL = apiURL + @"/delivery-report";

        /// <summary>
        /// Caps the number of delivery-report posts per GetDelivery call, first attempt included: 5
        /// means at most 5 posts and 4 pauses.
        /// </summary>
        const int MaxRetryCountForDelivery = 5;

        private readonly string _password;
        private readonly string _username;

        public HodHodSmsManager(string username, string password)
        {
            _username = username;
            _password = password;
        }

        /// <summary>
        /// Posts the credentials as JSON and returns the token from the reply; any failure is
        /// logged with the username and the original exception is rethrown.
        /// </summary>
        public string Login()
        {
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;

                    var request = new HodHodLogin() { username = _username, password = _password };
                    var dataString = JsonConvert.SerializeObject(request);

                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    var result = JsonConvert.DeserializeObject<HodHodLoginResult>(wc.UploadString(loginURL, "POST", dataString));

                    return result.token;
                }
            }
            catch (Exception ex)
            {
                QuickLog.Log(@"HodHod-Login-Exception", @"User=" + _username + ", Message=" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// A null request throws, but every error inside the try becomes a returned response with
        /// status 88 and the exception message.
        /// </summary>
        public HodHodSendSmsResponse SendSms(HodHodSendSmsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Created before the call so the catch block has an object to mark as failed when no
            // reply was parsed.
            var result = new HodHodSendSmsResponse();

            // Declared outside the try so the catch can log the payload that was sent, or an empty
            // string if serialization failed.
            var dataString = @"";

            try
            {
                using (var wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;

                    dataString = JsonConvert.SerializeObject(request);

                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                    result = JsonConvert.DeserializeObject<HodHodSendSmsResponse>(wc.UploadString(sendURL, "POST", dataString));

                    // Only status 100 counts as success, matching the Success property; its
                    // factor_id is recorded, and any other status is logged together with the
                    // message text.
                    if (result.status == 100)
                    {
                        LogSendSmsRefId(result.factor_id);
                    }
                    else
                    {
                        QuickLog.Log( @"HodHod-SendSms-Error " + result.status, @"User=" + _username + ", Message=" + result.message + " messageText=" + request.message);
                    }
                }
            }
            catch (Exception ex)
            {
                result.status = 88;
                result.message = ex.Message;

                // The token is replaced with *** before logging. A null or empty token is skipped
                // because Replace rejects an empty or null search string.
                var loggedData = string.IsNullOrEmpty(request.token) ? dataString : dataString.Replace(request.token, @"***");
                QuickLog.Log(@"HodHod-SendSms-Exception", @"User=" + _username + ", Message=" + ex.Message + ", dataString=" + loggedData);
            }

            return result;
        }

        /// <summary>
        /// Sends a different message to each number in one request and, unlike SendSms, rethrows
        /// any failure after logging it.
        /// </summary>
        public HodHodSendSmsLikeToLikeResponse SendSmsLikeToLike(HodHodSendSmsLikeToLikeRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            HodHodSendSmsLikeToLikeResponse result = null;
            try
            {
                using (var wc = new WebClient())
                {
                    // Materialized once so each sequence is read a single time and can be indexed;
                    // the item count follows CellPhones, so Messages needs at least as many
                    // entries.
                    var cellphones = request.CellPhones.ToArray();
                    var messages = request.Messages.ToArray();

                    wc.Encoding = System.Text.Encoding.UTF8;

                    HodHodBulkSmsItem[] hodModels = new HodHodBulkSmsItem[cellphones.Length];
                    for (int i = 0; i < hodModels.Length; i++)
                    {
                        // unique_id is 1-based, so the third phone gets 3.
                        hodModels[i] = new HodHodBulkSmsItem()
                        {
                            message = messages[i],
                            unique_id = i + 1,
                            to = cellphones[i],
                        };
                    }

                    // In this form-encoded body, the token and the serialized item array are each
                    // URL-escaped, and a null token is sent as an empty value.
                    var postData = @"token=" + Uri.EscapeDataString(request.Token ?? @"") + "&sender=26&data=" + Uri.EscapeDataString(JsonConvert.SerializeObject(hodModels));

                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded;charset=utf-8;");
                    result = JsonConvert.DeserializeObject<HodHodSendSmsLikeToLikeResponse>(wc.UploadString(bulkURL, "POST", postData));

                    // Success only means a data array came back; each item still carries its own
                    // status.
                    if (result.data != null)
                    {
                        result.Success = true;
                        // Results are matched to phones by position, not by unique_id, so data[0]
                        // gets cellphones[0]; SmsId is that item's factor_id as text.
                        for (int i = 0; i < result.data.Length; i++)
                        {
                            result.data[i].SmsId = result.data[i].factor_id.ToString();
                            result.data[i].Mobile = cellphones[i];
                        }
                    }
                    else
                    {
                        result.Success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                QuickLog.Log(@"HodHod-SendSmsLikeToLike-Error", @"User=" + _username + ", Message=" + ex.Message);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Stores a factor_id through the uspHodHodSendSmsRefIds_Insert stored procedure on the
        /// SmsPanelContext connection. Every error, including a missing connection string, is
        /// swallowed, so a database failure never alters the outcome of a send that already
        /// succeeded.
        /// </summary>
        private static void LogSendSmsRefId(string refId)
        {
            try
            {
                using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["SmsPanelContext"].ConnectionString))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand()
                    {
                        CommandText = @"dbo.uspHodHodSendSmsRefIds_Insert",
                        CommandType = CommandType.StoredProcedure,
                        Connection = connection
                    })
                    {
                        var parameterRefId = new SqlParameter()
                        {
                            ParameterName = @"refId",
                            Value = refId
                        };
                        command.Parameters.Add(parameterRefId);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// On status 100 the credit text is normalized and returned immediately. Any other status
        /// is logged and the raw reply is returned, while exceptions are logged and rethrown.
        /// </summary>
        public HodHodCreditResult GetCredit(String token)
        {
            if (token == null)
                throw new ArgumentNullException(nameof(token));

            HodHodCreditResult result = new HodHodCreditResult();
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;

                    var request = new HodHodCreditRequest() { token = token };
                    var dataString = JsonConvert.SerializeObject(request);

                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    result = JsonConvert.DeserializeObject<HodHodCreditResult>(wc.UploadString(creditURL, "POST", dataString));

                    if (result.status == 100)
                    {
                        // Removes ".00" and thousands separators, so "1,250.00" becomes "1250".
                        result.credit = result.credit.Replace(@".00", @"").Replace(@",", @"");
                        return result;
                    }
                    else
                    {
                        QuickLog.Log(@"HodHod-GetCredit-Error " + result.status,
                            string.Format("User={0}, Message={1}", _username, result.status));
                    }
                }
            }
            catch (Exception ex)
            {
                QuickLog.Log(@"HodHod-GetCredit-Exception", @"User=" + _username + ", Message=" + CommonHelper.GetExceptionErrorMessage(ex));
                throw;
            }

            return result;
        }

        /// <summary>
        /// Repeats the report request until status is the string "100" or the attempts run out,
        /// returning the last reply either way. Exceptions end the loop at once and are rethrown
        /// after logging.
        /// </summary>
        public HodHodDeliveryResponse GetDelivery(HodHodDeliveryRequest request)
        {
            try
            {
                var retryCount = MaxRetryCountForDelivery;
                var isSucceeded = false;
                while (isSucceeded == false && retryCount > 0)
                {
                    // The first attempt runs without a pause, and each later attempt waits 100 ms
                    // first, so five failures sleep about 400 ms in total.
                    if (retryCount != MaxRetryCountForDelivery)
                        Thread.Sleep(100);
                    retryCount--;
                    using (var wc = new WebClient())
                    {
                        wc.Encoding = System.Text.Encoding.UTF8;
                        var dataString = JsonConvert.SerializeObject(request);
                        wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                        var sendResult = JsonConvert.DeserializeObject<HodHodDeliveryResponse>(wc.UploadString(deliveryURL, "POST", dataString));

                        if (sendResult.status != @"100")
                        {
                            QuickLog.Log(@"HodHod-GetDelivery-Error " + sendResult.status, @"User=" + _username + ", Message=" + sendResult.status);
                        }

                        isSucceeded = sendResult.status == @"100";
                        // Over five attempts, retryCount drops through 4, 3, 2, 1 and 0; after the
                        // fifth failure it is 0, so the failing reply is returned.
                        if (isSucceeded || retryCount == 0)
                            return sendResult;
                    }
                }
            }
            catch (Exception ex)
            {
                QuickLog.Log(@"HodHod-GetDelivery-Exception", @"User=" + _username + ", Message=" + ex.Message);
                throw;
            }

            return null;
        }

    }
}
