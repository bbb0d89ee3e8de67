/*
 * Registration screen: Continue is enabled once the phone passes PhoneValidator. The card is not
 * checked, and CreateGuest gets both as entered, so a blank card registers the guest by phone
 * alone.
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
    /// <summary>Registers a new guest in SailPlay by phone, with a card when one is given.</summary>
    public class GuestRegistrationViewModel : GuestAccountViewModel
    {
        public GuestRegistrationViewModel(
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
        public override string UrlPathSegment => "GuestRegistrationView";

        protected override UserData CreateAccount() => SailPlayUserService.CreateGuest(Phone, Card);

        /// <summary>
        /// The card parameter is ignored, so any card text, or none, allows Continue once the phone
        /// is valid.
        /// </summary>
        protected override bool CanContinue(string phone, string card) => new PhoneValidator().Validate(phone).IsValid;
    }
}
