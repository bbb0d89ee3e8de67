using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Clients.SailPlay.Interfaces;
using RestSharp;

namespace Clients.SailPlay.Clients
{
    /// <summary>Sends requests to SailPlay's API v2 on the configured server.</summary>
    public sealed class SenderClient : ISenderClient
    {
        private readonly RestClient _client;

        public SenderClient(ISailPlayConfig config)
        {
            _client = new RestClient(new RestClientOptions(config.Server.TrimEnd('/') + "/api/v2/"));
        }

        public RestResponse<T> Send<T>(string resource, Dictionary<string, object> parameters)
        {
            var request = new RestRequest(resource, Method.Post);
            foreach (var parameter in parameters.Where(item => item.Value != null))
                request.AddParameter(parameter.Key, Format(parameter.Value));

            return _client.Execute<T>(request);
        }

        /// <summary>A value as SailPlay takes it: text and numbers as they are, a list of texts joined by commas, the rest as JSON.</summary>
        private static string Format(object value) => value switch
        {
            string text => text,
            Enum item => Convert.ToInt32(item).ToString(CultureInfo.InvariantCulture),
            IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
            IEnumerable<string> texts => string.Join(",", texts),
            _ => JsonSerializer.Serialize(value)
        };
    }
}
