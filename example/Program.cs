// Drives the library against the stand-ins: dotnet run --project example -- USERNAME PASSWORD NUMBERS MESSAGE
using System;
using System.Linq;
using SMSPanel.HodHodWebService;

// Arguments are username, password, comma-separated numbers and message; with fewer than four,
// indexing args throws.
var manager = new HodHodSmsManager(args[0], args[1]);
var token = manager.Login();
Console.WriteLine(@"Credit: " + manager.GetCredit(token).credit);

var sent = manager.SendSms(new HodHodSendSmsRequest() { token = token, to = args[2], message = args[3] });
Console.WriteLine(@"SendSms: status=" + sent.status + @", factor_id=" + sent.factor_id + @", amount=" + sent.amount + @", message=" + sent.message);

var numbers = args[2].Split(',');
var likeToLike = manager.SendSmsLikeToLike(new HodHodSendSmsLikeToLikeRequest()
{
    Token = token,
    CellPhones = numbers,
    Messages = numbers.Select((number, i) => args[3] + @" " + (i + 1)),
});
// data and list may be null when a call fails, so an empty array is looped instead.
foreach (var item in likeToLike.data ?? new HodHodLikeToLikeSendResultModel[0])
    Console.WriteLine(@"SendSmsLikeToLike: Mobile=" + item.Mobile + @", SmsId=" + item.SmsId + @", status=" + item.status);

// The report is asked for the first SendSms call, by its factor_id.
var delivery = manager.GetDelivery(new HodHodDeliveryRequest() { token = token, factor_id = sent.factor_id });
foreach (var item in delivery.list ?? new HodHodDeliveryModel[0])
    Console.WriteLine(@"Delivery: Mobile=" + item.Mobile + @", Status=" + item.Status);

Console.WriteLine(@"Credit: " + manager.GetCredit(token).credit);
