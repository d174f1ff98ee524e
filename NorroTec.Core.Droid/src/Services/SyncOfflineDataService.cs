/*
 * Every minute, uploads unsynced rows of the local State table to the course API. A timer starts a
 * background task that needs a connection and a non-empty login ticket. The task opens the SQLite
 * database and, for each unsynced row, sends its Value with two fields parsed from its Key, then
 * flags the row. Each call to Execute starts another timer.
 */
using Plugin.Connectivity;
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using SQLite;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Core.Services
{
    public class SyncOfflineDataService
    {
        public SyncOfflineDataService()
        {
        }

        public static void Execute()
        {
            //Executes every minute
            Device.StartTimer(TimeSpan.FromMinutes(1), () =>
            {
                Task.Run(async () =>
                {
                    try
                    {
                        // A missing authentication record throws here and is caught below,
                        // skipping this pass.
                        if (CrossConnectivity.Current.IsConnected && !String.IsNullOrEmpty(new DataAuthentication().GetAuthentication().Ticket))
                        {
                            SQLiteConnection conn = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ValberioDB.db3"));

                            // Makes sure the table exists before it is queried.
                            conn.CreateTable<State>();

                            if (conn.Table<State>().Count() > 0)
                            {
                                foreach (var obj in conn.Table<State>())
                                {
                                    if (!obj.Synced)
                                    {
                                        // Example: Key "x|42|s1" gives EnrollmentID 42 and
                                        // identifier "s1". A key with fewer than three parts
                                        // throws, which ends this pass for the remaining rows.
                                        UpdateScormOffline(obj.Value, Convert.ToInt32(obj.Key.Split('|')[1]), obj.Key.Split('|')[2]);
                                        // Marked synced only after the upload has finished; a
                                        // failed upload throws, so the row is retried later.
                                        obj.Synced = true;
                                        conn.Update(obj);
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception){}
                });

                // Returning true keeps the timer repeating. The task is not awaited, so this
                // callback returns at once.
                return true;
            });
        }

        /// <summary>
        /// Blocks the calling thread until the API call completes, so rows upload one at a time.
        /// </summary>
        protected static void UpdateScormOffline(string scormdata, int EnrollmentID, string scoIdentifier)
        {
            // Waited on; failures inside the task are thrown to the caller.
            Task.Factory.StartNew(() =>
            {
                ApiCourse course = new ApiCourse(new DataServer().GetServer());
                course.UpdateScormOffline(new DataAuthentication().GetAuthentication().Ticket, scormdata, EnrollmentID, scoIdentifier);
            }).Wait();
        }

    }
}
