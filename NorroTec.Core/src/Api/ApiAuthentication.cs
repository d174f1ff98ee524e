/*
 * Wraps the server's Authentication controller: logging in for a ticket, checking a ticket and
 * renewing it. Each method sends its values as named parameters through the inherited Execute and
 * strips double quotes from the raw reply. The constructor also sets the inherited offlineAccess
 * flag, which ApiAssessment leaves unset.
 */
using NorroTec.Core.Base;
using System;
using System.Collections.Generic;

namespace NorroTec.Core.Api
{
    public class ApiAuthentication : CallServer
    {
        public ApiAuthentication(Model.Server server)
        {
            this.controller = "Authentication";
            this.server = server;
            this.offlineAccess = true;
        }

        /// <summary>
        /// Get ticket
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string GetAuthLoginTicket(string user, string password)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("user", user);
            parameters.Add("password", password);
            var stResult = Execute("GetAuthLoginTicket", parameters);
            // A null reply gives an empty string. Otherwise every double quote is removed, so a
            // JSON string reply such as "abc" comes back as abc.
            return stResult != null ? stResult.ToString().Replace("\"", "") : string.Empty;
        }

        /// <summary>
        /// Validate token
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public bool ValidateTicket(string ticket)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("ticket", ticket);
            var stResult = Execute("ValidateTicket", parameters);
            // False when the reply is null or, once unquoted, is not a boolean. Boolean.TryParse
            // ignores case, so "True" and "true" both count as valid.
            return stResult != null && Utility.ValBool(stResult.Replace("\"", ""), false);
        }

        /// <summary>
        /// Renew token
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public string RenewTicket(string ticket)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("ticket", ticket);
            var stResult = Execute("RenewTicket", parameters);
            // Unquotes the reply the same way as GetAuthLoginTicket: the renewed ticket text, or
            // an empty string when the reply is null.
            return stResult != null ? stResult.ToString().Replace("\"", "") : string.Empty;
        }
    }
}
