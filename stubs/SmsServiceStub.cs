// Stand-in for the SMS panel's web service, not the real service: an ASP.NET Core minimal API that
// serves the one account it is started with and keeps its state in memory, for the tests and the example.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace SMSPanel.Stubs
{
    public class SmsServiceStub
    {
        public class Body
        {
            public string username { get; set; }
            public string password { get; set; }
            public string token { get; set; }
            public string to { get; set; }
            public string message { get; set; }
            public string factor_id { get; set; }
        }

        public class BulkItem
        {
            public string message { get; set; }
            public int unique_id { get; set; }
            public string to { get; set; }
        }

        private readonly object _lock = new object();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, string[]> _sends = new Dictionary<string, string[]>();
        private readonly string _username;
        private readonly string _password;
        private decimal _credit;
        private int _lastFactorId;

        public SmsServiceStub(string username, string password, decimal credit)
        {
            _username = username;
            _password = password;
            _credit = credit;
        }

        public static WebApplication Start(string url, string username, string password, decimal credit)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            new SmsServiceStub(username, password, credit).Map(app);
            app.StartAsync().Wait();
            return app;
        }

        public void Map(WebApplication app)
        {
            app.MapPost(@"/api/login", (Body body) =>
            {
                if (body.username != _username || body.password != _password)
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);

                var token = Guid.NewGuid().ToString(@"N");
                lock (_lock)
                    _tokens.Add(token);
                return Results.Json(new { token });
            });

            app.MapPost(@"/api/send", (Body body) =>
            {
                if (!IsToken(body.token))
                    return BadToken();

                var sent = Send(body.to, body.message);
                return Results.Json(new { status = sent.status, factor_id = sent.factorId, amount = sent.amount, message = sent.message });
            });

            app.MapPost(@"/api/bulk-send", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (!IsToken(form[@"token"]))
                    return Results.Json(new { total_status = 101, message = @"invalid token" });

                var items = JsonSerializer.Deserialize<BulkItem[]>(form[@"data"].ToString());
                var data = items.Select(item =>
                {
                    var sent = Send(item.to, item.message);
                    return new { unique_id = item.unique_id, amount = sent.amount, factor_id = sent.factorId, status = sent.status, message = sent.message };
                }).ToArray();
                return Results.Json(new { total_status = 100, message = @"done", data });
            });

            app.MapPost(@"/api/get-credit", (Body body) =>
            {
                if (!IsToken(body.token))
                    return BadToken();

                lock (_lock)
                    return Results.Json(new { status = 100, credit = _credit.ToString(@"N2", CultureInfo.InvariantCulture) });
            });

            app.MapPost(@"/api/delivery-report", (Body body) =>
            {
                if (!IsToken(body.token))
                    return BadToken();

                string[] numbers;
                lock (_lock)
                {
                    if (!_sends.TryGetValue(body.factor_id ?? @"", out numbers))
                        return Results.Json(new { status = @"104", message = @"unknown factor_id " + body.factor_id });
                }
                var list = numbers.Select(mobile => new { mobile, status = 1 }).ToArray();
                return Results.Json(new { status = @"100", count = list.Length.ToString(), list });
            });
        }

        private bool IsToken(string token)
        {
            lock (_lock)
                return token != null && _tokens.Contains(token);
        }

        private static IResult BadToken()
        {
            return Results.Json(new { status = 101, message = @"invalid token" });
        }

        private (int status, int factorId, int amount, string message) Send(string to, string message)
        {
            var numbers = (to ?? @"").Split(',').Select(n => n.Trim()).ToArray();
            var wrong = numbers.FirstOrDefault(n => !Regex.IsMatch(n, @"^09\d{9}$"));
            if (wrong != null)
                return (102, 0, 0, @"invalid mobile number " + wrong);

            var parts = Math.Max(1, ((message ?? @"").Length + 69) / 70);
            var cost = parts * numbers.Length;
            lock (_lock)
            {
                if (cost > _credit)
                    return (103, 0, 0, @"not enough credit");

                _credit -= cost;
                var factorId = ++_lastFactorId;
                _sends[factorId.ToString()] = numbers;
                return (100, factorId, cost, @"sent");
            }
        }
    }
}
