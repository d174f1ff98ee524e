using System;
using System.Collections.Generic;
using NorroTec.Core.Base;
using static NorroTec.Core.Constants;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;


namespace NorroTec.Core.Api
{
    ///<summary>Control Ws Authentication</summary>
    public class ApiAuthentication : CallServer
    {

        /// <summary>
        /// Constructor de la api
        /// </summary>
        /// <param name="server">Servidor a utilizar</param>
        public ApiAuthentication(Server server)
        {
            controller = "Authentication";
            this.server = server;
            // Authentication calls are allowed offline, and no method of this class changes the
            // flag.
            offlineAccess = true;
        }

        ///<summary>Web service para autenticar el usuario</summary>
        ///<param name="user">Nombre de usuario</param>
        ///<param name="password">Password del usuario</param>
        ///<returns>Retorna string con ticket de autenticación</returns>
        public string GetAuthLoginTicket(string user, string password)
        {
            var parameters = new Dictionary<string, string>()
            {
                { "user", user },
                { "password", password }
            };

            // No ticket exists before login, so none is passed. The credentials travel as
            // parameters.
            var json = Execute("GetAuthLoginTicket", parameters, null);
            if (json != null)
            {
                // The server returns a JSON string. Removing quotes turns "\"abc\"" into abc. A
                // null answer gives an empty string.
                return json.ToString().Replace("\"", "");
            }
            return string.Empty;
        }

        ///<summary>Web service para validar la sesión de un usuario</summary>
        ///<param name="ticket">Ticket de autenticación</param>
        ///<returns>boolean</returns>
        public bool ValidateTicket(string ticket)
        {
            var parameters = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };

            // The ticket goes in the parameters, not as the call's ticket argument, because it is
            // the value being checked.
            var json = Execute("ValidateTicket", parameters, null);
            // A null answer means invalid. Otherwise the quotes are removed and the text is read
            // as a boolean.
            return (json != null) && Utility.ValBool(json.Replace("\"", ""));
        }

        public string RenewTicket(string ticket)
        {
            var parameters = new Dictionary<string, string>()
            {
                { "ticket", ticket },
            };

            // As with login, a null answer gives an empty string rather than null.
            var json = Execute("RenewTicket", parameters, null);
            if (json != null)
            {
                return json.ToString().Replace("\"", "");
            }
            return string.Empty;
        }

    }
}
