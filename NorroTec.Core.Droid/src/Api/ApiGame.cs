/*
 * Calls the game controller for gamification data: lists of games, badges and rankings, the
 * details of a single game, and two actions that register for a game or accept its agreement. Each
 * read sends its ids as strings and deserializes the text reply, treating an empty reply or the
 * literal "null" as no data. The constructor does not assign offlineAccess, so whatever value that
 * field starts with applies to every call.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System.Collections.Generic;
using System.Json;

namespace NorroTec.Core.Api
{
    public class ApiGame : CallServer
    {
        public ApiGame(Server server)
        {
            controller = "Game";
            this.server = server;
        }

        /// <summary>
        /// Returns null when there is no data, unlike the other readers here, which return an empty
        /// object or list.
        /// </summary>
        public List<GameficationItem> ListGames(string ticket)
        {
            var result = Execute("ListGames", null, ticket);
            if (!string.IsNullOrEmpty(result) && !result.Equals("null"))
                return JSONSerializer<List<GameficationItem>>.DeSerialize(result);
            else
                return null;
        }

        public GameficationInfo GetGameInfo(string ticket, int gameId)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("gameId", gameId.ToString());

            var result = Execute("GetGameInfo", parameters, ticket);
            // A missing game yields a new GameficationInfo with default values, never null.
            if (!string.IsNullOrEmpty(result) && !result.Equals("null"))
                return JSONSerializer<GameficationInfo>.DeSerialize(result);
            else
                return new GameficationInfo();
        }

        /// <summary>
        /// All three ids are always sent, even when zero.
        /// </summary>
        public List<GameficationBadge> ListGameBadge(string ticket, int groupId, int gameId, int itemId)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("groupId", groupId.ToString());
            parameters.Add("gameId", gameId.ToString());
            parameters.Add("itemId", itemId.ToString());

            var result = Execute("ListGameBadge", parameters, ticket);
            if (!string.IsNullOrEmpty(result) && !result.Equals("null"))
                return JSONSerializer<List<GameficationBadge>>.DeSerialize(result);
            else
                return new List<GameficationBadge>();
        }

        public List<GameficationUserRanking> ListGamificationUserRankings(string ticket, int gameId, string domainFamily)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("gameId", gameId.ToString());
            // domainFamily is sent as given, including null.
            parameters.Add("domainFamily", domainFamily);

            var result = Execute("ListGamificationUserRankings", parameters, ticket);
            if (!string.IsNullOrEmpty(result) && !result.Equals("null"))
                return JSONSerializer<List<GameficationUserRanking>>.DeSerialize(result);
            else
                return new List<GameficationUserRanking>();
        }

        /// <summary>
        /// The reply is discarded, so callers get no result to check; AcceptAgreement below works
        /// the same way.
        /// </summary>
        public void ConfirmRegistration(string ticket, int gameId)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("gameId", gameId.ToString());
            
            Execute("ConfirmRegistration", parameters, ticket);
        }

        public void AcceptAgreement(string ticket, int gameId)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("gameId", gameId.ToString());

            Execute("AcceptAgreement", parameters, ticket);
        }
    }
}
