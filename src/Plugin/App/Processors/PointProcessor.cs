/*
 * Registers a payment type under the key sp_points for paying with loyalty points, with no
 * transfer logic of its own. CollectData is the only method that decides anything. It rejects the
 * payment unless the payment context already holds custom data, which blocks adding the type
 * without that data. OnPaymentAdded, Pay, PaySilently and the return and cancel methods do
 * nothing. CanPaySilently answers true to everything, and OnPreliminaryPaymentEditing answers
 * false.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Plugin.Sdk.Attributes;
using Serilog;

namespace Plugin.App.Processors
{
    [Precreation]
    public sealed class PointProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// The key and display name are returned by PaymentSystemKey and PaymentSystemName.
        /// </summary>
        public const string PointSystemKey = "sp_points";

        public const string PointSystemName = "Points (SailPlay)";

        public string PaymentSystemKey => PointSystemKey;

        public string PaymentSystemName => PointSystemName;

        /// <summary>
        /// Returning null gives the remoting object an unlimited lease, so its proxy does not
        /// expire.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // A missing or whitespace-only custom data string triggers the refusal "This
                // payment type cannot be added manually."
                if (string.IsNullOrWhiteSpace(context.GetCustomData()))
                    throw new PaymentActionFailedException("Данный тип оплаты не может быть добавлен вручную.");
            }
            catch (PaymentActionFailedException)
            {
                // The refusal is rethrown with its stack trace intact, instead of falling into the
                // general catch.
                throw;
            }
            catch (Exception e)
            {
                // Other exceptions are logged and swallowed, so the payment is not refused in that
                // case.
                Log.Error(e, e.Message);
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) => false;

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Reports true regardless of the sum, order or context.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => true;

        /// <summary>
        /// No points are deducted or recorded when this runs; the silent variant below is empty
        /// too.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }
    }
}
