/*
 * Gets a SailPlay token for the store department and keeps it. It signs in again when it holds no
 * token, or when the account read from the config now differs from the one it last signed in with.
 * A lock makes concurrent callers share one sign-in.
 */
using System;
using System.Collections.Generic;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.ResponceContent;

namespace Clients.SailPlay.Clients
{
    /// <summary>Signs in as the store department and keeps the token for the account it signed in with.</summary>
    public sealed class LoginClient : ILoginClient
    {
        private readonly ISenderClient _senderClient;
        private readonly Func<ISailPlayConfig> _config;
        /// <summary>
        /// The server, id, key and PIN that the held token belongs to; tuple equality compares each
        /// part.
        /// </summary>
        private (string Server, string Id, string Key, string Pin) _account;
        private string _token;

        public LoginClient(ISenderClient senderClient, Func<ISailPlayConfig> config)
        {
            _senderClient = senderClient;
            _config = config;
        }

        public string GetToken()
        {
            var config = _config();
            var account = (config.Server, config.StoreDepartmentId, config.StoreDepartmentKey, config.PinCode);
            lock (this)
            {
                if (_token != null && _account == account)
                    return _token;

                // Cleared before sending, so a refused sign-in returns null instead of the
                // previous account's token.
                _token = null;

                // Sent straight through the sender and not a BaseClient, because BaseClient.Send
                // would ask this method for a token again.
                var response = _senderClient.Send<LoginResponceContent>("login/", new Dictionary<string, object>
                {
                    { "store_department_id", config.StoreDepartmentId },
                    { "store_department_key", config.StoreDepartmentKey },
                    { "pin_code", config.PinCode }
                });

                // The account is stored only on success, so a failed sign-in is tried again on the
                // next call.
                if (response.Data is { Status: ResponceStatus.Success })
                    (_token, _account) = (response.Data.Token, account);

                return _token;
            }
        }
    }
}
