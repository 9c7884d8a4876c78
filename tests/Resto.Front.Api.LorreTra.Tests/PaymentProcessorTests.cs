/*
 * Runs integration tests of the LorreTra plugin's "TaltatoSbp" payment processor against an
 * SbpBankServer on a local port. BankFixture starts one bank server for the whole class. Each
 * test's constructor resets the settings, deletes sbp_storage.json, writes two cash links to
 * cash_links.json beside the plugin assembly and then creates a new LorreTra. The test reads the
 * processor from the FrontHost. Store asks the bank for a real QR and saves the order's SbpData,
 * so later calls to the processor and the bank can find it by order and qrcId. The tests cover
 * CanPaySilently, CollectData, the SBP client, PaySilently, ReturnPayment and the sum correction
 * in OnPaymentAdded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Host;
using Resto.Front.Api.LorreTra.Properties;
using SbpBank;
using Xunit;

namespace Resto.Front.Api.LorreTra.Tests
{
    /// <summary>
    /// xUnit builds this once for the class, so all tests share one bank server and its recorded
    /// QRs.
    /// </summary>
    public class BankFixture : IDisposable
    {
        public SbpBankServer Bank { get; } = new SbpBankServer(FreePort());

        public BankFixture() { Bank.Start(); }

        /// <summary>
        /// Binding port 0 lets the OS pick a free port. The listener is stopped so the bank server,
        /// or the unreachable-bank test, can use that number.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() { Bank.Dispose(); }
    }

    [Collection("LorreTra")]
    public class PaymentProcessorTests : IClassFixture<BankFixture>, IDisposable
    {
        /// <summary>
        /// The constructor writes and deletes the storage files in this directory, and the restart
        /// test shows the plugin loads them from here.
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(typeof(LorreTra).Assembly.Location);
        private readonly SbpBankServer _bank;
        private readonly FrontHost _host = new FrontHost();
        private readonly PaymentType _sbp = new PaymentType { Name = "СБП" };
        /// <summary>
        /// Not readonly, because the restart test disposes the plugin and replaces it.
        /// </summary>
        private LorreTra _plugin;

        public PaymentProcessorTests(BankFixture fixture)
        {
            _bank = fixture.Bank;
            _host.AddUser("Admin", "1234");
            Settings.Default["change_sum_pin"] = "1234";
            Settings.Default["sbp_url"] = _bank.Url;
            Settings.Default["use_cash_links"] = false;
            Settings.Default["default_cash_link"] = "";
            Settings.Default["use_fz54"] = false;
            // Deleting the stored payments keeps orders saved by an earlier test out of the
            // plugin's storage.
            File.Delete(Path.Combine(Folder, "sbp_storage.json"));
            // Writes two links, AS100 and AS200, for the cash-link tests to choose from and for
            // the restart test to find.
            File.WriteAllText(Path.Combine(Folder, "cash_links.json"), "[{\"number\":\"AS100\"},{\"number\":\"AS200\"}]");
            _plugin = new LorreTra();
        }

        /// <summary>
        /// Disposing the plugin is expected to unregister the processor; the restart test asserts
        /// that PaymentSystems is then empty.
        /// </summary>
        public void Dispose() { _plugin.Dispose(); }

        /// <summary>
        /// Looked up on each use, because a recreated plugin registers a new processor instance.
        /// </summary>
        private IPaymentProcessor Processor { get { return _host.PaymentSystems["TaltatoSbp"]; } }

        private SbpData Store(IOrder order, decimal sum, OrderStatusEnum status = OrderStatusEnum.NEW, bool fastfood = false)
        {
            // The response comes from the bank server with no cash link, so its qrcId exists there
            // for the cancel and refund tests.
            var data = new SbpData { orderId = order.Id, sum = sum, status = status, fastfood = fastfood, response = SBP.GetQr(order, sum, null) };
            LorreTra.Storage.AddData(data);
            // Saving writes the file, so a new plugin or a fresh OfflineStorage can read the entry
            // back.
            LorreTra.Storage.Save();
            return data;
        }

        [Fact]
        public void Start_RegistersProcessorAndLoadsStoragesFromFiles()
        {
            var order = _host.AddOrder(150);
            Store(order, 150);
            // Disposing and recreating the plugin shows that the stored sum and cash links come
            // back from the files, not from memory.
            _plugin.Dispose();
            Assert.Empty(_host.PaymentSystems);

            _plugin = new LorreTra();

            Assert.Equal("TaltatoSbp", Processor.PaymentSystemKey);
            Assert.Equal(150, LorreTra.Storage.GetData(order.Id).sum);
            Assert.Equal(new[] { "AS100", "AS200" }, LorreTra.CashLinksStorage.GetData().Select(a => a.number));
        }

        [Theory]
        [InlineData(true, false, false, "", 100, true)]
        [InlineData(true, true, false, "", 100, false)]
        [InlineData(false, false, true, "AS100", 100, true)]
        [InlineData(false, false, true, "AS100", 0, false)]
        [InlineData(false, false, false, "AS100", 100, false)]
        public void CanPaySilently_FollowsStoredDataScreenAndCashLinks(bool stored, bool payScreen, bool cashLinks, string defaultLink, int sum, bool expected)
        {
            var order = _host.AddOrder(sum);
            if (stored)
                Store(order, sum);
            Settings.Default["use_cash_links"] = cashLinks;
            Settings.Default["default_cash_link"] = defaultLink;
            // A plain Screen is shown first so the current screen is known. OrderPayScreen is
            // added on top only for the row that needs it.
            _host.ShowScreen(new Screen());
            if (payScreen)
                _host.ShowScreen(new OrderPayScreen());

            Assert.Equal(expected, Processor.CanPaySilently(sum, order.Id, _sbp.Id, null));
        }

        [Fact]
        public void CanPaySilently_WithoutOrderIsFalse()
        {
            _host.ShowScreen(new Screen());

            Assert.False(Processor.CanPaySilently(100, null, _sbp.Id, null));
        }

        [Fact]
        public void CollectData_RefusesSecondPaymentOfSameType()
        {
            var order = _host.AddOrder(100);
            _host.AddPayment(order.Id, _sbp, 100);

            // The order already has one SBP payment, so CollectData must cancel with this message.
            var ex = Assert.Throws<PaymentActionCancelledException>(() => Processor.CollectData(order.Id, _sbp.Id, null, null, new ViewManager("AS100"), null));
            Assert.Equal("Нельзя добавлять больше одной оплаты", ex.Message);
        }

        [Theory]
        [InlineData("AS200", "AS100", "AS200")]
        [InlineData("", "AS100", "AS100")]
        public void CollectData_KeepsDefaultOrChosenCashLink(string defaultLink, string choice, string expected)
        {
            Settings.Default["use_cash_links"] = true;
            Settings.Default["default_cash_link"] = defaultLink;
            LorreTra.use_fz54 = true;
            var order = _host.AddOrder(100);

            Processor.CollectData(order.Id, _sbp.Id, null, null, new ViewManager(choice), null);

            Assert.Equal(expected, LorreTra.CashLinkNumber);
        }

        [Fact]
        public void BankClient_IssuesQrAndReportsState()
        {
            var order = _host.AddOrder(250);

            // Sends AS100 as the cash link, which the bank server records next to the sum.
            var qr = SBP.GetQr(order, 250, "AS100");

            Assert.Equal("0", qr.data.ErrorCode);
            // The QR payload is expected to contain its own qrcId.
            Assert.Contains(qr.data.qrcId, qr.qr);
            Assert.Equal(250, _bank.Qrs[qr.data.qrcId].Sum);
            Assert.Equal("AS100", _bank.Qrs[qr.data.qrcId].CashLink);
            var request = new StateRequest { qrcId = qr.data.qrcId, payrrn = qr.data.payrrn };
            // An unpaid QR reports NTST; after MarkPaid the same request reports ACWP.
            Assert.Equal("NTST", SBP.GetState(request).data.status);
            _bank.MarkPaid(qr.data.qrcId);
            Assert.Equal("ACWP", SBP.GetState(request).data.status);
        }

        [Fact]
        public void BankClient_UnreachableBankGivesNull()
        {
            // The port was just freed, so nothing listens there, and both client calls are
            // expected to return null, not throw.
            Settings.Default["sbp_url"] = "http://127.0.0.1:" + BankFixture.FreePort() + "/";

            Assert.Null(SBP.GetQr(_host.AddOrder(10), 10, null));
            Assert.Null(SBP.GetState(new StateRequest { qrcId = "AD1", payrrn = "1" }));
        }

        [Fact]
        public void PaySilently_ReturnsForPaidOrderOnly()
        {
            var paid = _host.AddOrder(100);
            Store(paid, 100, OrderStatusEnum.PAID);
            var unpaid = _host.AddOrder(100);
            Store(unpaid, 100);

            // The order stored as PAID returns normally. The one stored as NEW fails with "Order
            // not paid".
            Processor.PaySilently(100, paid, null, Guid.NewGuid(), null, null, null, null);
            var ex = Assert.Throws<PaymentActionFailedException>(() => Processor.PaySilently(100, unpaid, null, Guid.NewGuid(), null, null, null, null));
            Assert.Equal("Order not paid", ex.Message);
        }

        [Fact]
        public void ReturnPayment_WithoutStoredDataFails()
        {
            // This order has no stored SbpData, so the return must fail.
            var ex = Assert.Throws<PaymentActionFailedException>(() => Processor.ReturnPayment(100, _host.AddOrder(100).Id, _sbp.Id, Guid.NewGuid(), null, null, null, null, null));
            Assert.Equal("Отсутвуют данные для возврата", ex.Message);
        }

        [Theory]
        [InlineData(false, "CNCL")]
        [InlineData(true, "RFND")]
        public void ReturnPayment_CancelsOrRefundsAtBank(bool paid, string bankStatus)
        {
            var order = _host.AddOrder(100);
            var qrcId = Store(order, 100).response.data.qrcId;
            if (paid)
                _bank.MarkPaid(qrcId);

            Processor.ReturnPayment(100, order.Id, _sbp.Id, Guid.NewGuid(), null, null, null, null, null);

            Assert.Equal(bankStatus, _bank.Qrs[qrcId].Status);
            Assert.Equal(OrderStatusEnum.CANCELED, LorreTra.Storage.GetData(order.Id).status);
            // Reading the file through a new OfflineStorage shows the CANCELED status was saved,
            // not only changed in memory.
            Assert.Equal(OrderStatusEnum.CANCELED, new OfflineStorage<SbpData>(Path.Combine(Folder, "sbp_storage.json")).GetData(order.Id).status);
            // Removing the payment again (or Pay after a refund) needs nothing more from the bank.
            Processor.ReturnPayment(100, order.Id, _sbp.Id, Guid.NewGuid(), null, null, null, null, null);
        }

        [Fact]
        public void ReturnPayment_SurfacesBankRefusal()
        {
            var order = _host.AddOrder(100);
            // The bank rejects this QR, so the return fails with the bank status in the message
            // and the stored status stays NEW.
            _bank.MarkRejected(Store(order, 100).response.data.qrcId);

            var ex = Assert.Throws<PaymentActionFailedException>(() => Processor.ReturnPayment(100, order.Id, _sbp.Id, Guid.NewGuid(), null, null, null, null, null));
            Assert.Equal("Отмена невозможна, статус RJCT", ex.Message);
            Assert.Equal(OrderStatusEnum.NEW, LorreTra.Storage.GetData(order.Id).status);
        }

        [Theory]
        [InlineData(false, 90)]
        [InlineData(true, 100)]
        public void OnPaymentAdded_SetsStoredSumRetryingOnModifiedOrder(bool fastfood, int expected)
        {
            var order = _host.AddOrder(100, fastfood);
            var item = _host.AddPayment(order.Id, _sbp, 100);
            Store(order, 90, fastfood: fastfood);
            var current = _host.GetOrderById(order.Id);
            var reads = 0;
            // Only the first read of the order triggers an edit, so the processor's first attempt
            // works on an outdated order. Later reads leave the order alone, so a retry can
            // succeed.
            _host.OrderRead += id => { if (reads++ == 0) _host.EditOrder(id); };

            Processor.OnPaymentAdded(current, item, null, _host, null, null, null);

            Assert.Equal(expected, _host.GetOrderById(order.Id).Payments.Single().Sum);
        }
    }
}
