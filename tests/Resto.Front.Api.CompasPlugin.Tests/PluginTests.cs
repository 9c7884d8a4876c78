/*
 * Tests the Compas plug-in through the example host. A shared HostFixture starts the plug-in on an
 * in-memory restaurant, and each test posts a JSON action through a CompasClient, then checks the
 * answer and the orders, payments and notifications held by the host's Operations. Raw-socket
 * tests check that the TLS listener refuses a TLS 1.0-only client and logs an early disconnect
 * without an error. One test presses the plug-in's button with scripted chooser and printer
 * objects. Because the restaurant is shared, orders made by tests go to a table other than the one
 * getOrders is checked on.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using CompasHostExample;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.InMemory;
using Xunit;

namespace Resto.Front.Api.CompasPlugin.Tests
{
    // One host and one plug-in for all tests: the plug-in's context and settings are process-wide.
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// Unique temp folder for the plug-in's and clients' keys, deleted in Dispose.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "compas-test-" + Guid.NewGuid().ToString("N"));
        public readonly Operations Ops = Program.Restaurant();
        public readonly Integration Integration = new Integration();
        public readonly StringWriter Output = new StringWriter();
        public readonly CompasPlugin Plugin;
        public readonly CompasClient Client;

        public HostFixture()
        {
            Directory.CreateDirectory(Dir);
            Plugin = Program.Start(Dir, Ops, Integration, Output);
            Client = new CompasClient(Dir, "client");
        }

        public void Dispose()
        {
            Plugin.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    public class PluginTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture host;
        /// <summary>
        /// Different cash registers; closeOrder splits an order into one part per register.
        /// </summary>
        private readonly Product dish = new Product { Name = "Плов", CashRegister = 1 };
        private readonly Product drink = new Product { Name = "Сок", CashRegister = 2 };

        public PluginTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Serializes an anonymous object to JSON, posts it through the given client or the shared
        /// one, and parses the reply.
        /// </summary>
        private JObject Post(object request, CompasClient client = null)
        {
            return JObject.Parse((client ?? host.Client).Post(JsonConvert.SerializeObject(request)));
        }

        /// <summary>
        /// Failures come back with success false and the message in error_message.
        /// </summary>
        private static void AssertError(JObject answer, string message)
        {
            Assert.False((bool)answer["success"]);
            Assert.Equal(message, (string)answer["error_message"]);
        }

        private Order NewOrder(params ProductItem[] items)
        {
            // New orders go on the second section's first table, away from Sections[0].Tables[0],
            // whose order list is checked exactly.
            return Program.AddOrder(host.Ops, host.Ops.Sections[1].Tables[0], "Гость", items);
        }

        [Fact]
        public void GetTablesListsEverySectionWithItsTables()
        {
            var answer = Post(new { action = "getTables" });

            Assert.True((bool)answer["success"]);
            // Each section becomes "name:id/number,..." on both sides, so sections, tables and
            // their order must all match.
            Assert.Equal(host.Ops.Sections.Select(s => s.Name + ":" + string.Join(",", s.Tables.Select(t => t.Id + "/" + t.Number))),
                answer["data"].Select(s => s["name"] + ":" + string.Join(",", s["tables"].Select(t => t["Id"] + "/" + t["Number"]))));
        }

        [Fact]
        public void GetOrdersReturnsTheTablesOpenOrdersButNotALaterBanquet()
        {
            var table = host.Ops.Sections[0].Tables[0];
            var started = Program.AddOrder(host.Ops, table, "Свадьба", Program.Item(dish, 100));
            started.IsBanquetOrder = true;
            // A banquet whose reserve started an hour ago must appear in the table's open orders.
            host.Ops.Reserves.Add(new Reserve { Order = started, EstimatedStartTime = DateTime.Now.AddHours(-1) });

            var orders = (JArray)Post(new { action = "getOrders", tableId = table.Id })["data"];

            // Exactly order 1 and this banquet, in that order.
            Assert.Equal(new[] { 1, started.Number }, orders.Select(o => (int)o["number"]));
            var order = orders[0];
            // 580 = Борщ 350 + its Сметана modifier 30 + Чай 200, so the order total includes
            // modifier totals.
            Assert.Equal(580m, (decimal)order["totalsum"]);
            Assert.Equal("Иван", (string)order["guest"]);
            Assert.Equal("Анна", (string)order["waiter_name"]);
            Assert.Equal("New", (string)order["status"]);
            Assert.Equal(new[] { "Борщ:350:без лука:Сметана/30", "Чай:200::" },
                order["products"].Select(p => p["name"] + ":" + (decimal)p["total"] + ":" + p["comment"] + ":" +
                    string.Join(",", (p["modificators"] as JArray ?? new JArray()).Select(m => m["name"] + "/" + (decimal)m["total"]))));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("00000000-0000-0000-0000-000000000000")]
        public void GetOrdersWithoutATableFails(string tableId)
        {
            // A null tableId and an empty Guid are both treated as a missing table.
            AssertError(Post(new { action = "getOrders", tableId }), "Не указан стол");
        }

        [Fact]
        public void DiscountOrderAppliesTheCardsDiscount()
        {
            var order = NewOrder(Program.Item(dish, 1000));

            var answer = Post(new { action = "discountOrder", orderId = order.Id, discountCard = "777" });

            Assert.True((bool)answer["success"]);
            // Card 777 takes 1000 down to 900, a 10% discount.
            Assert.Equal(900m, order.ResultSum);
        }

        [Fact]
        public void CloseOrderAppliesTheCardAndSplitsBetweenCashRegisters()
        {
            var order = NewOrder(Program.Item(dish, 1000), Program.Item(drink, 200));

            var answer = Post(new { action = "closeOrder", orderId = order.Id, discountCard = "777" });

            Assert.True((bool)answer["success"]);
            // Each returned id must name an order in the host; the first part is the original
            // order.
            var parts = answer["data"].Select(o => host.Ops.Orders.Single(x => x.Id == (Guid)o["id"])).ToList();
            Assert.Equal(order, parts[0]);
            // 1000 → 900 on register 1 and 200 → 180 on register 2, both 10% off. The answer's
            // totals match the orders.
            Assert.Equal(new[] { 900m, 180m }, parts.Select(p => p.ResultSum));
            Assert.Equal(new[] { 900m, 180m }, answer["data"].Select(o => (decimal)o["totalsum"]));
        }

        [Theory]
        [InlineData("discountOrder")]
        [InlineData("closeOrder")]
        public void AnUnknownCardIsRefused(string action)
        {
            var order = NewOrder(Program.Item(dish, 1000));

            AssertError(Post(new { action, orderId = order.Id, discountCard = "000" }), "Нет скидочной карты с номером 000");
            // A refused card must leave the order without any discount card.
            Assert.Null(order.DiscountCard);
        }

        [Fact]
        public void PayOrderWithTheFullAmountPaysAndClosesTheOrder()
        {
            var order = NewOrder(Program.Item(dish, 300));

            var answer = Post(new { action = "payOrder", orderId = order.Id, amount = 300m });

            Assert.True((bool)answer["success"]);
            Assert.Equal("Заказ полностью оплачен", (string)answer["data"]);
            Assert.Equal(OrderStatus.Closed, order.Status);
            Assert.NotNull(order.BillTime);
            Assert.True(order.Items.All(i => i.Printed));
            Assert.Equal("Compas", order.Payments.Single().Type.Name);
            Assert.Equal(300m, order.Payments.Single().Sum);
            Assert.Contains($"Compas: Заказ {order.Number} оплачен гостем при помощи Compas", host.Ops.Notifications);
            // A second payment of the now closed order is refused.
            AssertError(Post(new { action = "payOrder", orderId = order.Id, amount = 300m }), "Заказ оплачен или удален");
        }

        [Fact]
        public void PayOrderRefusesAPartialAmountAnUnknownOrderAndAnUnknownAction()
        {
            var order = NewOrder(Program.Item(dish, 300));
            var unknown = Guid.NewGuid();

            // Even 0.01 short is refused, and the order stays New with no payment.
            AssertError(Post(new { action = "payOrder", orderId = order.Id, amount = 299.99m }), "Необходимо оплачивать заказ полностью");
            Assert.Equal(OrderStatus.New, order.Status);
            Assert.Empty(order.Payments);
            AssertError(Post(new { action = "payOrder", orderId = unknown, amount = 300m }), $"Не найден заказ с id {unknown}");
            // Any action the plug-in does not handle, here refund, gets an error starting with
            // this text.
            Assert.StartsWith("Неизвестное действие", (string)Post(new { action = "refund", orderId = order.Id })["error_message"]);
        }

        [Fact]
        public void AClientWithAnotherKeyIsRefused()
        {
            Program.MakeKeys(host.Dir, "stranger");

            // The stranger's keys are made in the same folder, yet the plug-in still answers in
            // JSON with an error, so the refusal comes after the connection is set up.
            AssertError(Post(new { action = "getTables" }, new CompasClient(host.Dir, "stranger")), "Неправильный сертификат клиента!");
        }

        [Fact]
        public void AClientOfferingOnlyTls10IsRefused()
        {
            // The callback accepts any server certificate, so the failure can only come from the
            // server refusing TLS 1.0.
            using (var tcp = new TcpClient("127.0.0.1", Properties.Settings.Default.Port))
            using (var ssl = new SslStream(tcp.GetStream(), false, (s, c, chain, e) => true))
                Assert.ThrowsAny<Exception>(() => ssl.AuthenticateAsClient("localhost", null, SslProtocols.Tls, false));
        }

        [Fact]
        public void AClientThatLeavesBeforeTheHandshakeLeavesNoErrorInTheLog()
        {
            var start = host.Output.ToString().Length;
            using (var tcp = new TcpClient("127.0.0.1", Properties.Settings.Default.Port))
            {
                // Closing the send side gives the server end-of-stream before any handshake. The
                // Read then waits until the server closes its side.
                tcp.Client.Shutdown(SocketShutdown.Send);
                tcp.GetStream().Read(new byte[1], 0, 1);
            }
            // Gives the plug-in 300 ms to write its log lines before they are read.
            Thread.Sleep(300);

            var log = host.Output.ToString().Substring(start);
            // The failed handshake must be logged without any line marked ERROR.
            Assert.Contains("Authentication failed", log);
            Assert.DoesNotContain("ERROR", log);
        }

        [Fact]
        public void TheButtonPrintsTheChosenTablesQrCodeAndNothingWhenCancelled()
        {
            var printer = new Printer();
            var button = host.Integration.Buttons.Single();

            // Chooser(-1) cancels the choice, and nothing may be printed.
            host.Integration.Press(button, new Chooser(-1), printer, null);
            Assert.Empty(printer.Printed);

            // Choice 3 is expected to print the caption and, as the QR code, the id of the second
            // section's second table.
            host.Integration.Press(button, new Chooser(3), printer, null);
            var doc = printer.Printed.Single().Doc;
            Assert.Equal("Терраса. Стол №12", (string)doc.Element("center"));
            Assert.Equal(host.Ops.Sections[1].Tables[1].Id.ToString(), (string)doc.Element("qrcode"));
        }
    }
}
