// Stand-in for the point-of-sale host program: a small in-memory restaurant behind the plug-in API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api.V5.Data.Brd;
using Resto.Front.Api.V5.Data.Organization.Sections;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Payments;
using Resto.Front.Api.V5.UI;

namespace Resto.Front.Api.V5.InMemory
{
    public class Table : ITable
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
    }

    public class Section : IRestaurantSection
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public List<Table> Tables { get; } = new List<Table>();
        IEnumerable<ITable> IRestaurantSection.Tables => Tables;
    }

    public class Product : IProduct
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public int CashRegister { get; set; }
    }

    public class User : IUser
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public class Guest : IOrderGuest
    {
        public string Name { get; set; }
    }

    public class ItemComment : IOrderItemComment
    {
        public string Comment { get; set; }
    }

    public class OrderItem : IOrderItem
    {
        public Product Product { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal ResultSum => Price * Amount;
        IProduct IOrderItem.Product => Product;
    }

    public class ProductItem : OrderItem, IOrderProductItem
    {
        public ItemComment Comment { get; set; }
        public List<OrderItem> Modifiers { get; } = new List<OrderItem>();
        public bool Printed { get; set; }
        IOrderItemComment IOrderProductItem.Comment => Comment;
        IReadOnlyList<IOrderItem> IOrderProductItem.AssignedModifiers => Modifiers;
    }

    public class PaymentType : IPaymentType
    {
        public string Name { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public PaymentType Type { get; set; }
        public decimal Sum { get; set; }
        public bool IsProcessedExternally { get; set; }
        IPaymentType IPaymentItem.Type => Type;
    }

    public class DiscountCard : IDiscountCard
    {
        public string CardNumber { get; set; }
        public decimal Percent { get; set; }
    }

    public class Reserve : IReserve
    {
        public Order Order { get; set; }
        public DateTime EstimatedStartTime { get; set; }
        IOrder IReserve.Order => Order;
    }

    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public List<Table> Tables { get; } = new List<Table>();
        public List<ProductItem> Items { get; } = new List<ProductItem>();
        public List<Guest> Guests { get; } = new List<Guest>();
        public User Waiter { get; set; }
        public List<PaymentItem> Payments { get; } = new List<PaymentItem>();
        public DiscountCard DiscountCard { get; set; }
        public bool IsBanquetOrder { get; set; }
        public DateTime? BillTime { get; set; }
        public decimal ResultSum =>
            Math.Round(Items.Sum(i => i.ResultSum + i.Modifiers.Sum(m => m.ResultSum)) * (100 - (DiscountCard?.Percent ?? 0)) / 100, 2);
        IEnumerable<ITable> IOrder.Tables => Tables;
        IReadOnlyList<IOrderItem> IOrder.Items => Items;
        IReadOnlyList<IOrderGuest> IOrder.Guests => Guests;
        IUser IOrder.Waiter => Waiter;
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
    }

    class Credentials : ICredentials
    {
        public Credentials(User user) { User = user; }
        public User User { get; }
    }

    public class Operations : IOperationService
    {
        readonly object sync = new object();
        public List<Section> Sections { get; } = new List<Section>();
        public List<Order> Orders { get; } = new List<Order>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<DiscountCard> DiscountCards { get; } = new List<DiscountCard>();
        public List<Reserve> Reserves { get; } = new List<Reserve>();
        public Dictionary<string, User> UsersByPin { get; } = new Dictionary<string, User>();
        public List<string> Notifications { get; } = new List<string>();

        public IEnumerable<IRestaurantSection> GetRestaurantSections() => Sections;
        public IEnumerable<IOrder> GetOrders() { lock (sync) return Orders.ToList(); }
        public IOrder GetOrderById(Guid orderId) { lock (sync) return Orders.FirstOrDefault(o => o.Id == orderId); }
        public IEnumerable<IDiscountCard> GetDiscountCards() => DiscountCards;
        public IEnumerable<IPaymentType> GetPaymentTypes() => PaymentTypes;
        public IEnumerable<IReserve> GetReserves() => Reserves;

        public ICredentials AuthenticateByPin(string pin)
        {
            User user;
            if (pin == null || !UsersByPin.TryGetValue(pin, out user))
                throw new UnauthorizedAccessException("Wrong PIN");
            return new Credentials(user);
        }

        // Checks the credentials, and that the order is this host's and still open.
        Order Open(ICredentials credentials, IOrder order)
        {
            if (!(credentials is Credentials))
                throw new UnauthorizedAccessException("Not authenticated");
            var o = order as Order;
            if (o == null || !Orders.Contains(o))
                throw new ArgumentException("Unknown order");
            if (o.Status == OrderStatus.Closed || o.Status == OrderStatus.Deleted)
                throw new InvalidOperationException($"Order {o.Number} is {o.Status}");
            return o;
        }

        public void AddDiscountByCardNumber(string cardNumber, IOrder order, IDiscountCard card, ICredentials credentials)
        {
            lock (sync)
            {
                var o = Open(credentials, order);
                o.DiscountCard = DiscountCards.FirstOrDefault(c => c == card && c.CardNumber == cardNumber)
                    ?? throw new ArgumentException("Unknown discount card " + cardNumber);
            }
        }

        public CheckSplitRequiredResult NeedToSplitOrderBeforePayment(IOrder order)
        {
            lock (sync)
                return ((Order)order).Items.Select(i => i.Product.CashRegister).Distinct().Count() > 1
                    ? CheckSplitRequiredResult.SplitRequired : CheckSplitRequiredResult.NotRequired;
        }

        // Leaves the first cash register's items in the order and moves each other register's items to a new order.
        public IEnumerable<IOrder> SplitOrderBetweenCashRegisters(ICredentials credentials, IOrder order)
        {
            lock (sync)
            {
                var o = Open(credentials, order);
                var result = new List<IOrder> { o };
                foreach (var group in o.Items.GroupBy(i => i.Product.CashRegister).Skip(1).ToList())
                {
                    var part = new Order { Number = Orders.Max(x => x.Number) + 1, Waiter = o.Waiter, DiscountCard = o.DiscountCard, IsBanquetOrder = o.IsBanquetOrder };
                    part.Tables.AddRange(o.Tables);
                    part.Guests.AddRange(o.Guests);
                    foreach (var item in group)
                    {
                        o.Items.Remove(item);
                        part.Items.Add(item);
                    }
                    Orders.Add(part);
                    result.Add(part);
                }
                return result;
            }
        }

        public void AddExternalPaymentItem(decimal sum, bool isProcessedExternally, object paymentData, IPaymentType paymentType, IOrder order, ICredentials credentials)
        {
            lock (sync)
            {
                var o = Open(credentials, order);
                var type = PaymentTypes.FirstOrDefault(t => t == paymentType) ?? throw new ArgumentException("Unknown payment type");
                o.Payments.Add(new PaymentItem { Type = type, Sum = sum, IsProcessedExternally = isProcessedExternally });
            }
        }

        public void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderItem> items)
        {
            lock (sync)
            {
                foreach (var item in Open(credentials, order).Items.Where(i => items.Contains(i)))
                    item.Printed = true;
            }
        }

        public string BillOrder(ICredentials credentials, IOrder order, int billNumber)
        {
            lock (sync)
            {
                var o = Open(credentials, order);
                if (o.Status != OrderStatus.New)
                    throw new InvalidOperationException($"Order {o.Number} is already billed");
                o.Status = OrderStatus.Bill;
                o.BillTime = DateTime.Now;
                return $"Bill {billNumber}: order {o.Number}, sum {o.ResultSum}";
            }
        }

        public void PayOrder(ICredentials credentials, IOrder order)
        {
            lock (sync)
            {
                var o = Open(credentials, order);
                if (o.Status != OrderStatus.Bill)
                    throw new InvalidOperationException($"Order {o.Number} is not billed");
                if (o.Payments.Sum(p => p.Sum) < o.ResultSum)
                    throw new InvalidOperationException($"Order {o.Number} is not paid in full");
                o.Status = OrderStatus.Closed;
            }
        }

        public void AddNotificationMessage(string message, string source)
        {
            lock (sync) Notifications.Add(source + ": " + message);
        }
    }

    public class Log : ILog
    {
        readonly TextWriter writer;
        public Log(TextWriter writer) { this.writer = TextWriter.Synchronized(writer); }
        public void Info(string message) => writer.WriteLine("INFO  " + message);
        public void Error(string message) => writer.WriteLine("ERROR " + message);
    }

    public class Integration : IIntegrationService
    {
        readonly Dictionary<string, Action<IViewManager, IReceiptPrinter, IProgressBar>> buttons =
            new Dictionary<string, Action<IViewManager, IReceiptPrinter, IProgressBar>>();

        public IEnumerable<string> Buttons => buttons.Keys;

        public void AddButton(string caption, Action<IViewManager, IReceiptPrinter, IProgressBar> callback) => buttons.Add(caption, callback);

        // The user presses a plug-in's button.
        public void Press(string caption, IViewManager viewManager, IReceiptPrinter printer, IProgressBar progressBar) =>
            buttons[caption](viewManager, printer, progressBar);
    }
}
