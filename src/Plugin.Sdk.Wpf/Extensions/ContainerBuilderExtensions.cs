/*
 * Sets up an Autofac ContainerBuilder by naming convention for a ReactiveUI application.
 * RegisterScreens is the entry point. It registers the router window and its screen, then calls
 * RegisterResourceServices for theme services. It then registers every "…ViewModel" type and pairs
 * each "XViewModel" with an "XView" so the view resolves as IViewFor<XViewModel>. Last, it links
 * Splat to the builder and initializes ReactiveUI. This must all happen before Build, and the
 * built container must then go through SetReactiveLifetimeScope so that Splat lookups resolve from
 * it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

using ReactiveUI;

using Splat;
using Splat.Autofac;

using Autofac;

using Plugin.Sdk.Wpf.Services;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Views;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder RegisterResourceServices(this ContainerBuilder builder, Assembly assembly)
        {
            // This is the default theme service. A matching service registered later in the loop
            // as BaseResourceService overrides it when a single instance is resolved, because
            // Autofac returns the last registration.
            builder.RegisterType<ResourceService>()
                .As<BaseResourceService>()
                .SingleInstance();

            // Only concrete exported types whose simple name ends in "ResourceService" are
            // candidates.
            var serviceTypes = assembly
                .GetExportedTypes()
                .Where(type => type.Name.EndsWith("ResourceService") && !type.IsAbstract && !type.IsInterface);

            foreach (var serviceType in serviceTypes)
            {
                var baseResourceServiceType = serviceType.BaseType;
                var interfaceResourceServiceType = serviceType.GetInterfaces()
                    .FirstOrDefault(type =>  type.Name == "I" + serviceType.Name);
                
                // Only types whose direct base class name starts with "BaseResourceService" pass.
                // For example, MyResourceService : BaseResourceService is registered as
                // BaseResourceService, while MyResourceService : ResourceService is skipped
                // because its base is named "ResourceService".
                if(baseResourceServiceType is null 
                   || !baseResourceServiceType.Name.StartsWith("BaseResourceService"))
                    continue;
                
                builder.RegisterType(serviceType)
                    .As(baseResourceServiceType)
                    .SingleInstance();
            }
            
            return builder;
        }
        public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterType<AppRouterScreen>()
                .SingleInstance();
            
            builder.RegisterType<AppRouter>()
                .AsSelf();

            builder.RegisterResourceServices(assembly);
            
            // Registers each matching type as itself, so view models can be resolved by their
            // concrete type, as ShowAppRouter does with T.
            builder.RegisterAssemblyTypes(assembly)
                .Where(type => type.Name.EndsWith("ViewModel"));
            
            var viewModels = assembly
                .GetExportedTypes()
                .Where(
                    type => type.Name.EndsWith("ViewModel")
                        && !type.IsAbstract && !type.IsInterface);
            
            var views = assembly
                .GetExportedTypes()
                .Where(
                    type => type.Name.EndsWith("View")
                    && !type.IsAbstract
                    && !type.IsInterface);
            
            // Matches by simple name, for example "LoginViewModel" becomes "LoginView". A view
            // without a matching view model, or a view model without a view, is not registered
            // here.
            var viewProperties = viewModels.Join(views,
                vm => vm.Name.Replace("ViewModel", "View"),
                v => v.Name,
                (vm, v) => new { ViewModelType = vm, ViewType = v });
            
            foreach (var jointType in viewProperties)
            {
                // For example, this builds IViewFor<LoginViewModel>, the service ReactiveUI's view
                // locator asks for when it navigates to that view model.
                var interfaceType = typeof(IViewFor<>).MakeGenericType(jointType.ViewModelType);

                builder.RegisterType(jointType.ViewType)
                    .As(interfaceType);
            }
        
            // The resolver is registered as an instance so that SetReactiveLifetimeScope can
            // resolve it after Build. InitializeReactiveUI registers ReactiveUI's own services
            // through it into this builder.
            var splatAutofacResolver = builder.UseAutofacDependencyResolver();
            builder.RegisterInstance(splatAutofacResolver);
            splatAutofacResolver.InitializeReactiveUI();
            
            return builder;
        }
    }
}
