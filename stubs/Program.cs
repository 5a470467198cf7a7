// Starts the stand-ins on this machine: dotnet run --project stubs -- USERNAME PASSWORD CREDIT
using System.Globalization;
using Microsoft.Extensions.Hosting;
using SMSPanel.Stubs;

SqlServerStub.Start(14330);
var app = SmsServiceStub.Start(@"http://127.0.0.1:5050", args[0], args[1], decimal.Parse(args[2], CultureInfo.InvariantCulture));
app.WaitForShutdown();
