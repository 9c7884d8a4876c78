// Host example: does the point-of-sale host's part for the fast-payment plug-in, with the host stand-in.
// Pay shows WPF windows, so it is not called here.
using System;
using Resto.Front.Api;
using Resto.Front.Api.Host;
using Resto.Front.Api.LorreTra;

namespace LorreTraHostExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new FrontHost();
            host.AddUser("Администратор", "00000000");
            // The plug-in object lives for the using block, and every call below runs while it
            // exists.
            using (new LorreTra())
            {
                // The name lookup comes after the plug-in object is created, inside the block.
                var processor = host.PaymentSystems["TaltatoSbp"];
                Console.WriteLine("Registered payment system: " + processor.PaymentSystemName);
                var sbp = new PaymentType { Name = "СБП" };
                var order = host.AddOrder(1500);

                // The same CanPaySilently call is made under two different shown screens, so the
                // two printed results compare them.
                host.ShowScreen(new Screen());
                Console.WriteLine("CanPaySilently, order screen: " + processor.CanPaySilently(1500, order.Id, sbp.Id, null));
                host.ShowScreen(new OrderPayScreen());
                Console.WriteLine("CanPaySilently, pay screen: " + processor.CanPaySilently(1500, order.Id, sbp.Id, null));

                // The view manager's value is the first argument, or "AS200" by default. The next
                // line prints the static LorreTra.CashLinkNumber that CollectData is expected to
                // have set.
                processor.CollectData(order.Id, sbp.Id, null, null, new ViewManager(args.Length > 0 ? args[0] : "AS200"), null);
                Console.WriteLine("CollectData chose cash link: " + LorreTra.CashLinkNumber);
                var item = host.AddPayment(order.Id, sbp, 1500);
                // The order now holds a 1500 payment, so this second CollectData goes through Try
                // and may only report an exception.
                Try("CollectData, second payment", () => processor.CollectData(order.Id, sbp.Id, null, null, new ViewManager("AS100"), null));

                // The order is fetched again from the host so the handler sees it with the added
                // payment.
                processor.OnPaymentAdded(host.GetOrderById(order.Id), item, null, host, null, null, null);
                Console.WriteLine("OnPaymentAdded, payment sum: " + host.GetOrderById(order.Id).Payments[0].Sum);
                Try("PaySilently", () => processor.PaySilently(1500, order, item, Guid.NewGuid(), null, null, new ReceiptPrinter(), null));
                Try("ReturnPayment", () => processor.ReturnPayment(1500, order.Id, sbp.Id, Guid.NewGuid(), null, null, new ReceiptPrinter(), null, null));
            }
        }

        /// <summary>
        /// Prints "done" or the exception's type and message without rethrowing, so later steps
        /// still run.
        /// </summary>
        private static void Try(string what, Action action)
        {
            try
            {
                action();
                Console.WriteLine(what + ": done");
            }
            catch (Exception ex)
            {
                Console.WriteLine(what + ": " + ex.GetType().Name + ": " + ex.Message);
            }
        }
    }
}
