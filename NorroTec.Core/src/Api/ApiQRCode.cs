/*
 * Looks up a QR code record by its code through the "QRCode" controller and deserializes the
 * reply.
 */
using System.Collections.Generic;
using NorroTec.Core.Base;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    public class ApiQRCode : CallServer
    {
        public ApiQRCode(Server server)
        {
            controller = "QRCode";
            this.server = server;
        }

        public QRCode GetQRCode(string ticket, string code)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>()
            {
                { "code", code }
            };

            string ret = Execute("GetQRCode", pars, ticket);
            // Returns null when the reply is empty or the literal text "null".
            if (!string.IsNullOrEmpty(ret) && !ret.Equals("null"))
            {
                return JSONSerializer<QRCode>.DeSerialize(ret);
            }

            return null;
        }
    }
}
