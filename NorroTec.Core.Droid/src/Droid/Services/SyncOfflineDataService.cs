/*
 * Android service that runs the core offline sync each time it is started. It refuses binding and,
 * being NotSticky, is not restarted after the system kills it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using SQLite;

namespace NorroTec.Core.Droid.Services
{
    [Service]
    public class SyncOfflineDataService : Service
    {
        public SyncOfflineDataService()
        {
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Fully qualified to reach the core class that shares this service's name.
            NorroTec.Core.Services.SyncOfflineDataService.Execute();
            return StartCommandResult.NotSticky;
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);
            
        }

        /// <summary>
        /// Sends SCORM data to the server on a thread-pool task, using the stored server and
        /// authentication ticket; as async void it cannot be awaited.
        /// </summary>
        async protected void UpdateScormOffline(string scormdata, int EnrollmentID, string scoIdentifier)
        {
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ApiCourse apiScorm = new ApiCourse(new DataServer().GetServer());

                apiScorm.UpdateScormOffline(new DataAuthentication().GetAuthentication().Ticket, scormdata, EnrollmentID, scoIdentifier);
            });
        }
    }
}
