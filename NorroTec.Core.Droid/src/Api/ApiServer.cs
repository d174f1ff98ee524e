/*
 * Fetches the server settings for a pin. The constructor points the base client at
 * Definitions.Client.Hub with an empty instance and the "Pin" controller, and GetServer sends the
 * trimmed pin as "code" to "GetPin".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Helpers;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    public class ApiServer : ApiBase
    {
        public ApiServer()
        {
            ServerSettings = new Server
            {
                Http = Definitions.Client.Hub,
                Instance = ""
            };

            ControllerName = "Pin";
        }
        public async Task<Server> GetServer(string pin)
        {
            // Trim is called on pin directly, so a null pin throws before any request is sent.
            var parms = new Dictionary<string, string>
            {
                {"code", pin.Trim()}
            };

            return await ExecuteGetItemAsync<Server>("GetPin", parms);
        }
    }
}
