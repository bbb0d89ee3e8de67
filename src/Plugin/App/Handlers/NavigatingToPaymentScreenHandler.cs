using System;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Handlers
{
    /// <summary>
    /// When the cashier goes from an order to payment, the SailPlay screens open first; what the guest chose there
    /// becomes the order's SailPlay payments. Closing the screens cancels the payment and keeps the host on the order.
    /// </summary>
    [Precreation]
    public sealed class NavigatingToPaymentScreenHandler : IDisposable
    {
        private readonly ILoyaltySailPlayService _loyaltySailPlayService;
        private readonly IDisposable _subscription;

        public NavigatingToPaymentScreenHandler(INotificationService notificationService, ILoyaltySailPlayService loyaltySailPlayService)
        {
            _loyaltySailPlayService = loyaltySailPlayService;
            // The subscription is kept so Dispose can stop handling navigation.
            _subscription = notificationService.NavigatingToPaymentScreen
                .Subscribe(item => OnNavigatingToPaymentScreen(item.order, item.operationService, item.viewManager));
        }

        private void OnNavigatingToPaymentScreen(IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            // The onError callback stores the exception here. It is rethrown after ShowAppRouter
            // returns, so the host sees the failure.
            Exception error = null;

            PluginContext.Container.ShowAppRouter<ActionChoiceViewModel>(
                ProcessAttachingType.ToIikoFront,
                ScreenHelper.GetPrimaryScreen(),
                new NamedParameter("order", order),
                new NamedParameter("operationService", operationService),
                new NamedParameter("viewManager", viewManager),
                new NamedParameter("onError", (Action<Exception>)(ex => error = ex)));

            if (error != null)
                throw error;

            // Payments are added only when no error was reported.
            _loyaltySailPlayService.AddOrUpdatePayments(order, operationService);
        }

        public void Dispose() => _subscription.Dispose();
    }
}
