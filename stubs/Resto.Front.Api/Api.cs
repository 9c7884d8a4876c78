// Stand-in for the point-of-sale host's plug-in API: the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public interface ILog
    {
        void Info(string message);
        void Error(string message);
    }

    public interface IReceiptPrinter
    {
        void Print(ReceiptSlip slip);
    }

    public interface INotificationService
    {
        IObservable<IScreen> ScreenChanged { get; }
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);
        ICredentials AuthenticateByPin(string pin);
        void ChangePaymentItemSum(decimal sum, decimal tipsSum, decimal resultSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        IDisposable RegisterPaymentSystem(IPaymentProcessor processor);
    }

    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
        void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    public class ReceiptSlip
    {
        public XElement Doc { get; set; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderServiceTypes { Common, DeliveryByCourier, DeliveryPickUp }

    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        IPaymentType Type { get; }
        decimal Sum { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }
        decimal ResultSum { get; }
        bool IsFastFoodOrder { get; }
        IOrderType OrderType { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale { }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentDataContext { }

    public interface IPaymentType
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen { }

    public interface IOrderPayScreen : IScreen { }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials { }

    public interface IUser { }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public bool KeepInOrder { get; }
        public PaymentActionFailedException(string message, bool keepInOrder = false) : base(message) { KeepInOrder = keepInOrder; }
    }

    public class PaymentActionCancelledException : Exception
    {
        public bool KeepInOrder { get; }
        public PaymentActionCancelledException(string message, bool keepInOrder) : base(message) { KeepInOrder = keepInOrder; }
    }

    public class EntityModifiedException : Exception
    {
        public EntityModifiedException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new Observer<T>(onNext));
        }

        private class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _onNext;
            public Observer(Action<T> onNext) { _onNext = onNext; }
            public void OnNext(T value) { _onNext(value); }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}

namespace Resto.Front.Api.UI
{
    public enum ButtonWidth { Normal, Wide }

    public interface IViewManager
    {
        T ShowChooserPopup<T>(string title, IReadOnlyList<T> items, Func<T, string> getText, T selectedItem, ButtonWidth buttonWidth);
        void ShowErrorPopup(string message);
    }
}
