/*
 * Uploads offline SCORM progress kept in the local SQLite state table. Execute starts a timer that
 * fires every minute. On each tick it starts a background pass: when the device has internet and a
 * non-empty ticket, each unsynced State row is sent through ApiCourse and then flagged synced. Any
 * exception ends the pass silently and leaves the remaining rows for a later tick. Each Execute
 * call starts another timer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NorroTec.Core.Data;
using Xamarin.Essentials;
using Xamarin.Forms;

using SQLite;
using System.IO;
using NorroTec.Core.Api;

namespace NorroTec.Core.Services
{
    public class SyncOfflineDataService
    { 
        public SyncOfflineDataService() { }

        public static void Execute()
        {
            Device.StartTimer(TimeSpan.FromMinutes(1),
               () =>
               {
                   Task.Run(async () =>
                   {
                   
                       try
                       {
                         

                           if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                           {
                               var ticket = new DataAuthentication().GetAuthentication().Ticket;
                               if (!string.IsNullOrEmpty(ticket))
                               {



                                   // CreateTable creates the state table when it is missing, so a
                                   // fresh database reads as empty instead of failing.
                                   var _connection = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ValberioDB.db3"), true);
                                   _connection.CreateTable<State>();
                                   if (_connection.Table<State>().Count() > 0)
                                   {
                                       foreach (var item in _connection.Table<State>())
                                       {
                                           if (!item.Synced)
                                           {                                          
                                               // Key is split on '|': part 1 is the enrollment id
                                               // and part 2 the SCO identifier, so "a|42|s1" sends
                                               // 42 and "s1". A key with fewer than three parts, or
                                               // a non-numeric part 1, throws and ends the pass.
                                               UpdateScormOffline(item.Value, Convert.ToInt32(item.Key.Split('|')[1]), item.Key.Split('|')[2]);

                                               // The row is marked synced only after the upload has
                                               // finished, so a failed upload leaves it unsynced and
                                               // it is retried on a later pass.
                                               item.Synced = true;
                                               _connection.Update(item);


                                           }
                                       }
                                   }

                               }
                           }

                       }
                       catch (Exception e)
                       {

                           
                       }
                      
                   });
                   // Returning true keeps the timer repeating; the tick does not wait for the pass
                   // it started.
                   return true;
               });
        }

        protected static void UpdateScormOffline(string scormdata, int EnrollmentID, string scoIdentifier)
        {
            // Waited on, so a failed upload throws to the caller.
            Task.Factory.StartNew(
               () =>
               {
                   var _apiCourse = new ApiCourse(new DataServer().GetServer());
                   _apiCourse.UpdateScormOffline(new DataAuthentication().GetAuthentication().Ticket, scormdata, EnrollmentID, scoIdentifier);
               }).Wait();
        }
    }
}
