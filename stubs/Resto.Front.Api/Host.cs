// Stand-in for the point-of-sale host program: a small in-memory host behind the plug-in API.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public class FrontHost : IOperationService, INotificationService, ILog, IObservable<IScreen>
    {
        private readonly Dictionary<Guid, Order> _orders = new Dictionary<Guid, Order>();
        private readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        private readonly List<IObserver<IScreen>> _screenObservers = new List<IObserver<IScreen>>();
        public Dictionary<string, IPaymentProcessor> PaymentSystems { get; } = new Dictionary<string, IPaymentProcessor>();
        public List<string> LogLines { get; } = new List<string>();
        /// <summary>Raised after each GetOrderById, e.g. for another terminal to change the order meanwhile.</summary>
        public event Action<Guid> OrderRead;

        public FrontHost()
        {
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
        }

        public User AddUser(string name, string pin)
        {
            return _users[pin] = new User { Name = name };
        }

        public IOrder AddOrder(decimal sum, bool fastFood = false, OrderServiceTypes serviceType = OrderServiceTypes.Common)
        {
            var order = new Order { Id = Guid.NewGuid(), ResultSum = sum, IsFastFoodOrder = fastFood, OrderType = new OrderType { OrderServiceType = serviceType } };
            _orders[order.Id] = order;
            return order;
        }

        public IPaymentItem AddPayment(Guid orderId, IPaymentType type, decimal sum)
        {
            var item = new PaymentItem { Id = Guid.NewGuid(), Type = type, Sum = sum };
            _orders[orderId].Items.Add(item);
            EditOrder(orderId);
            return item;
        }

        /// <summary>Any change to an order makes earlier copies of it stale.</summary>
        public void EditOrder(Guid orderId)
        {
            _orders[orderId].Revision++;
        }

        public void ShowScreen(IScreen screen)
        {
            foreach (var observer in _screenObservers.ToList())
                observer.OnNext(screen);
        }

        public IOrder GetOrderById(Guid orderId)
        {
            var copy = _orders[orderId].Copy();
            OrderRead?.Invoke(orderId);
            return copy;
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            if (!_users.TryGetValue(pin, out var user))
                throw new UnauthorizedAccessException("Wrong PIN");
            return user;
        }

        public void ChangePaymentItemSum(decimal sum, decimal tipsSum, decimal resultSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            var current = _orders[order.Id];
            if (!(credentials is User))
                throw new UnauthorizedAccessException("Not authenticated");
            if (((Order)order).Revision != current.Revision)
                throw new EntityModifiedException("Order " + order.Id + " was modified");
            current.Items.First(p => p.Id == paymentItem.Id).Sum = sum;
            current.Revision++;
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor processor)
        {
            PaymentSystems.Add(processor.PaymentSystemKey, processor);
            return new Unsubscriber(() => PaymentSystems.Remove(processor.PaymentSystemKey));
        }

        public IObservable<IScreen> ScreenChanged { get { return this; } }

        public IDisposable Subscribe(IObserver<IScreen> observer)
        {
            _screenObservers.Add(observer);
            return new Unsubscriber(() => _screenObservers.Remove(observer));
        }

        public void Info(string message) { LogLines.Add("INFO " + message); }
        public void Error(string message) { LogLines.Add("ERROR " + message); }

        private class Unsubscriber : IDisposable
        {
            private Action _dispose;
            public Unsubscriber(Action dispose) { _dispose = dispose; }
            public void Dispose() { _dispose?.Invoke(); _dispose = null; }
        }
    }

    public class Order : IOrder
    {
        internal int Revision;
        internal List<PaymentItem> Items = new List<PaymentItem>();
        public Guid Id { get; set; }
        public decimal ResultSum { get; set; }
        public bool IsFastFoodOrder { get; set; }
        public IOrderType OrderType { get; set; }
        public IReadOnlyList<IPaymentItem> Payments { get { return Items; } }

        internal Order Copy()
        {
            var copy = (Order)MemberwiseClone();
            copy.Items = Items.Select(p => new PaymentItem { Id = p.Id, Type = p.Type, Sum = p.Sum }).ToList();
            return copy;
        }
    }

    public class OrderType : IOrderType
    {
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; }
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
    }

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public class User : IUser, ICredentials
    {
        public string Name { get; set; }
    }

    public class Screen : IScreen { }

    public class OrderPayScreen : IOrderPayScreen { }

    /// <summary>Answers each chooser with the given choice, if the chooser offers it.</summary>
    public class ViewManager : IViewManager
    {
        private readonly string _choice;
        public List<string> Errors { get; } = new List<string>();
        public ViewManager(string choice) { _choice = choice; }

        public T ShowChooserPopup<T>(string title, IReadOnlyList<T> items, Func<T, string> getText, T selectedItem, ButtonWidth buttonWidth)
        {
            // The title, selectedItem and buttonWidth are ignored and nothing is shown. The first
            // item whose text equals the fixed choice is returned, or default(T) (null for
            // reference types) when none matches, whereas the real host puts a popup in front of
            // the user.
            return items.FirstOrDefault(i => getText(i) == _choice);
        }

        /// <summary>
        /// The message is only recorded here for inspection, whereas the real host shows it to the
        /// user in a popup.
        /// </summary>
        public void ShowErrorPopup(string message) { Errors.Add(message); }
    }

    public class ReceiptPrinter : IReceiptPrinter
    {
        public List<ReceiptSlip> Printed { get; } = new List<ReceiptSlip>();
        /// <summary>
        /// Slips are only collected in memory here. Nothing reaches a printer as it would on the
        /// real host.
        /// </summary>
        public void Print(ReceiptSlip slip) { Printed.Add(slip); }
    }
}
