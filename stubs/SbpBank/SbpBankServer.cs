// Stand-in for the bank's fast-payment (QR) service: issues a QR and ids for an order, answers every
// state as unpaid (NTST) unless the owner of this object marks it paid or rejected, records
// cancellations and refunds.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SbpBank
{
    public class BankQr
    {
        public string QrcId;
        public string Payrrn;
        public string OrderId;
        public decimal Sum;
        public string CashLink;
        /// <summary>NTST unpaid, ACWP paid, RJCT rejected, CNCL cancelled, RFND refunded.</summary>
        public string Status = "NTST";
    }

    public class SbpBankServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private long _rrn = 100000000000;
        public string Url { get; }
        public ConcurrentDictionary<string, BankQr> Qrs { get; } = new ConcurrentDictionary<string, BankQr>();

        public SbpBankServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void MarkPaid(string qrcId) { Qrs[qrcId].Status = "ACWP"; }
        public void MarkRejected(string qrcId) { Qrs[qrcId].Status = "RJCT"; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                JObject answer;
                try
                {
                    var request = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    answer = Handle(context.Request.Url.AbsolutePath.Trim('/'), request);
                }
                catch (Exception ex)
                {
                    answer = Error("-2", ex.Message);
                }
                var body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private JObject Handle(string method, JObject request)
        {
            if (method == "qr")
            {
                var qr = new BankQr
                {
                    QrcId = "AD" + Guid.NewGuid().ToString("N").ToUpperInvariant(),
                    Payrrn = Interlocked.Increment(ref _rrn).ToString(),
                    OrderId = (string)request["orderId"],
                    Sum = (decimal)request["sum"],
                    CashLink = (string)request["cashLink"]
                };
                Qrs[qr.QrcId] = qr;
                var answer = Data("0", "OK", qr);
                answer["qr"] = Url + "qr/" + qr.QrcId + "?sum=" + qr.Sum;
                return answer;
            }
            BankQr found;
            if (!Qrs.TryGetValue((string)request["qrcId"] ?? "", out found) || found.Payrrn != (string)request["payrrn"])
                return Error(method == "state" ? "RQ05014" : "12", "QR " + request["qrcId"] + " не найден");
            switch (method)
            {
                case "state":
                    return Data("0", "OK", found);
                case "cancel":
                    if (found.Status != "NTST")
                        return Error("13", "Отмена невозможна, статус " + found.Status);
                    found.Status = "CNCL";
                    return Data("0", "OK", found);
                case "refund":
                    if (found.Status != "ACWP")
                        return Error("121", "Возврат невозможен, статус " + found.Status);
                    found.Status = "RFND";
                    return Data("0", "OK", found);
            }
            return Error("11", "Команда " + method + " не поддерживается");
        }

        private static JObject Data(string code, string message, BankQr qr)
        {
            return new JObject { ["data"] = new JObject { ["ErrorCode"] = code, ["message"] = message, ["qrcId"] = qr.QrcId, ["payrrn"] = qr.Payrrn, ["status"] = qr.Status } };
        }

        private static JObject Error(string code, string message)
        {
            return new JObject { ["data"] = new JObject { ["ErrorCode"] = code, ["message"] = message } };
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
