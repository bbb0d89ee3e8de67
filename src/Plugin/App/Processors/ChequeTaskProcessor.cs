/*
 * Builds extra receipt markup for the loyalty program and hands it back to the front API before a
 * cheque is printed. BeforeDoCheckAction loads the order and asks the loyalty service for a
 * calculation. Only when that calculation succeeds does it append up to four sections to one root
 * element: the calculation's text blocks, gift positions, the discount breakdown and the
 * customer's bonus balance. The points and promotional amounts come from the order payment
 * service, the balance from the order user service, and product names from the operation service's
 * catalogue. Every other cash-register hook in the class is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Clients.SailPlay.Base;
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Processors
{
    [Precreation]
    public sealed class ChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly ILoyaltySailPlayService _loyaltyService;
        private readonly ISailPlayUserService _userSailPlayService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOrderPaymentService _orderPaymentService;

        public bool IsPrimary => false;

        /// <summary>
        /// Stores the logger and services without checks. A null one only surfaces as an exception
        /// inside BeforeDoCheckAction, where it is logged.
        /// </summary>
        public ChequeTaskProcessor(ILogger logger, IOperationService operationService, ILoyaltySailPlayService loyaltyService, ISailPlayUserService userSailPlayService, IOrderUserService orderUserService, IOrderPaymentService orderPaymentService)
        {
            _logger = logger;
            _operationService = operationService;
            _loyaltyService = loyaltyService;
            _userSailPlayService = userSailPlayService;
            _orderUserService = orderUserService;
            _orderPaymentService = orderPaymentService;
        }

        /// <summary>
        /// A null lease keeps this remoting object alive for the life of its app domain, so the
        /// host's proxy to it never expires.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// The pay-in, pay-out, report and after-cheque hooks from here down to BeforeDoCheckAction
        /// are empty.
        /// </summary>
        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
        }

        /// <summary>
        /// Returns null when there is no order to look at. Otherwise it returns a result whose
        /// single after-cheque document holds the built markup. If anything outside the per-section
        /// guards throws, it returns a default result with AfterCheque left unset.
        /// </summary>
        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            try
            {
                _logger.Information("{MethodName} {@Device}", nameof(BeforeDoCheckAction), device);

                // The null-conditional sends a null task and a task without an order id down the
                // same path: the host receives null.
                if (chequeTask?.OrderId == null)
                    return null;

                var order = _operationService.GetOrderById(chequeTask.OrderId);

                // Root that every section is appended to. If the calculation is missing or not
                // successful, it stays empty and is still returned as the after-cheque document.
                var afterCheque = new XElement("left");
                var calc = _loyaltyService.GetCalc(order);
                if (calc != null && calc.Status == Clients.SailPlay.Enums.ResponceStatus.Success)
                {
                    // Both amounts are read once and shared by the discount section and the
                    // balance section below.
                    var pointsCount = _orderPaymentService.GetPointsCount(order);
                    var discountCount = _orderPaymentService.GetDiscountCount(order);

                    // Each section has its own try block, so a failure in one is logged and the
                    // later sections still print. Elements already added by the failed section
                    // stay in the markup.
                    try
                    {
                        if (calc.Cart.TextBlocks.Any())
                        {
                            afterCheque.Add(new XElement("line"));
                            afterCheque.Add(new XElement("left", "Подробнее о заказе:"));

                            // Blocks are paired with their index so that an np element goes
                            // between blocks but not after the last. With three blocks, np follows
                            // only the first and the second.
                            calc.Cart.TextBlocks.Select((text, index) => new { text, index }).ToList().ForEach((item) =>
                            {
                                var itemValue = item.text.Value;
                                afterCheque.Add(new XElement("left", itemValue));
                                if (calc.Cart.TextBlocks.Count != item.index + 1)
                                {
                                    afterCheque.Add(new XElement("np"));
                                }
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, e.Message);
                    }

                    try
                    {
                        // A position whose new price is exactly zero counts as a gift. The query
                        // is lazy and runs twice, once for Any and once for ToList.
                        var giveaways = calc.Cart.Positions.Where(item => item.NewPrice == 0);
                        if (giveaways.Any())
                        {
                            afterCheque.Add(new XElement("line"));
                            afterCheque.Add(new XElement("left", "Подарки:"));

                            giveaways.ToList().ForEach((item) =>
                            {
                                // The catalogue product whose Number equals the position's Sku
                                // supplies the name; otherwise the name sent with the position is
                                // used. The whole catalogue is fetched again for every gift.
                                var product = _operationService.GetAllProducts().FirstOrDefault(p => (p.Number == item.Product.Sku));
                                afterCheque.Add(
                                    new XElement("left", string.Format(" {0}",
                                    product?.Name ?? item.Product.Name))
                                    );
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, e.Message);
                    }

                    try
                    {
                        // Example: discountCount 50 and pointsCount 30 give a discount of 80,
                        // printed as -80.00 in the total line. If the sum is zero or less, the
                        // whole section is skipped.
                        var discount = discountCount + pointsCount;
                        if (discount > 0)
                        {
                            afterCheque.Add(new XElement("line"));
                            // The points line appears only for a positive amount and uses plain
                            // number formatting. The money lines below use two decimals.
                            if (pointsCount > 0)
                            {
                                afterCheque.Add(new XElement("pair",
                                    new XAttribute("left", "Списано бонусов:"),
                                    new XAttribute("right", string.Format("-{0}", pointsCount)))
                                );
                            }
                            // The promotional line and its per-position breakdown appear only when
                            // there is a promotional amount, even if points were spent.
                            if (discountCount > 0)
                            {
                                afterCheque.Add(new XElement("pair",
                                    new XAttribute("left", "Скидка по акциям:"),
                                    new XAttribute("right", string.Format("-{0:0.00}", discountCount)))
                                );

                                // Every position with a positive price cut gets its own line,
                                // gifts included. For example, Price 300 with NewPrice 250 prints
                                // -50.00, and a gift priced at 120 prints -120.00.
                                calc.Cart.Positions.Where(item => (item.Price - item.NewPrice > 0)).ToList().ForEach((item) =>
                                {
                                    var itemDiscount = item.Price - item.NewPrice;
                                    // Stays empty if the product lookup throws, so the line still
                                    // prints with a blank name.
                                    var itemName = "";
                                    try
                                    {
                                        itemName = _operationService.GetAllProducts().FirstOrDefault(p => (p.Number == item.Product.Sku))?.Name ?? item.Product.Name;
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error(e, e.Message);
                                    }
                                    
                                    afterCheque.Add(
                                        new XElement("pair",
                                        new XAttribute("left", string.Format(" {0}", itemName)),
                                        new XAttribute("right", string.Format("-{0:0.00}", itemDiscount)))
                                        );
                                });
                            }

                            // The total line is printed after the breakdown, whichever of the two
                            // amounts made the discount positive.
                            afterCheque.Add(new XElement("line"));
                            afterCheque.Add(new XElement("pair",
                                new XAttribute("left", "Итого скидка:"),
                                new XAttribute("right", string.Format("-{0:0.00}", discount)))
                            );
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, e.Message);
                    }

                    try
                    {
                        // This section prints only when customer data exists for the order. Its
                        // Points.Total is taken as the balance before this order.
                        var userSailPlay = _orderUserService.GetUserData(order);
                        if (userSailPlay != null)
                        {
                            afterCheque.Add(new XElement("line"));
                            afterCheque.Add(new XElement("pair",
                                            new XAttribute("left", "Бонусов (до операции):"),
                                            new XAttribute("right", userSailPlay.Points.Total.ToString())
                                            )
                            );
                            afterCheque.Add(new XElement("pair",
                                            new XAttribute("left", "Накоплено бонусов:"),
                                            new XAttribute("right", calc.Cart.TotalPoints.ToString())
                                            )
                            );
                            // Prints the spent points a second time, as a whole number. This line
                            // appears even when it is zero, unlike the one in the discount
                            // section.
                            afterCheque.Add(new XElement("pair",
                                            new XAttribute("left", "Списано бонусов:"),
                                            new XAttribute("right", pointsCount.ToString("0"))
                                            )
                            );

                            afterCheque.Add(new XElement("line"));

                            // The balance after equals the balance before, minus points spent,
                            // plus points accrued. The int cast drops any fraction of pointsCount.
                            // For example, Total 120, pointsCount 30 and TotalPoints 15 give 105.
                            var availablePoints = userSailPlay.Points.Total - (int)pointsCount + (calc.Cart.TotalPoints);
                            afterCheque.Add(new XElement("pair",
                                            new XAttribute("left", "Бонусов (после операции):"),
                                            new XAttribute("right", availablePoints))
                            );
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, e.Message);
                    }
                }

                // The markup goes back as the only after-cheque document.
                var chequeResult = new BeforeDoCheckActionResult
                {
                    AfterCheque = new List<Document> { new Document { Markup = afterCheque } }
                };
                return chequeResult;
            }
            catch (Exception e)
            {
                // This catch and the section guards log through the static Serilog Log, not the
                // injected logger.
                Log.Error(e, e.Message);
                return new BeforeDoCheckActionResult();
            }
        }
    }
}
