/*
 * Client for the server's Track controller: each public method packs its arguments into a string
 * dictionary, calls the inherited Execute with the action name and ticket, and turns the text
 * reply into a model, list, string, number or flag. Dates travel as DateTime.Ticks strings under
 * "enrollDateTicks", and TypeTrackElement values as their integer. The offlineAccess field is
 * shared instance state, and every method here assigns it before calling Execute, so the true left
 * by TrackAccess does not reach the next call. An empty reply or the literal "null" yields a
 * fallback instead: an empty list, null, 0, false or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Core.Enum;
using System.Json;


namespace NorroTec.Core.Api
{
	public class ApiTrack : CallServer
	{
		#region Construtor

		/// <summary>
		/// Fixes the controller name used for every request from this instance and starts with
		/// offline access off.
		/// </summary>
		public ApiTrack(Server server) : base()
		{
			controller = "Track";
			this.server = server;
			offlineAccess = false;
		}

		#endregion

		#region Methed Serivce
		/// <summary>
		/// Returns a new list for the page given by pageNumber and rowsPage, left empty when the
		/// reply is empty or "null".
		/// </summary>
		public List<Track> GetListTrack(string ticket, int? trackId, string searchText, TrackStatus[] trackStatus, int pageNumber, int rowsPage)
		{
			offlineAccess = false;
			var _lstTrack = new List<Track>();

			// A missing trackId is stored as a null value under its key rather than left out.
			var param = new Dictionary<string, string>() {
				{ "searchText", searchText }, { "trackId", (trackId.HasValue ? trackId.Value.ToString() : null) },
					{ "pageNumber", pageNumber.ToString() }, { "rowsPage", rowsPage.ToString() } };
			// The status filter is sent only when that functionality is enabled, and string.Join
			// writes the enum names, so {Enrolled, Approved} becomes "Enrolled,Approved".
			if (Functionality.ValidateFunctionality(TypeFunctionality.TrackFilterStatus))
				param.Add("trackStatus", string.Join(",", trackStatus));

			var res = Execute("GetListTrack", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				_lstTrack.AddRange(JSONSerializer<List<Track>>.DeSerialize(res));

			return _lstTrack;
		}

		public Track GetTrackItem(string ticket, long? enrollDateTicks, int trackId)
		{
			offlineAccess = false;
			var param = new Dictionary<string, string>() { { "trackId", trackId.ToString() } };
			// enrollDateTicks is left out of the request entirely when not given, unlike
			// GetTrackDetail, which sends "0".
			if (enrollDateTicks.HasValue)
				param.Add("enrollDateTicks", enrollDateTicks.Value.ToString());

			string res = Execute("GetTrackItem", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				return JSONSerializer<Track>.DeSerialize(res);

			return null;
		}

		/// <summary>
		/// Requires an enrollment date, sent as ticks, and returns its items as a new list that is
		/// empty for an empty or "null" reply.
		/// </summary>
		public List<TrackStruct> GetListTrackItem(string ticket, int trackId, DateTime enrollDate)
		{
			offlineAccess = false;
			var _lstTrack = new List<TrackStruct>();

			offlineAccess = false;
			var param = new Dictionary<string, string>() { { "trackId", trackId.ToString() }, { "enrollDateTicks", enrollDate.Ticks.ToString() } };

			var res = Execute("GetListTrackItem", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				_lstTrack.AddRange(JSONSerializer<List<TrackStruct>>.DeSerialize(res));

			return _lstTrack;
		}

		public TrackDetail GetTrackDetail(string ticket, int trackId, DateTime? enrollDate)
		{
			offlineAccess = false;
			// A missing enrollDate is sent as "0" ticks, so the key is always present.
			var param = new Dictionary<string, string>() {
				{ "trackId", trackId.ToString() }, {"enrollDateTicks", !enrollDate.HasValue ? "0" : enrollDate.Value.Ticks.ToString() } };

			var res = Execute("GetTrackDetail", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				return JSONSerializer<TrackDetail>.DeSerialize(res);

			return null;
		}

		public string TrackEnroll(string ticket, int trackId)
		{
			offlineAccess = false;

			var param = new Dictionary<string, string>() { { "trackId", trackId.ToString() } };

			var res = Execute("TrackEnroll", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				return JSONSerializer<string>.DeSerialize(res);

			return null;
		}

		/// <summary>
		/// Same TrackEnroll action as the overload above, with trackMainId added to the parameters.
		/// </summary>
		public string TrackEnroll(string ticket, int trackMainId, int trackId)
		{
			offlineAccess = false;

			var param = new Dictionary<string, string>() { { "trackId", trackId.ToString() }, { "trackMainId", trackMainId.ToString() } };

			var res = Execute("TrackEnroll", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				return JSONSerializer<string>.DeSerialize(res);

			return null;
		}

		public string TrackCancel(string ticket, int trackId, DateTime enrollDate)
		{
			offlineAccess = false;
			var param = new Dictionary<string, string>() { { "trackId", trackId.ToString() }, { "enrollDateTicks", enrollDate.Ticks.ToString() } };

			var res = Execute("TrackCancel", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				return JSONSerializer<string>.DeSerialize(res);

			return null;
		}

		public string TrackClose(string ticket, int trackId, DateTime enrollDate)
		{
			offlineAccess = false;
			var param = new Dictionary<string, string>() { { "trackId", trackId.ToString() }, { "enrollDateTicks", enrollDate.Ticks.ToString() } };

			var res = Execute("TrackClose", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				return JSONSerializer<string>.DeSerialize(res);

			return null;
		}

		public int GetTrackEnrollId(string ticket, int trackId, DateTime enrollDate, int elementId)
		{
			offlineAccess = false;
			int result = 0;
			var param = new Dictionary<string, string>() {
				{ "trackId", trackId.ToString() }, { "enrollDateTicks", enrollDate.Ticks.ToString() }, { "elementId", elementId.ToString() } };

			var res = Execute("GetTrackEnrollId", param, ticket, false);
			// The reply is deserialized as a string and then parsed; int.TryParse sets result to 0
			// when the text is not an integer, so 0 also stands for an empty or "null" reply.
			if (!string.IsNullOrEmpty(res) && res != "null")
				int.TryParse(JSONSerializer<string>.DeSerialize(res), out result);

			return result;
		}

		public List<TrackEnrollForChange> GetTrackEnrollForChange(string ticket, int trackId, DateTime enrollDate, int elementId, TypeTrackElement elementType)
		{
			offlineAccess = false;

			var lstResult = new List<TrackEnrollForChange>();

			// elementType travels as its number, so TypeTrackElement.SubTrack becomes "3".
			var param = new Dictionary<string, string>() { { "trackId", trackId.ToString() }, { "enrollDateTicks", enrollDate.Ticks.ToString() },
				{ "elementId", elementId.ToString() }, { "elementType", ((int)elementType).ToString() } };

			var res = Execute("GetTrackEnrollForChange", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				lstResult.AddRange(JSONSerializer<List<TrackEnrollForChange>>.DeSerialize(res));

			return lstResult;
		}

		public string SetTrackEnrollForChange(string ticket, int trackId, DateTime enrollDate, int elementId, TypeTrackElement elementType, string info)
		{
			offlineAccess = false;
			var param = new Dictionary<string, string>() {
				{ "trackId", trackId.ToString() }, { "enrollDateTicks", enrollDate.Ticks.ToString() },
				{ "elementId", elementId.ToString() }, { "elementType", ((int)elementType).ToString() }, { "info", info } };

			var res = Execute("SetTrackEnrollForChange", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				return JSONSerializer<string>.DeSerialize(res);

			return null;
		}

		public bool HasTrackNewEnrollForChange(string ticket, TypeTrackElement elementType)
		{
			offlineAccess = false;

			var param = new Dictionary<string, string>() { { "elementType", ((int)elementType).ToString() } };

			var res = Execute("HasTrackNewEnrollForChange", param, ticket, false);

			// The && chain stops before JsonValue.Parse on an empty or "null" reply; otherwise the
			// parsed value's text goes to Utility.ValBool.
			return (!string.IsNullOrEmpty(res) && res != "null" && Utility.ValBool(JsonValue.Parse(res).ToString()));
		}

		public int GetEnrolledStatus(string ticket, TypeTrackElement elementType)
		{
			offlineAccess = false;

			var param = new Dictionary<string, string>() { { "elementType", ((int)elementType).ToString() } };

			var res = Execute("GetEnrolledStatus", param, ticket, false);

			// -1 is returned for an empty or "null" reply and is also passed to Utility.ValInt as
			// its fallback value.
			return (!string.IsNullOrEmpty(res) && res != "null") ? Utility.ValInt(JsonValue.Parse(res).ToString(), -1) : -1;
		}

		/// <summary>
		/// Unlike every other method here, this one runs with offlineAccess set to true, and the
		/// field stays true until the next method of this instance assigns it.
		/// </summary>
		public bool TrackAccess(string ticket)
		{
			offlineAccess = true; // caso nao tenha internet, deixar apenas ir para o proximo passo

			var res = Execute("TrackAccess", null, ticket, false);
			bool result = false;
			// Like the other calls, a "null" reply is filtered out here, so it gives false.
			if (!string.IsNullOrEmpty(res) && res != "null")
				result = Utility.ValBool(JsonValue.Parse(res).ToString());

			return result;
		}

		/// <summary>
		/// Sends only trackId and returns a new list, empty when the reply is empty or "null".
		/// </summary>
		public List<TrackEnrolledHistory> GetTrackEnrolledHistory(string ticket, int trackId)
		{
			offlineAccess = false;
			var _lstTrackEnrolledHistory = new List<TrackEnrolledHistory>();

			var param = new Dictionary<string, string>() { { "trackId", trackId.ToString()} };

			var res = Execute("GetTrackEnrolledHistory", param, ticket, false);
			if (!string.IsNullOrEmpty(res) && res != "null")
				_lstTrackEnrolledHistory.AddRange(JSONSerializer<List<TrackEnrolledHistory>>.DeSerialize(res));

			return _lstTrackEnrolledHistory;
		}

		#endregion
	}
}
