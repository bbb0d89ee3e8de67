using System.Collections.Generic;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.ResponceContent;

namespace Clients.SailPlay.Clients
{
    /// <summary>Signs in as the store department and keeps the token.</summary>
    public sealed class LoginClient : ILoginClient
    {
        private readonly ISenderClient _senderClient;
        private readonly ISailPlayConfig _config;
        private string _token;

        public LoginClient(ISenderClient senderClient, ISailPlayConfig config)
        {
            _senderClient = senderClient;
            _config = config;
        }

        public string GetToken()
        {
            lock (this)
            {
                if (_token != null)
                    return _token;

                var response = _senderClient.Send<LoginResponceContent>("login/", new Dictionary<string, object>
                {
                    { "store_department_id", _config.StoreDepartmentId },
                    { "store_department_key", _config.StoreDepartmentKey },
                    { "pin_code", _config.PinCode }
                });

                if (response.Data is { Status: ResponceStatus.Success })
                    _token = response.Data.Token;

                return _token;
            }
        }
    }
}
