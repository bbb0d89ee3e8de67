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
        private readonly Func<ISailPlayConfig> _config;
        /// <summary>
        /// _client and _baseUrl change together under the lock, so _client always belongs to
        /// _baseUrl.
        /// </summary>
        private RestClient _client;
        private string _baseUrl;

        public SenderClient(Func<ISailPlayConfig> config)
        {
            _config = config;
        }

        public RestResponse<T> Send<T>(string resource, Dictionary<string, object> parameters)
        {
            var request = new RestRequest(resource, Method.Post);
            // A null value sends nothing, not an empty field. In Format the order of cases
            // matters. Enum comes before IFormattable because an enum is also IFormattable and
            // would otherwise go as its name: Gender.Female goes as "2". Numbers use the invariant
            // culture, so 12.5m goes as "12.5" on any machine. bool is not IFormattable, so it
            // goes as JSON "true".
            foreach (var parameter in parameters.Where(item => item.Value != null))
                request.AddParameter(parameter.Key, Format(parameter.Value));

            return Client().Execute<T>(request);
        }

        /// <summary>The client of the server that the account names now: a new one when the account has moved to another server.</summary>
        private RestClient Client()
        {
            // Trailing slashes are trimmed, so "host" and "host/" give the same base and share one
            // client.
            var baseUrl = _config().Server.TrimEnd('/') + "/api/v2/";
            lock (this)
            {
                // The config is read on every call, so a new RestClient is made only when the
                // server changes.
                if (_baseUrl != baseUrl)
                    (_client, _baseUrl) = (new RestClient(new RestClientOptions(baseUrl)), baseUrl);
                return _client;
            }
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
