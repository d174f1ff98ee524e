/*
 * Resolves a PIN to a Server record by calling the "Pin" controller on the fixed hub address. It
 * uses ApiBase rather than CallServer and sends no ticket.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Core.Services;

namespace NorroTec.Core.Api
{
    public class ApiServer : ApiBase
    {
        public ApiServer()
        {
            ServerSettings = new Server()
            {
                Http = Definitions.Client.Hub,
                Instance = ""
            };
            ControllerName = "Pin";
        }

        public async Task<Server> GetServer(string pin)
        {
            // Trims the pin before sending, so surrounding spaces do not change the lookup. A null
            // pin throws.
            Dictionary<string, string> pars = new Dictionary<string, string>()
            {
                { "code", pin.Trim() }
            };

            return await ExecuteGetItemAsync<Server>("GetPin", pars);
        }
    }
}
