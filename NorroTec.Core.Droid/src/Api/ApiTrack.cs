/*
 * Client for the server's Track controller, covering track listing, item and detail lookups,
 * enrollment, cancellation, closing, change requests and history. Every method follows the same
 * sequence: set the inherited offlineAccess flag, build a string-to-string parameter map, call
 * Execute with the method's own name as the action, and treat an empty body or the literal text
 * "null" as no data. Bodies are then turned into models with JSONSerializer, or read as a single
 * JSON primitive through JsonValue and Utility. With no data, list methods return an empty list,
 * object and string methods return null, GetTrackEnrollId returns 0, GetEnrolledStatus returns -1
 * and the boolean checks return false.
 */
using System;
using System.Collections.Generic;
using System.Json;

using NorroTec.Core.Base;
using NorroTec.Core.Constants;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    ///<summary>Control Ws Track</summary>
    public class ApiTrack : CallServer
    {
        /// <summary>
        /// Constructor de la api
        /// </summary>
        /// <param name="server">Servidor a utilizar</param>
        public ApiTrack(Server server)
        {
            controller = "Track";
            this.server = server;
            offlineAccess = false;
        }

        public
            List<Track> GetListTrack(string ticket, int? trackId, string searchText, TrackStatus [] trackStatus, int pageNumber, int rowsPage)
        {
            // offlineAccess is instance state shared by all methods, and TrackAccess sets it to
            // true. For that reason each method assigns its own value before Execute instead of
            // relying on the constructor's.
            offlineAccess = false;
            var result = new List<Track>();
            // A null trackId is stored as a null value under its key rather than omitted. Page
            // number and page size are sent as given, with no range check here.
            var parameters = new Dictionary<string, string>
            {
                {"searchText", searchText },
                {"trackId", trackId == null ? null : trackId.ToString() },
                {"pageNumber", pageNumber.ToString() },
                {"rowsPage", rowsPage.ToString() }
            };
            // The status filter is added only when the TrackFilterStatus functionality is enabled;
            // otherwise the trackStatus argument is ignored.
            if (Functionality.ValidateFunctionality(TypeFunctionality.TrackFilterStatus))
            {
                // String.Join uses each enum value's ToString, so statuses are sent as member
                // names separated by commas. The elementType parameters below are cast to int
                // instead.
                parameters.Add("trackStatus", String.Join(",", trackStatus));
            }
            // nameof keeps the action name equal to the method name, so renaming the method
            // changes the endpoint called.
            var json = Execute(nameof(GetListTrack), parameters, ticket);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                // The whole body is deserialized as a JSON list and appended to the empty result.
                result.AddRange(JSONSerializer<List<Track>>.DeSerialize(json));
            }
            return result;
        }

        public
            Track GetTrackItem(string ticket, long? enrollDateTicks, int trackId)
        {
            offlineAccess = false;
            var parametersGetTrack = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() }
            };
            // enrollDateTicks is left out entirely when absent, whereas GetTrackDetail sends "0"
            // for a missing date.
            if (enrollDateTicks.HasValue)
                parametersGetTrack.Add("enrollDateTicks", enrollDateTicks.Value.ToString());

            var json = Execute(nameof(GetTrackItem), parametersGetTrack, ticket);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                return JSONSerializer<Track>.DeSerialize(json);
            }
            return null;
        }

        public List<TrackStruct> GetListTrackItem(string ticket, int trackId, DateTime enrollDate)
        {
            var result = new List<TrackStruct>();
            offlineAccess = false;

            // Dates are sent as their Ticks count in decimal text.
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() },
                {"enrollDateTicks", enrollDate.Ticks.ToString() },
            };
            var json = Execute(nameof(GetListTrackItem), parameters, ticket);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                result.AddRange(JSONSerializer<List<TrackStruct>>.DeSerialize(json));
            }
            return result;
        }

        public TrackDetail GetTrackDetail(string ticket, int trackId, DateTime? enrollDate)
        {
            offlineAccess = false;

            // A null enrollDate is sent as "0", the same text DateTime.MinValue.Ticks produces, so
            // a null date and DateTime.MinValue give the same request.
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() },
                {"enrollDateTicks",  enrollDate == null? "0": enrollDate.Value.Ticks.ToString()},
            };
            // From here on, Execute gets a fourth argument of false, which the three earlier
            // lookups omit.
            var json = Execute(nameof(GetTrackDetail), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                return JSONSerializer<TrackDetail>.DeSerialize(json);
            }
            return null;
        }

        public
            string TrackEnroll(string ticket, int trackId)
        {
            offlineAccess = false;
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() },
            };
            var json = Execute(nameof(TrackEnroll), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                return JSONSerializer<string>.DeSerialize(json);
            }
            return null;
        }

        /// <summary>
        /// This overload calls the same TrackEnroll action, adding trackMainId next to trackId.
        /// Both overloads return the deserialized string or null.
        /// </summary>
        public
            string TrackEnroll(string ticket, int trackMainId, int trackId)
        {
            offlineAccess = false;
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() },
                {"trackMainId", trackMainId.ToString() },
            };
            var json = Execute(nameof(TrackEnroll), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                return JSONSerializer<string>.DeSerialize(json);
            }
            return null;
        }

        public
            string TrackCancel(string ticket, int trackId, DateTime enrollDate)
        {
            // TrackCancel and TrackClose send identical parameters and differ only in the action
            // name.
            offlineAccess = false;
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() },
                {"enrollDateTicks", enrollDate.Ticks.ToString() },
            };
            var json = Execute(nameof(TrackCancel), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                return JSONSerializer<string>.DeSerialize(json);
            }
            return null;
        }

        public
            string TrackClose(string ticket, int trackId, DateTime enrollDate)
        {
            offlineAccess = false;
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() },
                {"enrollDateTicks", enrollDate.Ticks.ToString() },
            };
            var json = Execute(nameof(TrackClose),parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                return JSONSerializer<string>.DeSerialize(json);
            }
            return null;
        }        

        public int GetTrackEnrollId(string ticket, int trackId, DateTime enrollDate, int elementId)
        {
            offlineAccess = false;
            var result = 0;
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() },
                {"enrollDateTicks", enrollDate.Ticks.ToString() },
                {"elementId", elementId.ToString() }
            };
            var json = Execute(nameof(GetTrackEnrollId), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                // The body is deserialized as a string and then parsed, so a JSON string "42"
                // gives 42. A non-numeric or null string leaves result at 0, because TryParse sets
                // it to 0 on failure.
                int.TryParse(JSONSerializer<string>.DeSerialize(json), out result);                
            }
            return result;
        }

        public
            List<TrackEnrollForChange> GetTrackEnrollForChange(string ticket, int trackId, DateTime enrollDate, int elementId, TypeTrackElement elementType)
        {
            offlineAccess = false;
            var result = new List<TrackEnrollForChange>();
            // elementType is sent as its underlying integer rather than its name.
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() },
                {"enrollDateTicks", enrollDate.Ticks.ToString() },
                {"elementId", elementId.ToString() },
                {"elementType", ((int)elementType).ToString() }
            };
            var json = Execute(nameof(GetTrackEnrollForChange), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                result.AddRange(JSONSerializer<List<TrackEnrollForChange>>.DeSerialize(json));
            }
            return result;
        }

        public
            string SetTrackEnrollForChange(string ticket, int trackId, DateTime enrollDate, int elementId, TypeTrackElement elementType, string info)
        {
            offlineAccess = false;
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() },
                {"enrollDateTicks", enrollDate.Ticks.ToString() },
                {"elementId", elementId.ToString() },
                {"elementType",((int)elementType).ToString() },
                {"info", info }
            };
            // info is passed through unchanged; a null info is stored as a null value.
            var json = Execute(nameof(SetTrackEnrollForChange), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                return JSONSerializer<string>.DeSerialize(json);
            }
            return null;
        }

        public
            bool HasTrackNewEnrollForChange(string ticket, TypeTrackElement elementType)
        {
            offlineAccess = false;            
            var parameters = new Dictionary<string, string>
            {                
                {"elementType",((int)elementType).ToString() }
            };
            var json = Execute(nameof(HasTrackNewEnrollForChange), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                // The parsed primitive's ToString text goes to ValBool; for example, a body of
                // true yields the text "true".
                return Utility.ValBool(JsonValue.Parse(json).ToString());
            }
            return false;
        }

        public
            int GetEnrolledStatus(string ticket, TypeTrackElement elementType)
        {
            offlineAccess = false;
            var parameters = new Dictionary<string, string>
            {
                {"elementType",((int)elementType).ToString() }
            };
            var json = Execute(nameof(GetEnrolledStatus), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                // ValInt receives -1 as its second argument, matching the -1 returned when there
                // is no body.
                return Utility.ValInt(JsonValue.Parse(json).ToString(), -1);
            }
            return -1;
        }

        public
            bool TrackAccess(string ticket)
        {
            // This is the only method here that sets offlineAccess to true; the next call to any
            // other method on this instance resets it to false.
            offlineAccess = true;
            var result = false;

            // No parameters are sent; a null map is passed, as in GetCountAssessmentPending.
            var json = Execute(nameof(TrackAccess), null, ticket, false);
            // Like the other calls, a "null" body is filtered out here, so it gives false.
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                result = Utility.ValBool(JsonValue.Parse(json).ToString());
            }
            return result;
        }

        public
            List<TrackEnrolledHistory> GetTrackEnrolledHistory(string ticket, int trackId)
        {
            offlineAccess = false;
            var result = new List<TrackEnrolledHistory>();
            var parameters = new Dictionary<string, string>
            {
                {"trackId", trackId.ToString() }
            };
            // History is requested by trackId alone, with no enrollment date.
            var json = Execute(nameof(GetTrackEnrolledHistory), parameters, ticket, false);
            if (!string.IsNullOrEmpty(json) && json != "null")
            {
                result.AddRange(JSONSerializer<List<TrackEnrolledHistory>>.DeSerialize(json));
            }
            return result;
        }
    }
}
