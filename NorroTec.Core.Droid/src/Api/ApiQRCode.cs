/*
 * Looks up a QR code by its code text and deserializes the reply into a QRCode.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System.Collections.Generic;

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
            var parameters = new Dictionary<string, string>();
            // The code is sent as given, including null.
            parameters.Add("code", code);

            var result = Execute("GetQRCode", parameters, ticket);
            // An empty reply or the literal "null" returns null.
            if (!string.IsNullOrEmpty(result) && !result.Equals("null"))
                return JSONSerializer<QRCode>.DeSerialize(result);
            else
                return null;
        }
    }
}
