/*
 * Takes QR payments for front-office orders and keeps one stored record per order. Pay works in
 * this order: it reuses or replaces the stored record, settles on a cash link, and requests a QR
 * through SBP.GetQr. It then prints and shows the QR and polls SBP.GetState until the bank
 * accepts, rejects or reports an error, or until the static cancel flag is set. CollectData can
 * preset LorreTra.CashLinkNumber for Pay to use. CanPaySilently and PaySilently hand off to Pay
 * when a default cash link is configured. ReturnPayment and its silent variants all end in
 * SBP.CancelAndReturn.
 */
using Newtonsoft.Json;
using Resto.Front.Api.LorreTra.Properties;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Xml.Linq;

namespace Resto.Front.Api.LorreTra
{
    /// <summary>
    /// Payment processor for the fast-payment system. A QR is requested from the bank for each
    /// order and its status is polled; per-order state is kept in LorreTra.Storage so that
    /// a repeat attempt can reuse the QR.
    /// </summary>
    public class TaltatoPaymentProcessor : IPaymentProcessor
    {
        public string PaymentSystemKey { get { return "TaltatoSbp"; } }
        public string PaymentSystemName { get { return "TaltatoSbp"; } }

        /// <summary>
        /// The checks run in order: while the pay screen is open the answer is false even if a
        /// stored record exists, then any stored record gives true. Without a record, true needs an
        /// order id, an order sum above zero, cash links turned on and a non-empty default link.
        /// For example, an order summing to 0 with no record gives false.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            PluginContext.Log.Info("CanPaySilently " + orderId);
            // A null order id becomes an empty Guid for the lookup and is never paid silently.
            var data = LorreTra.Storage.GetData(orderId.GetValueOrDefault());
            if (LorreTra.CurrentScreen is IOrderPayScreen)
                return false;
            if (data != null)
            {
                PluginContext.Log.Info("TRUE");
                return true;
            }
            if (orderId.HasValue && PluginContext.Operations.GetOrderById(orderId.Value).ResultSum > 0 && !(LorreTra.CurrentScreen is IOrderPayScreen) && Settings.Default.use_cash_links && !string.IsNullOrEmpty(Settings.Default.default_cash_link))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The PaymentActionCancelledException is thrown with false as its second argument, so a
        /// second payment of this type is refused. With both use_fz54 and cash links on, the link
        /// chosen here is left in LorreTra.CashLinkNumber for Pay. A configured default link takes
        /// priority over the chooser.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

            IOrder order = PluginContext.Operations.GetOrderById(orderId);
            if (order.Payments.Any(x => x.Type.Id == paymentTypeId))
            {
                throw new PaymentActionCancelledException("Нельзя добавлять больше одной оплаты", false);
            }

            if (LorreTra.use_fz54 && Settings.Default.use_cash_links)
            {
                if (!string.IsNullOrEmpty(Settings.Default.default_cash_link))
                {
                    LorreTra.CashLinkNumber = Settings.Default.default_cash_link;
                    return;
                }
                LorreTra.CashLinkNumber = viewManager.ShowChooserPopup("Выберите ссылку", LorreTra.CashLinksStorage.GetData().Select(a => a.number).ToList(), a => a, null, ButtonWidth.Wide);
            }

        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            // ReturnPayment does not use the view manager, so passing null here is enough.
            ReturnPayment(sum, orderId, paymentTypeId, transactionId, pointOfSale, cashier, printer, null, context);
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

            // Makes up to three attempts. An EntityModifiedException waits 100 ms and tries again,
            // and any other exception propagates. If all three attempts hit that exception, or
            // there is no stored record, or the record is fast food, the method returns without
            // changing anything.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    var data = LorreTra.Storage.GetData(order.Id);
                    if (data != null && !data.fastfood)
                    {
                        // The payment item's sum is set to the sum the QR was issued for. The
                        // order is fetched again by id so that the latest copy is edited, and the
                        // change is authorized with the configured PIN.
                        operationService.ChangePaymentItemSum(data.sum, 0, order.ResultSum, paymentItem, PluginContext.Operations.GetOrderById(order.Id), operationService.AuthenticateByPin(Settings.Default.change_sum_pin)
           );
                        break;
                    }

                }

