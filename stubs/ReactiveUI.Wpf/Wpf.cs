// Stand-in for ReactiveUI.WPF (not served by the registry): RoutedViewHost and the WPF registrations
// that the views need to activate and bind. ReactiveUI finds ReactiveUI.Wpf.Registrations by name at start-up.
using System;
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]

namespace ReactiveUI
{
    /// <summary>Shows the view of the routing state's current view model.</summary>
    public class RoutedViewHost : ContentControl
    {
        public static readonly DependencyProperty RouterProperty = DependencyProperty.Register(
            nameof(Router), typeof(RoutingState), typeof(RoutedViewHost), new PropertyMetadata(null, OnRouterChanged));

        private IDisposable _subscription;

        public RoutingState Router
        {
            get => (RoutingState)GetValue(RouterProperty);
            set => SetValue(RouterProperty, value);
        }

        private static void OnRouterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var host = (RoutedViewHost)sender;
            host._subscription?.Dispose();
            host._subscription = (e.NewValue as RoutingState)?.CurrentViewModel
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(host.Show);
        }

        private void Show(IRoutableViewModel viewModel)
        {
            if (viewModel is null)
            {
                // A null view model just clears Content here, whereas ReactiveUI's RoutedViewHost
                // shows its DefaultContent, a property this stub does not have.
                Content = null;
                return;
            }

            var view = ViewLocator.Current.ResolveView(viewModel);
            if (view is null)
                throw new InvalidOperationException($"No view is registered for {viewModel.GetType().FullName}.");
            view.ViewModel = viewModel;
            Content = view;
        }
    }
}

namespace ReactiveUI.Wpf
{
    internal sealed class Registrations : IWantsToRegisterStuff
    {
        /// <summary>
        /// Only the activation fetcher and the dependency-property observer are registered here,
        /// while ReactiveUI.Wpf also registers type converters and binding hooks, such as the
        /// boolean-to-visibility converter.
        /// </summary>
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));

            if (!Splat.ModeDetector.InUnitTestRunner())
                RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => DispatcherScheduler.Current);
        }
    }

    /// <summary>A framework element is active between Loaded and Unloaded.</summary>
    internal sealed class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            var element = (FrameworkElement)view;
            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h)
                .Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h)
                .Select(_ => false);
            return Observable.Return(element.IsLoaded).Merge(loaded).Merge(unloaded).DistinctUntilChanged();
        }
    }

    /// <summary>Observes a dependency property of a dependency object.</summary>
    internal sealed class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
            typeof(DependencyObject).IsAssignableFrom(type) && GetDependencyProperty(type, propertyName) != null ? 4 : 0;

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(
            object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var type = sender.GetType();
            var descriptor = DependencyPropertyDescriptor.FromProperty(GetDependencyProperty(type, propertyName), type);

            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (_, _) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return () => descriptor.RemoveValueChanged(sender, handler);
            });
        }

        private static DependencyProperty GetDependencyProperty(Type type, string propertyName)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var field = current.GetField(propertyName + "Property",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
                if (field?.GetValue(null) is DependencyProperty property)
                    return property;
            }

            return null;
        }
    }
}
