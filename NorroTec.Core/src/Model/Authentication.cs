/*
 * Builds an Authentication from a server ticket whose last three characters encode a duration,
 * stamping the creation time in UTC when it is parsed.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Resource;
using System;

namespace NorroTec.Core.Model
{
    public class Authentication
    {
        public string Ticket { get; set; }
        public int Duration { get; set; }
        public DateTime Create { get; set; }

        #region Convert

        /// <summary>
        /// Splits off the last three characters as Duration and keeps the rest as Ticket, e.g.
        /// "abc123045" gives Ticket "abc123" and Duration 45. A null ticket, one shorter than three
        /// characters or a non-numeric suffix throws, and is rethrown as ExceptionBase with the
        /// TokenError message.
        /// </summary>
        public static Authentication ParseByTicket(string ticket)
        {
            try
            {
                Authentication a = new Authentication();
                a.Ticket = ticket.Remove(ticket.Length - 3, 3);
                a.Duration = int.Parse(ticket.Substring(ticket.Length - 3, 3));
                a.Create = DateTime.UtcNow;
                return a;
            }
            catch (Exception ex)
            {
                throw new ExceptionBase(AppResource.TokenError, ex);
            }
        }

        #endregion
    }
}
