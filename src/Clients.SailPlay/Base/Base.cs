using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using RestSharp;

namespace Clients.SailPlay.Base
{
    /// <summary>What every SailPlay answer has: its status and, on an error, the message.</summary>
    public class BaseResponceContent
    {
        [JsonPropertyName("status")] public ResponceStatus Status { get; set; }
        [JsonPropertyName("message")] public string Message { get; set; }
    }

    /// <summary>A client of SailPlay's API that sends its requests signed in as the store department.</summary>
    public abstract class BaseClient
    {
        private readonly ISenderClient _senderClient;
        private readonly ILoginClient _loginClient;
        private readonly Func<ISailPlayConfig> _config;

        protected BaseClient(ISenderClient senderClient, ILoginClient loginClient, Func<ISailPlayConfig> config)
        {
            _senderClient = senderClient;
            _loginClient = loginClient;
            _config = config;
        }

        /// <summary>
        /// Overwrites any "token" or "store_department_id" the caller already put in parameters,
        /// and changes the caller's dictionary. SenderClient drops a null token, so the request
        /// then goes without one.
        /// </summary>
        protected RestResponse<T> Send<T>(string resource, Dictionary<string, object> parameters)
        {
            // Asked on every call. LoginClient signs in again only after the account changed or
            // the last sign-in failed.
            parameters["token"] = _loginClient.GetToken();
            parameters["store_department_id"] = _config().StoreDepartmentId;
            return _senderClient.Send<T>(resource, parameters);
        }
    }
}
