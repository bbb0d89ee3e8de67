/*
 * Backs a routed WPF settings screen that loads the plugin configuration into bindable properties
 * and writes them back. LoadConfigCommand copies the stored config into the reactive properties on
 * the UI scheduler. SaveConfigCommand builds a new config from those properties, but only when
 * ViewManager confirms admin permission. After a save it closes the hosting view. Failures from
 * either command are logged through the injected logger.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Resto.Front.Api.UI;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Wpf.ViewModels
{
    public partial class SailPlayConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        /// <summary>
        /// Holds the two ThrownExceptions subscriptions created in the constructor.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly BaseConfigurationService<SailPlayPluginConfig> _configurationService;
        
        /// <summary>
        /// Set only by LoadConfig; SaveConfig builds a fresh object and never reads it.
        /// </summary>
        private SailPlayPluginConfig _config;

        public SailPlayConfiguratorViewModel(
            ILogger logger,
            BaseConfigurationService<SailPlayPluginConfig> configurationService,
            IViewManager viewManager,
            IScreen screen)
        {
            HostScreen = screen;

            _configurationService = configurationService;
            ViewManager = viewManager;
            _logger = logger;

            // Both commands wrap the observables below, so each execution runs LoadConfig or
            // SaveConfig anew.
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig);

            // Subscribing to ThrownExceptions keeps command errors from reaching ReactiveUI's
            // default exception handler; they are only logged with their message.
            _disposables = new CompositeDisposable
            {
                LoadConfigCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                
                SaveConfigCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
            };
        }

        [Reactive]
        public partial string Server { get; set; }
        
        [Reactive]
        public partial string PinCode { get; set; }
        
        [Reactive]
        public partial string StoreDepartmentId { get; set; }

        [Reactive] 
        public partial string StoreDepartmentKey { get; set; }

        [Reactive]
        public partial bool IsBonusesUse { get; set; }

        [Reactive]
        public partial bool PrintAdditionalInformation { get; set; }

        [Reactive]
        public partial bool DarkMode { get; set; }
        
        /// <summary>
        /// HostScreen must be an AppRouterScreen with a view; otherwise the `as` cast yields null
        /// and this access throws.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        
        /// <summary>
        /// The segment ReactiveUI routing uses to identify this view model.
        /// </summary>
        public string UrlPathSegment { get; } = "SailPlayConfiguratorView";
        
        public IScreen HostScreen { get; }
        
        public IViewManager ViewManager { get; }
        
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        
        /// <summary>
        /// Expression-bodied, so every read creates a new command bound to the view's Close method.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create((HostScreen as AppRouterScreen).View.Close);

        /// <summary>
        /// Runs on RxApp.MainThreadScheduler, so the property change notifications below are raised
        /// on the UI thread.
        /// </summary>
        public IObservable<Unit> LoadConfig()
        {
            return Observable.Start(() =>
            {
                // Only the first account's fields are shown for editing; any second account in the
                // loaded config is not surfaced.
                _config = _configurationService.Load();

                Server = _config.FirstSailPlayAccount.Server;
                PinCode = _config.FirstSailPlayAccount.PinCode;
                StoreDepartmentId = _config.FirstSailPlayAccount.StoreDepartmentId;
                StoreDepartmentKey = _config.FirstSailPlayAccount.StoreDepartmentKey;
                IsBonusesUse = _config.IsBonusesUse;
                PrintAdditionalInformation = _config.PrintAdditionalInformation;
                DarkMode = _config.DarkMode;

            }, RxApp.MainThreadScheduler);
        }
        
        /// <summary>
        /// The outer observable is scheduled on the UI scheduler, while the admin check and save
        /// run inside a task from Task.Factory.StartNew.
        /// </summary>
        public IObservable<Unit> SaveConfig()
        {
            return Observable.StartAsync(() =>
            {
                return Task
                    .Factory
                    .StartNew(() =>
                    {
                        // On a failed check nothing is saved and the view stays open.
                        if (ViewManager.CheckAdminPermission())
                        {
                            // Each save writes a new empty SecondSailPlayAccount, whatever the
                            // loaded config held.
                            _configurationService.Save(new SailPlayPluginConfig
                            {
                                FirstSailPlayAccount = new Clients.SailPlay.Models.SailPlayConfig()
                                {
                                    Server = Server,
                                    PinCode = PinCode,
                                    StoreDepartmentId = StoreDepartmentId,
                                    StoreDepartmentKey = StoreDepartmentKey,
                                },
                                SecondSailPlayAccount = new Clients.SailPlay.Models.SailPlayConfig(),
                                IsBonusesUse = IsBonusesUse,
                                PrintAdditionalInformation = PrintAdditionalInformation,
                                DarkMode = DarkMode,
                            });

                            // The task body may not run on the UI thread, so closing the window is
                            // marshalled through the view's Dispatcher.
                            Dispatcher.Invoke(() =>
                            {
                                (HostScreen as AppRouterScreen).View.Close();
                            });
                        }
                        else
                        {
                            // The error dialog is shown modally on the UI thread; the save command
                            // completes only after it is dismissed, because Invoke blocks.
                            Dispatcher.Invoke(() =>
                            {
                                new NotificationDialog("Ошибка", "Для сохранения данных необходимо использовать пин код пользователя с правами администратора.", "Назад").ShowDialog();
                            });
                        }
                    });
            },
            RxApp.MainThreadScheduler);
        }
    }
}
