/*
 * WPF control that shows one product as a button with its name and price, and adds that product to
 * an order when the button is clicked. The Product dependency property is the input: each change
 * is copied into the view model's Product. The ReactiveUI bindings, set up on activation, read
 * that value to fill the text blocks and to choose between the button and an empty border. A
 * product with a blank name therefore shows as the empty border and cannot be clicked. The view
 * model is created in the constructor, and the theme comes from BaseResourceService when the
 * locator has one registered.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Extensions;
using Plugin.App.Models.SailPlay;
using Plugin.App.Workers;
using ReactiveUI;
using Splat;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Wpf.Controls
{
    public partial class AddProductButton : UserControl, IViewFor<AddProductButtonViewModel>
    {
        /// <summary>
        /// Registered under the name ViewModel so that the IViewFor property is backed by a
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(AddProductButtonViewModel), typeof(AddProductButton));

        /// <summary>
        /// OnProductChanged copies every new value into the view model, which is the only place the
        /// bindings read the product from.
        /// </summary>
        public static readonly DependencyProperty ProductProperty = DependencyProperty.Register(
            nameof(Product), typeof(AddProductItem), typeof(AddProductButton), new PropertyMetadata(OnProductChanged));

        public AddProductButton()
        {
            InitializeComponent();
            
            // The view model is created before the activation bindings so they have one to bind
            // to. It keeps this control so its command can reach the control's Dispatcher.
            ViewModel = new AddProductButtonViewModel(this);
            
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(
                    ViewModel,
                    x => x.Product.Name,
                    x => x.ProductNameTextBlock.Text
                ).DisposeWith(disposable);
                
                // The price is shown with one decimal place, e.g. 150 becomes "150.0" and 12.34
                // becomes "12.3".
                this.OneWayBind(
                    ViewModel,
                    x => x.Product.Price, 
                    x => x.ProductPriceTextBlock.Text, 
                    x => x.ToString("0.0")
                ).DisposeWith(disposable);

                // This binding and the next are opposites: a null, empty or whitespace name hides
                // the button and shows the empty border, and any other name does the reverse.
                this.OneWayBind(
                    ViewModel,
                    x => x.Product.Name,
                    x => x.MainButton.Visibility,
                    x => string.IsNullOrWhiteSpace(x) ? Visibility.Collapsed : Visibility.Visible
                ).DisposeWith(disposable);
                
                this.OneWayBind(
                    ViewModel,
                    x => x.Product.Name,
                    x => x.EmptyBorder.Visibility,
                    x => string.IsNullOrWhiteSpace(x) ? Visibility.Visible : Visibility.Collapsed
                ).DisposeWith(disposable);

                // Clicking MainButton runs AddProductCommand.
                this.BindCommand(
                    ViewModel,
                    x => x.AddProductCommand,
                    x => x.MainButton)
                    .DisposeWith(disposable);
            });
            
            // If there is no locator, or no resource service is registered, the control keeps its
            // default resources.
            Locator.Current?.GetService<Sdk.Wpf.Services.BaseResourceService>()?
                .SetTheme(Resources);
        }
        
        public AddProductButtonViewModel ViewModel
        {
            get => (AddProductButtonViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (AddProductButtonViewModel) value;
        }
        
        
        public AddProductItem Product
        {
            get => (AddProductItem) GetValue(ProductProperty);
            set => SetValue(ProductProperty, value);
        }

        /// <summary>
        /// If the control has no view model yet, the new value is not passed on.
        /// </summary>
        private static void OnProductChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (((AddProductButton) sender)?.ViewModel is { } viewModel)
            {
                viewModel.Product = (AddProductItem) e.NewValue;
            }
        }
    }
}