                catch (EntityModifiedException)
                {
                    Thread.Sleep(100);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Shared by every instance. Pay resets it at the start and then only reads it: a true
        /// value blocks a new QR request, stops polling and turns the outcome into a cancellation.
        /// </summary>
        public static bool cancel { get; set; }
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Cleared so that a cancel left over from an earlier payment does not stop this one.
            cancel = false;
            WaitWindow wait_window = null;
            SbpData data = null;
            try
            {
                PluginContext.Log.Info("Pay order " + order.Id);

                QrResponse response = null;
                data = LorreTra.Storage.GetData(order.Id);
                if (data != null)
                {
                    // The finally block clears this flag again on every exit path.
                    data.payInProcess = true;
                    // A stored QR is reused only for the same sum and a status that is not
                    // cancelled. For example, if the stored sum is 500 and the sum is now 450, the
                    // old bank order is cancelled and returned, and a fresh QR is requested
                    // further down. If that cancellation fails, its error is raised as is.
                    if (data.sum == sum && data.status != OrderStatusEnum.CANCELED)
                        response = data.response;
                    else
                    {
                        PluginContext.Log.Info("Sum is changed, print receipt");

                        if (SBP.CancelAndReturn(order.Id, out var error))
                        {
                            response = null;
                            data = null;
                        }
                        else
                            throw new PaymentActionFailedException(error);
                    }
                }

                // The link is chosen in this order: the one preset by CollectData, then the
                // configured default, then the cashier's choice. The result is then checked
                // against the stored link list.
                string cashLinkNumber = LorreTra.CashLinkNumber;
                if (Settings.Default.use_cash_links)
                {
                    if (string.IsNullOrEmpty(cashLinkNumber))
                    {
                        if (!string.IsNullOrEmpty(Settings.Default.default_cash_link))
                        {
                            cashLinkNumber = Settings.Default.default_cash_link;
                        }
                        else
                        {
                            cashLinkNumber = viewManager.ShowChooserPopup("Выберите ссылку", LorreTra.CashLinksStorage.GetData().Select(a => a.number).ToList(), a => a, null, ButtonWidth.Wide);
                            if (string.IsNullOrEmpty(cashLinkNumber))
                                throw new PaymentActionFailedException("Не выбрана кассовая ссылка");
                        }

                    }
                    if (!LorreTra.CashLinksStorage.GetData().Any(a => a.number == cashLinkNumber))
                    {
                        viewManager.ShowErrorPopup("Не существует такой кассовой ссылки");
                        // Repeats until the cashier picks a link that exists, or picks nothing,
                        // which ends the payment with an error.
                        while (true)
                        {
                            cashLinkNumber = viewManager.ShowChooserPopup("Выберите ссылку", LorreTra.CashLinksStorage.GetData().Select(a => a.number).ToList(), a => a, null, ButtonWidth.Wide);
                            if (string.IsNullOrEmpty(cashLinkNumber))
                                throw new PaymentActionFailedException("Не выбрана кассовая ссылка");
                            if (LorreTra.CashLinksStorage.GetData().Any(a => a.number == cashLinkNumber))
                                break;
                            else
                                viewManager.ShowErrorPopup("Не существует такой кассовой ссылки");
                        }
                    }
                }
                if (response == null)
                {
                    // Checked before any network call, so a cancel raised before this point costs
                    // no QR request. A reused QR skips both the check and the request.
                    if (cancel)
                    {
                        PluginContext.Log.Info(string.Format("Throw PaymentActionFailedException with keepInOrder = {0}", true));
                        throw new PaymentActionFailedException("Операция отменена", true);
                    }

                    response = SBP.GetQr(order, sum, cashLinkNumber);
                }
                // A null reply means no answer from the bank. keepInOrder true leaves the payment
                // item in the order.
                if (response == null)
                {
                    PluginContext.Log.Info(string.Format("Throw PaymentActionFailedException with keepInOrder = {0}", true));
                    throw new PaymentActionFailedException("Нет связи с Альфа-банком", true);
                }

                if (TaltatoErrorCodeHelper.NotOk(response.data?.ErrorCode))
                {

                    PluginContext.Log.Info(string.Format("Throw PaymentActionFailedException with keepInOrder = {0}", true));
                    // Each % is turned into a backslash and then unescaped, so "%u0410" becomes
                    // the single character U+0410. Control character U+0010 then becomes a space.
                    // A missing message becomes "OK".
                    throw new PaymentActionFailedException(Regex.Unescape((response.data?.message?.Replace("%", "\\") ?? "OK"))?.Replace('\u0010', ' '), true);

                }


                if (response != null)
                {
                    // The slip is a doc element holding three blocks: centered text before the QR,
                    // the QR itself with a size attribute, and centered text after it. The two
                    // text blocks use settings values as element names, so those values must be
                    // valid XML names or XElement throws.
                    var doc = new XElement("doc");
                    var beforeQr = new XElement(Settings.Default.before_qr_size);
                    beforeQr.Add(new XElement("center", Settings.Default.before_qr_text));
                    var afterQr = new XElement(Settings.Default.after_qr_size);
                    afterQr.Add(new XElement("center", Settings.Default.after_qr_text));

                    doc.Add(beforeQr);
                    var qrCode = new XElement("qrcode", response.qr);
                    qrCode.SetAttributeValue("size", Settings.Default.qrsize);
                    doc.Add(qrCode);
                    doc.Add(afterQr);

                    if (data == null)
                    {
                        // The delivery flag covers both courier delivery and pickup. The fastfood
                        // flag later stops OnPaymentAdded from rewriting the payment sum.
                        data = new SbpData { orderId = order.Id, response = response, sum = sum, payInProcess = true, delivery = order.OrderType?.OrderServiceType == OrderServiceTypes.DeliveryByCourier || order.OrderType?.OrderServiceType == OrderServiceTypes.DeliveryPickUp, fastfood = order.IsFastFoodOrder };
                        LorreTra.Storage.AddData(data);
                    }

                    // The printed flag set just below is stored by a later Save, at the latest the
                    // one in the finally block.
                    LorreTra.Storage.Save();
                    // Printing depends on the stored record, so a QR that is reused on a repeat
                    // attempt is printed only once.
                    if (!data.printed && Settings.Default.print_on_receipt_printer)
                    {
                        data.printed = true;
                        PluginContext.Log.Info("Print receipt: " + JsonConvert.SerializeObject(doc));
                        var slip = new ReceiptSlip { Doc = doc };
                        printer.Print(slip);
                    }

                    Helper.Show(response.qr, sum);
                    // The wait window is created on the UI thread and only when a view manager
                    // exists; PaySilently passes null. The variable is captured so that the later
                    // code and the finally block can close the window.
                    if (viewManager != null)
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            wait_window?.Close();
                            wait_window = new WaitWindow("Пожалуйста, подождите");
                            wait_window.Show();
                        });
                    StateResponse state_response = null;
                    // The retry budget counts only replies that never arrived, not pending
                    // statuses, and it is not refilled after a successful reply.
                    var tries = Consts.Operation.MAX_RETRY_GET_STATE_REQUEST;

                    // Waits first_interval before the first status check and fastfood_interval
                    // between later checks.
                    Thread.Sleep(Settings.Default.first_interval);

                    do
                    {
                        state_response = SBP.GetState(new StateRequest { qrcId = response.data.qrcId, payrrn = response.data.payrrn });
                        if (state_response == null)
                        {
                            PluginContext.Log.Info($"Failed on get order state. Tries remain {tries}/{Consts.Operation.MAX_RETRY_GET_STATE_REQUEST}");
                            tries--;
                            if (tries <= 0)
                            {
                                PluginContext.Log.Info(string.Format("Throw PaymentActionFailedException with keepInOrder = {0}", true));
                                throw new PaymentActionFailedException("Не удалось получить статус банковского заказа. Нет связи с Альфа-банком", true);
                            }
                        }
                        else
                        {
                            // ACWP ends polling for the final check. RJCT saves the record as
                            // cancelled, so the next Pay replaces the QR, and it throws without
                            // keepInOrder. Any other status keeps polling unless its error code is
                            // not OK.
                            if (state_response.data.status == "ACWP")
                                break;
                            else if (state_response.data.status == "RJCT")
                            {
                                data.status = OrderStatusEnum.CANCELED;
                                data.state = state_response.data;
                                LorreTra.Storage.Save();
                                throw new PaymentActionFailedException("Оплата не прошла");
                            }
                            else
                            {
                                if (TaltatoErrorCodeHelper.NotOk(state_response.data?.ErrorCode))
                                    throw new PaymentActionFailedException(Regex.Unescape((state_response.data?.message?.Replace("%", "\\") ?? "ERROR"))?.Replace('\u0010', ' '));
                            }
                        }

                        // Tested before the sleep as well as in the loop condition, so a cancel
                        // raised during a reply exits without waiting another interval.
                        if (cancel)
                            break;
                        Thread.Sleep(Settings.Default.fastfood_interval);
                    }
                    while (!cancel);

                    // On cancel the window stays open at this point, but the finally block closes
                    // it anyway.
                    if (!cancel && viewManager != null)
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            wait_window?.Close();
                        });
                    
                    // The state is queried again even after ACWP, and this answer decides the
                    // result. The retries here run back to back with no delay.
                    var final_state_response = SBP.GetState(new StateRequest { qrcId = response.data.qrcId, payrrn = response.data.payrrn });
                    tries = Consts.Operation.MAX_RETRY_GET_STATE_REQUEST;
                    if (final_state_response == null)
                    {
                        for (; tries > 0; tries--)
                        {
                            final_state_response = SBP.GetState(new StateRequest { qrcId = response.data.qrcId, payrrn = response.data.payrrn });
                            if (final_state_response != null)
                                break;
                            else
                                PluginContext.Log.Info($"Failed on get order state after pay. Tries remain {tries}/{Consts.Operation.MAX_RETRY_GET_STATE_REQUEST}");
                        }
                        // If ten more tries all fail, the last reply from the polling loop is used
                        // instead, which is null if the loop ended before any reply; the bank order
                        // is then cancelled as if unpaid.
                        final_state_response = final_state_response ?? state_response;
                        PluginContext.Log.Info("Failed on get order state after pay");
                    }

                    // ACWP marks the record PAID and saves it before the cancel flag is consulted.
                    // A cancel raised in the meantime returns the money that was just paid and
                    // reports the payment as cancelled.
                    if (final_state_response?.data.status == "ACWP")
                    {
                        data.status = OrderStatusEnum.PAID;
                        data.state = final_state_response.data;
                        LorreTra.Storage.Save();
                        if (cancel)
                        {
                            SBP.CancelAndReturn(order.Id, out var error);
                            PluginContext.Log.Info(string.Format("Throw PaymentActionFailedException with keepInOrder = {0}", true));
                            throw new PaymentActionFailedException("Операция отменена", true);
                        }
                        return;
                    }
                    else if (cancel && (final_state_response == null || final_state_response.data.status == "NTST") && Settings.Default.use_cash_links)
                    {
                        SBP.CancelAndReturn(order.Id, out var error);
                    }
                    PluginContext.Log.Info(string.Format("Throw PaymentActionFailedException with keepInOrder = {0}", true));
                    throw new PaymentActionFailedException("Операция отменена", true);
                }

                PluginContext.Log.Info(string.Format("Throw PaymentActionFailedException with keepInOrder = {0}", true));
                throw new PaymentActionFailedException("Операция отменена", true);
            }
            catch (PaymentActionCancelledException ex)
            {
                PluginContext.Log.Info(ex.ToString());
                throw;
            }
            catch (PaymentActionFailedException ex)
            {
                PluginContext.Log.Info(ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
                throw new PaymentActionFailedException(ex.Message);
            }
            finally
            {
                // Runs on every exit path so the stored order is never left marked as in process;
                // the QR display and the wait window are closed at the same time.
                if (data?.payInProcess == true)
                {
                    data.payInProcess = false;
                    LorreTra.Storage.Save();
                }
                if (viewManager != null)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        wait_window?.Close();
                    });
                Helper.Hide();
            }
        }

        /// <summary>
        /// An order already recorded as PAID succeeds at once without a bank call. Otherwise the
        /// full Pay runs only when a default cash link is configured, with no view manager and with
        /// PluginContext.Operations as the operation service. Every other case fails.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            PluginContext.Log.Info("PaySilently order " + order.Id + " sum " + sum);
            var sbpData = LorreTra.Storage.GetData(order.Id);
            if (sbpData?.status == OrderStatusEnum.PAID)
            {
                PluginContext.Log.Info("PaySilently PAID");
                return;
            }

            if (Settings.Default.use_cash_links && !string.IsNullOrEmpty(Settings.Default.default_cash_link))
            {
                Pay(sum, order, paymentItem, transactionId, pointOfSale, cashier, PluginContext.Operations, printer, null, context);
                return;
            }

            PluginContext.Log.Info(JsonConvert.SerializeObject(sbpData));
            throw new PaymentActionFailedException("Order not paid");
        }

        /// <summary>
        /// A return needs both an order id and a stored record for it, and then relies only on
        /// SBP.CancelAndReturn; the sum passed in is not used. Failures are wrapped in the same way
        /// as in Pay, with a fallback message when the bank gives no error text.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                PluginContext.Log.Info("Return order " + orderId);
                if (!orderId.HasValue || LorreTra.Storage.GetData(orderId.Value) == null)
                {
                    throw new PaymentActionFailedException("Отсутвуют данные для возврата");
                }

                if (!SBP.CancelAndReturn(orderId.Value, out var error))
                {
                    throw new PaymentActionFailedException(error ?? "Невозможно выполнить возврат");
                }

            }
            catch (PaymentActionFailedException ex)
            {
                PluginContext.Log.Info(ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
                throw new PaymentActionFailedException(ex.Message);
            }

        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager) 
        {
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            ReturnPayment(sum, orderId, paymentTypeId, transactionId, pointOfSale, cashier, printer, null, context);
        }


        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }
    }
}
