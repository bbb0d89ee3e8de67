/*
 * Holds the add-product action for AddProductButton. AddProductCommand wraps AddProduct, which
 * runs on a background task. It looks up the product and order through the operation service
 * carried on the product item, adds one unit for the first guest in an edit session, and submits
 * the session with the item's credentials. Products with group modifiers are refused with a
 * warning before submission. The user learns the outcome from front messages: a notification
 * naming the product on success, or one shared error text for any exception.
 */
using System;
using System.Reactive;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Extensions;
using Plugin.App.Models.SailPlay;
using Plugin.App.Workers;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using System.Reactive.Linq;

namespace Plugin.App.Wpf.Controls
{
    public partial class AddProductButtonViewModel : ReactiveObject
    {
        private readonly CompositeDisposable _disposables;
        private readonly AddProductButton _view;
        
        public AddProductButtonViewModel(AddProductButton view)
        {
            _view = view;

            AddProductCommand = ReactiveCommand.CreateFromObservable(AddProduct);
            
            _disposables = new CompositeDisposable();
            // The empty subscription means errors that escape AddProduct are swallowed, instead of
            // going to ReactiveUI's default exception handler.
            _disposables.Add(AddProductCommand.ThrownExceptions.Subscribe(ex => {}));
        }
        
        [Reactive] public partial AddProductItem Product { get; set; }
        
        public ReactiveCommand<Unit, Unit> AddProductCommand { get; }
        public IObservable<Unit> AddProduct()
        {
            // The work runs on a thread-pool task, and the command's completion is delivered on
            // the UI scheduler.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                _view.Dispatcher.Invoke(() =>
                {
                });
                
                try
                {
                    // Without an order or an operation service there is nothing to add to, so the
                    // action ends with no message.
                    if (Product.Order == null) return;
                    if (Product.OperationService == null) return;

                    var product = Product.OperationService.GetProductById(Product.Id);
                    var order = Product.OperationService.GetOrderById(Product.Order.Id);
                    // The item is attached to the first guest of the order, or to null when the
                    // order has no guests.
                    var guestItem = Product.Order.Guests.AsEnumerable().FirstOrDefault();

                    var editSession = Product.OperationService.CreateEditSession();
                    editSession.AddOrderProductItem(1M, product, order, guestItem);

                    // The item is already added to the session at this point, but returning here
                    // means the session is never submitted.
                    if (Product.OperationService.GetGroupModifiers(product).Any())
                    {
                        Product.OperationService.AddWarningMessage("Временно добавление блюд с модификаторами не доступно.");
                        return;
                    }
                    
                    // The changes are applied with the credentials carried on the product item.
                    Product.OperationService.SubmitChanges(Product.Credentials, editSession);

                    Product.OperationService.AddNotificationMessage($"Блюдо '{product?.Name}' было добавлено.");
                }
                catch (EntityNotFoundException)
                {
                    Product.OperationService.AddErrorMessage($"Не удалось добавить позицию.");
                }
                catch (ConstraintViolationException)
                {
                    Product.OperationService.AddErrorMessage($"Не удалось добавить позицию.");
                }
                catch (Exception)
                {
                    Product.OperationService.AddErrorMessage($"Не удалось добавить позицию.");
                }
            }), RxApp.MainThreadScheduler);
        }
        
    }
}
