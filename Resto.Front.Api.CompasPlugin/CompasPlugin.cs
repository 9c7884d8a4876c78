/*
 * Runs a TLS endpoint inside the front plugin and adds a front button that prints a QR code for a
 * chosen table. The constructor loads the server certificate and starts SslTcpServer, whose
 * ProcessRequest event hands each TcpClient to ProcessClient. ProcessClient completes a TLS 1.2
 * handshake that demands a client certificate, reads an HTTP-style request and parses the JSON
 * after the blank header line. It then accepts the caller only if CheckCert matches its RSA key
 * against configured PEM files, runs the requested action on tables or orders through
 * PluginContext.Operations, and writes a JSON Response. Dispose stops the server before releasing
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Attributes;
using Resto.Front.Api.V5.Data.Cheques;
using Resto.Front.Api.V5.Data.Organization.Sections;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Payments;
using Resto.Front.Api.V5.Extensions;
using System.Xml.Linq;
using Resto.Front.Api.V5.UI;
using Resto.Front.Api.V5.Data.Brd;
using System.IO;
using Org.BouncyCastle.Security;

namespace Resto.Front.Api.CompasPlugin
{

    /// <summary>
    /// Plugin entry class; the host creates it, which starts the server and registers the button,
    /// and later calls Dispose.
    /// </summary>
    [PluginLicenseModuleId(21020818)]
    public class CompasPlugin : IFrontPlugin
    {
        /// <summary>
        /// The server is stopped first so no new request reaches ProcessClient while the
        /// subscriptions are being disposed; subscriptions are then released in reverse order of
        /// registration.
        /// </summary>
        public void Dispose()
        {
            server?.Stop();
            while (subscriptions.Count > 0)
            {
                subscriptions.Pop().Dispose();
            }
        }

        /// <summary>
        /// Stack so that Dispose releases the most recently added subscription first.
        /// </summary>
        readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();

        /// <summary>
        /// Stays null if the constructor throws before creating it, which is why Dispose uses the
        /// null-conditional call.
        /// </summary>
        private SslTcpServer server;

        /// <summary>
        /// Loaded once from settings and presented by ProcessClient in every handshake, so it must
        /// be set before the server starts accepting.
        /// </summary>
        private X509Certificate serverCertificate;

        /// <summary>
        /// Order matters: the certificate is loaded and the handler attached before RunServer, so
        /// the first connection already finds both. Any exception is only logged, so the plugin
        /// stays loaded without a server or button; 20 is passed to SslTcpServer as is.
        /// </summary>
        public CompasPlugin()
        {
            PluginContext.Log.Info("CompasPlugin Payment Type Initialization started.");
            try
            {
                this.serverCertificate = new X509Certificate(Properties.Settings.Default.ServerCert, Properties.Settings.Default.ServerCertPassword);
                server = new SslTcpServer(20);
                server.ProcessRequest += this.ProcessClient;
                server.RunServer(Properties.Settings.Default.Port);

                // The button label asks to print a QR code; the lambda passes the view manager,
                // receipt printer and progress bar through to GenerateQR.
                PluginContext.Integration.AddButton("Напечатать QR код", (v, rp, pr) => GenerateQR(v, rp, pr));
            }
            catch (WebException ex)
            {
                // For a WebException the body of the failed response is also logged, since
                // ToString alone does not include it.
                PluginContext.Log.Error(ex.ToString());
                PluginContext.Log.Error(new StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Builds a map from table id text to a caption "Section. Table №N", lets the user pick one
        /// and prints a slip whose QR code holds that table id. Dictionary.Add throws if two tables
        /// share an id.
        /// </summary>
        private void GenerateQR(IViewManager v, IReceiptPrinter rp, IProgressBar pr)
        {
            var Sections = PluginContext.Operations.GetRestaurantSections();
            var tables = new Dictionary<string, string>();
            foreach (var section in Sections)
            {
                foreach (var table in section.Tables)
                {
                    tables.Add(table.Id.ToString(), $"{section.Name}. Стол №{table.Number}");

                }
            }
            // Keys and values are listed from the same unmodified dictionary, so index res
            // addresses the same entry in both lists; for example, choosing the second caption
            // gives index 1, which selects the second table id.
            var res = v.ShowChooserPopup("Выберите стол для печати", tables.Select(a => a.Value).ToList());
            // The chooser returns -1 when the user cancels, and then nothing is printed.
            if (res == -1) return;
            var link = tables.Select(a => a.Key).ToList()[res];

            {
                // The slip shows the table caption centred above a QR code that encodes the table
                // id string.
                var slip = new ReceiptSlip()
                {
                    Doc = new XElement("doc",
                                    new XElement("np"),
                                    new XElement("center", tables.Select(a => a.Value).ToList()[res]),
                                    new XElement("qrcode", link),
                                    new XElement("np")
                                   )// doc
                };
                rp.Print(slip);
            }
        }

        /// <summary>
        /// Turns PEM public-key text into the DER bytes that PublicKeyFactory.CreateKey reads in
        /// CheckCert. It returns null if the BEGIN/END markers are missing or the rest is not valid
        /// Base64. Convert.FromBase64String ignores whitespace, so line breaks inside the PEM body
        /// need no extra handling.
        /// </summary>
        private static byte[] DecodeOpenSSLPublicKey(string instr)
        {
            const string pemstr = "-----BEGIN PUBLIC KEY-----";
            const string pemend = "-----END PUBLIC KEY-----";
            string s = instr.Trim();
            if (!s.StartsWith(pemstr) || !s.EndsWith(pemend))
                return null;
            StringBuilder sb = new StringBuilder(s);
            sb.Replace(pemstr, "");
            sb.Replace(pemend, "");
            byte[] binkey;
            string pubstr = sb.ToString().Trim();
            try
            {
                binkey = Convert.FromBase64String(pubstr);
            }
            catch (FormatException)
            {
                return null;
            }
            return binkey;
        }

        /// <summary>
        /// Handles one connection end to end: TLS handshake, read, certificate check, action
        /// dispatch and reply. Errors inside the action block become a Response with success false.
        /// Errors in the handshake, read or write reach the outer catch, which tries to send the
        /// same kind of reply. The finally block closes the stream and client on both paths.
        /// </summary>
        private void ProcessClient(TcpClient client)
        {
            // The validation callback valid accepts the handshake regardless of policy errors, so
            // the client's identity is decided by CheckCert further down.
            SslStream sslStream = new SslStream(client.GetStream(), false, valid);
            try
            {
                sslStream.AuthenticateAsServer(this.serverCertificate, clientCertificateRequired: true, SslProtocols.Tls12, checkCertificateRevocation: false);
                // With a 1000 ms read timeout, a client that keeps the connection open without
                // sending the end marker makes Read throw; ReadMessage catches that and returns
                // what it has read so far.
                sslStream.ReadTimeout = 1000;
                sslStream.WriteTimeout = 1000;

                PluginContext.Log.InfoFormat("Waiting for client message...");
                var response = new Response();

                var content = ReadMessage(sslStream);

                // Logs only the part from the blank line that ends the headers; if there is no
                // blank line, the whole content is logged.
                PluginContext.Log.InfoFormat("Received: {0}", content.Substring(content.IndexOf("\r\n\r\n") < 0 ? 0 : content.IndexOf("\r\n\r\n")));


                try
                {
                    DisplayCertificateInformation(sslStream);

                    // The message is read before this check, but no action runs until CheckCert
                    // accepts the certificate.
                    X509Certificate clientCertificate = sslStream.RemoteCertificate;
                    if (!this.CheckCert(clientCertificate))
                        throw new Exception("Неправильный сертификат клиента!");


                    // Keeps the text from the "\r\n\r\n" separator onward; the JSON parser skips
                    // the leading line breaks. For example, "POST / HTTP/1.1\r\nHost:
                    // h\r\n\r\n{\"action\":\"getTables\"}" leaves
                    // "\r\n\r\n{\"action\":\"getTables\"}".
                    var RequestOrigin = content.Substring(content.IndexOf("\r\n\r\n") < 0 ? 0 : content.IndexOf("\r\n\r\n"));


                    var Request = JsonConvert.DeserializeObject<Request>(RequestOrigin);

                    // A body that parses to null, such as the literal null, is reported as a
                    // format error rather than failing later on Request.action.
                    if (Request == null)
                        throw new Exception("Неправильный JSON формат запроса");

                    if (Request.action == null)
                        throw new Exception("Неправильный JSON формат запроса, не указано поле action");

                    switch (Request.action)
                    {
                        // Returns every restaurant section with its id, name and full table list.
                        case "getTables":
                            var seclist = PluginContext.Operations.GetRestaurantSections();
                            var sections = new List<CompasSection>();
                            foreach (var section in seclist)
                            {
                                sections.Add(new CompasSection
                                {
                                    id = section.Id,
                                    name = section.Name,
                                    tables = section.Tables.ToList()
                                });
                            }
                            response.data = sections;
                            response.success = true;
                            break;
                        case "getOrders":
                            var table = Request.tableId;
                            // Both a missing tableId and the empty Guid are rejected before any
                            // order lookup.
                            if (table == null || table == Guid.Empty)
                                throw new Exception("Не указан стол");

                            // Keeps orders that include the table, have status New or Bill, and
                            // pass CheckBanquet. They are converted with ToCompasOrder, and null
                            // results are dropped, because ToCompasOrder returns null when
                            // conversion fails.
                            var orders = PluginContext.Operations.GetOrders().Where(a => a.Tables.ToList().Exists(b => b.Id == table)).Where(a => a.Status == OrderStatus.New || a.Status == OrderStatus.Bill).Where(a => this.CheckBanquet(a)).Select(a => this.ToCompasOrder(a)).Where(a => a != null).ToArray();

                            response.data = orders;
                            response.success = true;
                            break;
                        case "closeOrder":
                            {
                                // A missing orderId is looked up as Guid.Empty, and a null result
                                // ends the request with the not-found error.
                                var ord = PluginContext.Operations.GetOrderById(Request.orderId ?? Guid.Empty);
                                if (ord == null)
                                {
                                    throw new Exception($"Не найден заказ с id {Request.orderId}");
                                }
                                if (ord.Status == OrderStatus.Closed || ord.Status == OrderStatus.Deleted)
                                {
                                    throw new Exception("Заказ оплачен или удален");
                                }

                                // In closeOrder the discount card is optional; when a number is
                                // given, it must match an existing card exactly or the request
                                // fails before any split.
                                if (!string.IsNullOrEmpty(Request.discountCard))
                                {
                                    var discountCard = PluginContext.Operations.GetDiscountCards().FirstOrDefault(a => a.CardNumber == Request.discountCard);

                                    if (discountCard == null)
                                    {
                                        throw new Exception("Нет скидочной карты с номером " + Request.discountCard);
                                    }
                                    PluginContext.Operations.AddDiscountByCardNumber(Request.discountCard, ord, discountCard, PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.PinCode));
                                }

                                var result = new List<IOrder>();

                                // If the front requires it, the order is split between cash
                                // registers and every resulting order is returned; otherwise the
                                // list holds just the original order.
                                var splitResult = PluginContext.Operations.NeedToSplitOrderBeforePayment(ord);

                                if (splitResult == CheckSplitRequiredResult.SplitRequired)
                                {
                                    result = PluginContext.Operations.SplitOrderBetweenCashRegisters(PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.PinCode), ord).ToList();
                                }
                                else
                                {
                                    result = new List<IOrder>() { ord };
                                }

                                response.success = true;
                                // Select is lazy, so ToCompasOrder runs only when the response is
                                // serialized after the switch, and an order it cannot convert
                                // appears as null in the array.
                                response.data = result.Select(a => this.ToCompasOrder(a));
                                break;
                            }
                        case "discountOrder":
                            {
                                var ord = PluginContext.Operations.GetOrderById(Request.orderId ?? Guid.Empty);
                                if (ord == null)
                                {
                                    throw new Exception($"Не найден заказ с id {Request.orderId}");
                                }
                                if (ord.Status == OrderStatus.Closed || ord.Status == OrderStatus.Deleted)
                                {
                                    throw new Exception("Заказ оплачен или удален");
                                }

                                // Unlike closeOrder, discountOrder always requires the card: a
                                // missing or unknown number fails with the no-card error.
                                var discountCard = PluginContext.Operations.GetDiscountCards().FirstOrDefault(a => a.CardNumber == Request.discountCard);

                                if (discountCard == null)
                                {
                                    throw new Exception("Нет скидочной карты с номером " + Request.discountCard);
                                }
                                var currentUser = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.PinCode);
                                PluginContext.Operations.AddDiscountByCardNumber(Request.discountCard, ord, discountCard, currentUser);

                                response.success = true;
                                // The front order object itself is returned here, not a
                                // CompasOrder.
                                response.data = ord;
                                break;
                            }
                        case "payOrder":
                            {
                                var order = PluginContext.Operations.GetOrderById(Request.orderId ?? Guid.Empty);
                                if (order == null)
                                {
                                    throw new Exception($"Не найден заказ с id {Request.orderId}");
                                }
                                if (order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted)
                                {
                                    throw new Exception("Заказ оплачен или удален");
                                }

                                // Underpayment is refused, but a larger amount passes. For
                                // example, with ResultSum 1500, an amount of 1000 fails, while
                                // 1600 passes and 1600 is added as the payment.
                                if (Request.amount < order.ResultSum)
                                    throw new Exception("Необходимо оплачивать заказ полностью");

                                // The payment type is found by the exact name stored in settings;
                                // if none matches, nothing is added or paid.
                                var paymentType = PluginContext.Operations.GetPaymentTypes().FirstOrDefault(a => a.Name == Properties.Settings.Default.PaymentType);
                                if (paymentType == null)
                                {
                                    throw new Exception("Нет типа оплаты " + Properties.Settings.Default.PaymentType);
                                }
                                PluginContext.Log.InfoFormat("Trying  to add payment type {0}", paymentType.Name);

                                // A payment of the configured type is added only if the order does
                                // not already have one, so a repeated payOrder does not add a
                                // second one.
                                if (order.Payments.FirstOrDefault(a => a.Type?.Name == Properties.Settings.Default.PaymentType) == null)
                                {
                                    PluginContext.Operations.AddExternalPaymentItem((decimal)Request.amount, true, null, paymentType, order, PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.PinCode));
                                }

                                var listPayment = order.Payments;
                                if (listPayment != null && listPayment.Count > 0)
                                {
                                    foreach (var payment in listPayment)
                                    {
                                        PluginContext.Log.InfoFormat("{0} for sum {1} processed {2}",
                                            payment?.Type?.Name,
                                            payment.Sum,
                                            payment.IsProcessedExternally);
                                    }
                                }

                                // A New order has its items printed and is billed before payment;
                                // an order already in Bill status goes straight to PayOrder.
                                if (order.Status == OrderStatus.New)
                                {
                                    PluginContext.Operations.PrintOrderItems(PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.PinCode), order, order.Items);
                                    var res = PluginContext.Operations.BillOrder(PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.PinCode), order, 100);
                                    PluginContext.Log.Info(res);
                                }
                                PluginContext.Operations.PayOrder(PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.PinCode), order);
                                PluginContext.Log.Info("Finish");
                                // Shows the cashier a notification with the order number once
                                // PayOrder has returned.
                                PluginContext.Operations.AddNotificationMessage($"Заказ {order.Number} оплачен гостем при помощи Compas", "Compas");

                                response.data = "Заказ полностью оплачен";
                                response.success = true;
                                break;
                            }
                        default:
                            {
                                // Any other action value ends in an error response listing action
                                // names.
                                throw new Exception("Неизвестное действие. Возможные варианты: getOrders, getTables, payOrder");

                            }
                    }

                }
                catch (Exception e)
                {
                    PluginContext.Log.Info(e.ToString());
                    response.error_message = e.Message;
                    response.success = false;
                }

                // The reply is always "HTTP/1.0 200 OK"; success or failure is carried only in the
                // JSON. Content-Length counts UTF-8 bytes, not characters, because Cyrillic text
                // takes two bytes per letter; "Стол" is 4 characters but 8 bytes.
                var body = JsonConvert.SerializeObject(response);
                var sb = new StringBuilder();
                sb.Append("HTTP/1.0 200 OK");
                // Environment.NewLine separates the header lines, and the second one in a row
                // produces the blank line that ends the headers.
                sb.Append(Environment.NewLine);
                sb.Append("Content-Type: application/json; charset=UTF-8");
                sb.Append(Environment.NewLine);
                sb.Append("Content-Length: " + Encoding.UTF8.GetBytes(body).Length);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append(body);

                var reply = sb.ToString();

                PluginContext.Log.Info(reply);

                var replyBytes = Encoding.UTF8.GetBytes(reply);

                // Flush pushes the encrypted reply to the network before the finally block closes
                // the stream.
                sslStream.Write(replyBytes);
                sslStream.Flush();
            }
            catch (Exception e)
            {
                // Reached on handshake, read or write failures and on errors before the inner try;
                // the same message is logged for every one of them.
                PluginContext.Log.InfoFormat("Exception: {0}", e.ToString());
                if (e.InnerException != null)
                {
                    PluginContext.Log.InfoFormat("Inner exception: {0}", e.InnerException.Message);
                }
                PluginContext.Log.InfoFormat("Authentication failed - closing the connection.");

                // The error reply has the same headers and JSON shape as a normal reply, so the
                // client parses both the same way.
                var response = new Response
                {
                    success = false,
                    error_message = e.Message
                };


                var body = JsonConvert.SerializeObject(response);
                var sb = new StringBuilder();
                sb.Append("HTTP/1.0 200 OK");
                sb.Append(Environment.NewLine);
                sb.Append("Content-Type: application/json; charset=UTF-8");
                sb.Append(Environment.NewLine);
                sb.Append("Content-Length: " + Encoding.UTF8.GetBytes(body).Length);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append(body);

                var reply = sb.ToString();

                PluginContext.Log.Info(reply);

                var replyBytes = Encoding.UTF8.GetBytes(reply);

                // No reply can reach a client that failed the handshake or whose connection broke.
                try
                {
                    sslStream.Write(replyBytes);
                }
                catch (Exception) { }
                sslStream.Close();
                client.Close();
            }
            finally
            {
                // Runs after both the normal and the error path; closing the SslStream also closes
                // the client's network stream, because it was created with leaveInnerStreamOpen
                // false.
                sslStream.Close();
                client.Close();
            }
        }

        /// <summary>
        /// Decides whether getOrders shows an order. Non-banquet orders, banquets with no matching
        /// reserve and already billed banquets are shown. Otherwise a banquet is shown only once
        /// its reserve's estimated start has passed in local time; for example, an unbilled banquet
        /// starting at 19:00 is hidden from a request at 18:30.
        /// </summary>
        private bool CheckBanquet(IOrder order)
        {
            if (!order.IsBanquetOrder) return true;
            var reserves = PluginContext.Operations.GetReserves();
            var reserve = reserves?.FirstOrDefault(a => a.Order?.Id == order.Id);
            if (reserve == null) return true;
            if (order.BillTime != null) return true;
            if (reserve.EstimatedStartTime <= DateTime.Now) return true;
            return false;
        }
        /// <summary>
        /// Accepts the client certificate only if its RSA exponent and modulus equal those of a
        /// public key in one of the configured PEM files. Any exception returns false, including a
        /// null certificate, an unreadable file, a PEM that decodes to null or a key that is not
        /// RSA. An empty file list also returns false.
        /// </summary>
        private bool CheckCert(X509Certificate certificate)
        {
            try
            {
                if (certificate == null)
                    throw new Exception("Не найдент сертификат");

                PluginContext.Log.Info("Checking client certificate");

                foreach (var key_file in Properties.Settings.Default.PublicKey)
                {
                    var key = DecodeOpenSSLPublicKey(File.ReadAllText(key_file));

                    // The .NET certificate is converted to a BouncyCastle certificate so that both
                    // keys can be compared as RsaKeyParameters.
                    var cert = DotNetUtilities.FromX509Certificate(certificate);

                    var allowedKey = PublicKeyFactory.CreateKey(key) as Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters;

                    var clientKey = cert.GetPublicKey() as Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters;

                    if (allowedKey.Exponent.CompareTo(clientKey.Exponent) == 0 && allowedKey.Modulus.CompareTo(clientKey.Modulus) == 0)
                    {
                        PluginContext.Log.Info("Checking client certificate OK");
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                PluginContext.Log.Info("Checking client certificate ERROR");
                PluginContext.Log.Info(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Passed to SslStream as the remote certificate validation callback; returning true lets
        /// the handshake finish whatever the chain or policy errors.
        /// </summary>
        private bool valid(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }
        private bool verify(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// Maps a front order to the DTO sent to the client: table numbers, totals, first guest
        /// name or an empty string, and waiter name and id, which are null without a waiter. Only
        /// product items are included, and other item kinds are skipped. Any exception is logged
        /// and null is returned, so callers must expect null.
        /// </summary>
        public CompasOrder ToCompasOrder(IOrder order)
        {
            try
            {
                var res = new CompasOrder()
                {
                    tablenumbers = order.Tables.Select(a => a.Number).ToArray(),
                    id = order.Id,
                    number = order.Number,
                    status = order.Status.ToString(),
                    totalsum = order.ResultSum,
                    guest = order.Guests.FirstOrDefault()?.Name ?? "",
                    products = this.GetOrderProducts(order.Items.Where(a => a is IOrderProductItem).Select(a => (IOrderProductItem)a).ToList()),
                    is_banquet = order.IsBanquetOrder,
                    waiter_name = order.Waiter?.Name,
                    water_id = order.Waiter?.Id
                };

                return res;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
                return null;
            }
        }



        /// <summary>
        /// Copies id, name, price, amount, total and comment text from each product item, plus one
        /// OrderItem per assigned modifier. When an item has no modifiers, modificators is left
        /// unassigned rather than set to an empty list.
        /// </summary>
        public List<OrderProductItem> GetOrderProducts(List<IOrderProductItem> products)
        {
            var items = new List<OrderProductItem>();
            foreach (var product in products)
            {
                var item = new OrderProductItem();
                item.id = product.Product.Id;
                item.name = product.Product.Name;
                item.price = product.Price;
                item.amount = product.Amount;
                item.total = product.ResultSum;
                item.comment = product.Comment?.Comment;

                var modificators = product.AssignedModifiers;
                if (modificators != null && modificators.Count > 0)
                {
                    item.modificators = new List<OrderItem>();
                    foreach (var modificator in modificators)
                    {
                        var md = new OrderItem();
                        md.id = modificator.Product.Id;
                        md.name = modificator.Product.Name;
                        md.price = modificator.Price;
                        md.amount = modificator.Amount;
                        md.total = modificator.ResultSum;
                        item.modificators.Add(md);
                    }
                }

                items.Add(item);
            }
            return items;
        }


        /// <summary>
        /// Reads 2048-byte chunks and decodes them with one stateful UTF-8 Decoder. It stops on the
        /// marker, when Read returns 0 on close, or when Read throws, such as on a timeout, and
        /// returns the text so far, marker included.
        /// </summary>
        private string ReadMessage(SslStream sslStream)
        {
            // Read the  message sent by the client.
            // The client signals the end of the message using the
            // "<EOF>" marker.
            byte[] buffer = new byte[2048];
            StringBuilder messageData = new StringBuilder();
            Decoder decoder = Encoding.UTF8.GetDecoder();
            int bytes = -1;
            do
            {
                try
                {
                    bytes = sslStream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception) { break; }
                // The decoder keeps a multibyte character that is split across two reads and emits
                // it with the next chunk, so Cyrillic text is not corrupted at chunk edges.
                char[] chars = new char[decoder.GetCharCount(buffer, 0, bytes)];
                decoder.GetChars(buffer, 0, bytes, chars, 0);
                messageData.Append(chars);
                // Check for EOF or an empty message.
                if (messageData.ToString().IndexOf("<EOF>") != -1)
                {
                    break;
                }
            } while (bytes != 0);

            return messageData.ToString();
        }

        /// <summary>
        /// Logs the cipher, hash and key-exchange algorithms with their strengths, and the
        /// negotiated protocol, of an authenticated stream.
        /// </summary>
        private static void DisplaySecurityLevel(SslStream stream)
        {
            PluginContext.Log.InfoFormat("Cipher: {0} strength {1}", stream.CipherAlgorithm, stream.CipherStrength);
            PluginContext.Log.InfoFormat("Hash: {0} strength {1}", stream.HashAlgorithm, stream.HashStrength);
            PluginContext.Log.InfoFormat("Key exchange: {0} strength {1}", stream.KeyExchangeAlgorithm, stream.KeyExchangeStrength);
            PluginContext.Log.InfoFormat("Protocol: {0}", stream.SslProtocol);
        }

        /// <summary>
        /// Logs whether the stream is authenticated, is acting as the server, and is signed and
        /// encrypted.
        /// </summary>
        private static void DisplaySecurityServices(SslStream stream)
        {
            PluginContext.Log.InfoFormat("Is authenticated: {0} as server? {1}", stream.IsAuthenticated, stream.IsServer);
            PluginContext.Log.InfoFormat("IsSigned: {0}", stream.IsSigned);
            PluginContext.Log.InfoFormat("Is Encrypted: {0}", stream.IsEncrypted);
        }

        /// <summary>
        /// Logs the stream's read, write and timeout capabilities.
        /// </summary>
        private void DisplayStreamProperties(SslStream stream)
        {
            PluginContext.Log.InfoFormat("Can read: {0}, write {1}", stream.CanRead, stream.CanWrite);
            PluginContext.Log.InfoFormat("Can timeout: {0}", stream.CanTimeout);
        }

        /// <summary>
        /// Logs the subject and validity dates of both certificates; ProcessClient calls it before
        /// CheckCert, so the presented client certificate is logged even when it is rejected.
        /// </summary>
        private static void DisplayCertificateInformation(SslStream stream)
        {
            X509Certificate localCertificate = stream.LocalCertificate;
            if (stream.LocalCertificate != null)
            {
                PluginContext.Log.InfoFormat("Local cert was issued to {0} and is valid from {1} until {2}.",
                    localCertificate.Subject,
                    localCertificate.GetEffectiveDateString(),
                    localCertificate.GetExpirationDateString());

            }
            else
            {
                PluginContext.Log.InfoFormat("Local certificate is null.");
            }
            // Display the properties of the client's certificate.
            X509Certificate remoteCertificate = stream.RemoteCertificate;
            if (stream.RemoteCertificate != null)
            {
                PluginContext.Log.InfoFormat("Remote cert was issued to {0} and is valid from {1} until {2}.",
                    remoteCertificate.Subject,
                    remoteCertificate.GetEffectiveDateString(),
                    remoteCertificate.GetExpirationDateString());
            }
            else
            {
                PluginContext.Log.InfoFormat("Remote certificate is null.");
            }
        }

        /// <summary>
        /// Writes fixed usage text to the plugin log.
        /// </summary>
        private static void DisplayUsage()
        {
            PluginContext.Log.InfoFormat("To start the server specify:");
            PluginContext.Log.InfoFormat("serverSync certificateFile.cer");
        }
    }
}
