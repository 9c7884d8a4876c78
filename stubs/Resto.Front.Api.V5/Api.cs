// Stand-in for the point-of-sale host's plug-in API (version 5): the types and members the Compas plug-in calls.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.V5.Data.Brd;
using Resto.Front.Api.V5.Data.Cheques;
using Resto.Front.Api.V5.Data.Organization.Sections;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Payments;
using Resto.Front.Api.V5.UI;

namespace Resto.Front.Api.V5
{
    public interface IFrontPlugin : IDisposable { }

    public interface ILog
    {
        void Info(string message);
        void Error(string message);
    }

    public interface ICredentials { }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IOperationService
    {
        IEnumerable<IRestaurantSection> GetRestaurantSections();
        IEnumerable<IOrder> GetOrders();
        IOrder GetOrderById(Guid orderId);
        IEnumerable<IDiscountCard> GetDiscountCards();
        IEnumerable<IPaymentType> GetPaymentTypes();
        IEnumerable<IReserve> GetReserves();
        ICredentials AuthenticateByPin(string pin);
        void AddDiscountByCardNumber(string cardNumber, IOrder order, IDiscountCard card, ICredentials credentials);
        CheckSplitRequiredResult NeedToSplitOrderBeforePayment(IOrder order);
        IEnumerable<IOrder> SplitOrderBetweenCashRegisters(ICredentials credentials, IOrder order);
        void AddExternalPaymentItem(decimal sum, bool isProcessedExternally, object paymentData, IPaymentType paymentType, IOrder order, ICredentials credentials);
        void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderItem> items);
        string BillOrder(ICredentials credentials, IOrder order, int billNumber);
        void PayOrder(ICredentials credentials, IOrder order);
        void AddNotificationMessage(string message, string source);
    }

    public interface IIntegrationService
    {
        void AddButton(string caption, Action<IViewManager, IReceiptPrinter, IProgressBar> callback);
    }

    public static class PluginContext
    {
        public static ILog Log { get; private set; }
        public static IOperationService Operations { get; private set; }
        public static IIntegrationService Integration { get; private set; }

        // Called by the host before it constructs a plug-in.
        public static void Initialize(ILog log, IOperationService operations, IIntegrationService integration)
        {
            Log = log;
            Operations = operations;
            Integration = integration;
        }
    }
}

namespace Resto.Front.Api.V5.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.V5.Extensions
{
    public static class LogExtensions
    {
        public static void InfoFormat(this ILog log, string format, params object[] args)
        {
            log.Info(string.Format(format, args));
        }
    }
}

namespace Resto.Front.Api.V5.Data.Organization.Sections
{
    public interface ITable
    {
        Guid Id { get; }
        int Number { get; }
    }

    public interface IRestaurantSection
    {
        Guid Id { get; }
        string Name { get; }
        IEnumerable<ITable> Tables { get; }
    }
}

namespace Resto.Front.Api.V5.Data.Orders
{
    public enum OrderStatus { New, Bill, Closed, Deleted }

    public enum CheckSplitRequiredResult { NotRequired, SplitRequired }

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IOrderItem
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal Amount { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderItemComment
    {
        string Comment { get; }
    }

    public interface IOrderProductItem : IOrderItem
    {
        IOrderItemComment Comment { get; }
        IReadOnlyList<IOrderItem> AssignedModifiers { get; }
    }

    public interface IOrderGuest
    {
        string Name { get; }
    }

    public interface IDiscountCard
    {
        string CardNumber { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        IEnumerable<ITable> Tables { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IOrderGuest> Guests { get; }
        IUser Waiter { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        decimal ResultSum { get; }
        bool IsBanquetOrder { get; }
        DateTime? BillTime { get; }
    }
}

namespace Resto.Front.Api.V5.Data.Payments
{
    public interface IPaymentType
    {
        string Name { get; }
    }

    public interface IPaymentItem
    {
        IPaymentType Type { get; }
        decimal Sum { get; }
        bool IsProcessedExternally { get; }
    }
}

namespace Resto.Front.Api.V5.Data.Brd
{
    public interface IReserve
    {
        IOrder Order { get; }
        DateTime EstimatedStartTime { get; }
    }
}

namespace Resto.Front.Api.V5.Data.Cheques
{
    public class ReceiptSlip
    {
        public XElement Doc { get; set; }
    }
}

namespace Resto.Front.Api.V5.UI
{
    public interface IViewManager
    {
        // Returns the index of the chosen item, or -1 when the user cancels.
        int ShowChooserPopup(string title, IReadOnlyList<string> items);
    }

    public interface IReceiptPrinter
    {
        void Print(ReceiptSlip slip);
    }

    public interface IProgressBar { }
}
