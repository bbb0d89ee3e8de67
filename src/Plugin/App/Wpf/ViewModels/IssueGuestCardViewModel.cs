/*
 * New-card screen: CreateNewCard gives the guest found by the phone the card that was entered, and
 * returns null when it can't, in which case the screen stays open.
 */
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.Validators;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>Issues a new card to the guest with this phone.</summary>
    public class IssueGuestCardViewModel : GuestAccountViewModel
    {
        public IssueGuestCardViewModel(
            ILogger logger,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            IScreen screen)
            : base(logger, sailPlayUserService, orderUserService, operationService, viewManager, order, screen)
        {
        }

        /// <summary>
        /// Names this screen to the ReactiveUI router.
        /// </summary>
        public override string UrlPathSegment => "IssueGuestCardView";

        protected override UserData CreateAccount() => SailPlayUserService.CreateNewCard(Phone, Card);

        /// <summary>
        /// Both fields must pass, the phone through PhoneValidator and the card through
        /// CardNumberValidator; if either one fails, Continue stays disabled.
        /// </summary>
        protected override bool CanContinue(string phone, string card) =>
            new PhoneValidator().Validate(phone).IsValid && new CardNumberValidator().Validate(card).IsValid;
    }
}
