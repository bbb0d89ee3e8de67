using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>The plug-in's own part: its log tags, its registrations, and what it does when it starts and stops.</summary>
    public interface IFrontPlugin
    {
        /// <summary>
        /// Each returned pair becomes a property on every log event.
        /// </summary>
        Dictionary<string, string> GetTags(IComponentContext context);

        void Configuration(ContainerBuilder builder);

        /// <summary>
        /// Anything added to subscription is disposed when the plug-in stops.
        /// </summary>
        void Run(IContainer container, CompositeDisposable subscription);

        void Stop(IContainer container);
    }
}
