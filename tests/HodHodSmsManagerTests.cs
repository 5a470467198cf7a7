using System;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using SMSPanel.HodHodWebService;
using SMSPanel.Stubs;
using Xunit;

namespace SMSPanel.Tests
{
    public class StandIns : IDisposable
    {
        /// <summary>
        /// One account with 100000 credit is shared by all tests of the class; each test logs in
        /// afresh in its constructor.
        /// </summary>
        public readonly WebApplication SmsService = SmsServiceStub.Start(@"http://127.0.0.1:5051", @"demo", @"secret", 100000);
        public readonly SqlServerStub SqlServer = SqlServerStub.Start(14331);

        public void Dispose()
        {
            SmsService.StopAsync().Wait();
        }
    }

    public class HodHodSmsManagerTests : IClassFixture<StandIns>
    {
        /// <summary>
        /// Both numbers match the ^09\d{9}$ rule of SmsServiceStub.
        /// </summary>
        private static readonly string[] Numbers = { @"09120000001", @"09120000002" };
        private readonly HodHodSmsManager _manager = new HodHodSmsManager(@"demo", @"secret");
        private readonly SqlServerStub _sqlServer;
        private readonly string _token;

        public HodHodSmsManagerTests(StandIns standIns)
        {
            _sqlServer = standIns.SqlServer;
            _token = _manager.Login();
        }

        private HodHodSendSmsResponse Send(string to, string message = @"Hello")
        {
            return _manager.SendSms(new HodHodSendSmsRequest() { token = _token, to = to, message = message });
        }

        [Fact]
        public void Login_TokenIsAccepted_WrongPasswordThrows()
        {
            Assert.Equal(100, _manager.GetCredit(_manager.Login()).status);
            Assert.Throws<WebException>(() => new HodHodSmsManager(@"demo", @"wrong").Login());
        }

        [Fact]
        public void SendSms_SendsToEachNumber_LogsRefusal()
        {
            var sent = Send(string.Join(@",", Numbers));
            Assert.True(sent.Success);
            Assert.False(string.IsNullOrEmpty(sent.factor_id));
            // "Hello" is (5+69)/70 = 1 part, times two numbers gives 2.
            Assert.Equal(2, sent.amount);
            Assert.Contains(@"dbo.uspHodHodSendSmsRefIds_Insert @refId=" + sent.factor_id, _sqlServer.Calls);

            var calls = _sqlServer.Calls.Count;
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"QuickLog.log");
            // Only log text appended after this offset is checked, so entries from earlier runs
            // don't count.
            var logged = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            // SmsServiceStub refuses this number with status 102, and no ref id may be stored for
            // a refused send.
            var refused = Send(@"0912");
            Assert.False(refused.Success);
            Assert.NotEqual(100, refused.status);
            Assert.Contains(@"HodHod-SendSms-Error", File.ReadAllText(log).Substring(logged));
            Assert.Equal(calls, _sqlServer.Calls.Count);
        }

        [Fact]
        public void SendSmsLikeToLike_MatchesItemsToNumbers_FailsOnBadToken()
        {
            var result = _manager.SendSmsLikeToLike(new HodHodSendSmsLikeToLikeRequest() { Token = _token, CellPhones = Numbers, Messages = new[] { @"One", @"Two" } });
            Assert.True(result.Success);
            Assert.Equal(Numbers, result.data.Select(item => item.Mobile));
            Assert.All(result.data, item => Assert.Equal(100, item.status));
            Assert.All(result.data, item => Assert.Equal(item.factor_id.ToString(), item.SmsId));

            var refused = _manager.SendSmsLikeToLike(new HodHodSendSmsLikeToLikeRequest() { Token = @"bad", CellPhones = Numbers, Messages = new[] { @"One", @"Two" } });
            Assert.False(refused.Success);
        }

        [Fact]
        public void GetCredit_IsPlainNumber_DropsByCost_NullTokenThrows()
        {
            var before = _manager.GetCredit(_token).credit;
            // SmsServiceStub sends credit formatted N2, e.g. "100,000.00"; GetCredit must return
            // bare digits for long.Parse below.
            Assert.DoesNotContain(@".00", before);
            Assert.DoesNotContain(@",", before);

            // 71 characters take (71+69)/70 = 2 parts to one number, costing 2.
            var sent = Send(Numbers[0], new string('x', 71));
            Assert.Equal(2, sent.amount);
            // xUnit runs the tests of one class one at a time, so no other send moves the credit
            // between the two reads.
            Assert.Equal(long.Parse(before) - sent.amount, long.Parse(_manager.GetCredit(_token).credit));

            Assert.Throws<ArgumentNullException>(() => _manager.GetCredit(null));
        }

        [Fact]
        public void GetDelivery_ListsEachNumberOfTheSend()
        {
            var sent = Send(string.Join(@",", Numbers));
            var report = _manager.GetDelivery(new HodHodDeliveryRequest() { token = _token, factor_id = sent.factor_id });
            Assert.Equal(@"100", report.status);
            Assert.Equal(Numbers, report.list.Select(item => item.Mobile));
        }
    }
}
