using System.Collections.Generic;
using NorroTec.Core.Base;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    /// <summary>
    /// offlineAccess is never set in this class, so the base class default applies.
    /// </summary>
    public class ApiGame : CallServer
    {
        public ApiGame(Server server)
        {
            controller = "Game";
            this.server = server;
        }

        /// <summary>
        /// Método responsável por listar os games
        /// </summary>
        /// <param name="ticket">Indica a ticket de autenticação do usuário.</param>
        /// <returns>Retorna a lista de Games</returns>
        public List<GameficationItem> ListGames(string ticket)
        {
            string ret = Execute("ListGames", null, ticket);
            // The server can return the literal text "null", which is treated the same as an empty
            // reply.
            if (!string.IsNullOrEmpty(ret) && !ret.Equals("null"))
            {
                return JSONSerializer<List<GameficationItem>>.DeSerialize(ret);
            }

            // Unlike the other methods in this class, this returns null instead of an empty list,
            // so callers must check for null.
            return null;
        }

        /// <summary>
        /// Método responsável por buscar as informações do game do usuário
        /// </summary>
        /// <param name="ticket">Indica a ticket de autenticação do usuário.</param>
        /// <param name="gameId">Identificador do game que será coletado as informações.</param>
        /// <returns>Retorna as informações do game.</returns>
        public GameficationInfo GetGameInfo(string ticket, int gameId)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("gameId", gameId.ToString());

            string ret = Execute("GetGameInfo", pars, ticket);
            if (!string.IsNullOrEmpty(ret) && !ret.Equals("null"))
            {
                return JSONSerializer<GameficationInfo>.DeSerialize(ret);
            }

            // On no data this returns an empty GameficationInfo rather than null.
            return new GameficationInfo();
        }

        /// <summary>
        /// Método responsável por buscar os registros de medalhas 
        /// </summary>
        /// <param name="ticket">Indica a ticket de autenticação do usuário.</param>
        /// <param name="groupId">Identificador da badge do usuário.</param>
        /// <param name="gameId">Identificador da game do usuário.</param>
        /// <param name="itemId">Identificador da item do usuário.</param>
        /// <returns>Retorna a lista de medalhas.</returns>
        public List<GameficationBadge> ListGameBadge(string ticket, int groupId, int gameId, int itemId)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("groupId", groupId.ToString());
            pars.Add("gameId", gameId.ToString());
            pars.Add("itemId", itemId.ToString());

            string ret = Execute("ListGameBadge", pars, ticket);
            if (!string.IsNullOrEmpty(ret) && !ret.Equals("null"))
            {
                return JSONSerializer<List<GameficationBadge>>.DeSerialize(ret);
            }

            return new List<GameficationBadge>();
        }

        /// <summary>
        /// Método responsável por buscar o ranking do game 
        /// </summary>
        /// <param name="ticket">Indica a ticket de autenticação do usuário.</param>
        /// <param name="gameId">Identificador da game do usuário.</param>
        /// <param name="domainFamily">Domínio da pesquisa.</param>
        /// <returns>Retorna a lista de ranking dos usuários.</returns>
        public List<GameficationUserRanking> ListGamificationUserRankings(string ticket, int gameId, string domainFamily)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("gameId", gameId.ToString());
            pars.Add("domainFamily", domainFamily);

            string ret = Execute("ListGamificationUserRankings", pars, ticket);
            if (!string.IsNullOrEmpty(ret) && !ret.Equals("null"))
            {
                return JSONSerializer<List<GameficationUserRanking>>.DeSerialize(ret);
            }

            return new List<GameficationUserRanking>();
        }

        public void ConfirmRegistration(string ticket, int gameId)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("gameId", gameId.ToString());
            Execute("ConfirmRegistration", pars, ticket);
        }

        public void AcceptAgreement(string ticket, int gameId)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("gameId", gameId.ToString());
            Execute("AcceptAgreement", pars, ticket);
        }
    }
}
