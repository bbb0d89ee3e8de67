using System;
using System.Reactive.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace Plugin.Sdk.Extensions
{
    public static class ObjectExtensions
    {
        public static string ToJson(this object value, Formatting formatting = Formatting.None)
        {
            return JsonConvert.SerializeObject(value, formatting);
        }

        /// <summary>Starts the observable without waiting for it, as a fire-and-forget command execution.</summary>
        public static IObservable<T> RunAsync<T>(this IObservable<T> observable)
        {
            // The observable is subscribed to at once, with no way to cancel it. Its last value
            // can still be awaited.
            return observable.RunAsync(CancellationToken.None);
        }
    }
}
