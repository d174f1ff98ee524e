/*
 * Decides whether the user may use the app in the current access period and sends a blocked user
 * to a restriction page. GetInstance returns either a plain UserBase or whatever ictrl returns
 * when it has a custom instance. Subclasses can change how the period is fetched by overriding
 * getTaskCheckAccessRestrictionPeriod.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using System;
using System.Threading.Tasks;

namespace NorroTec.Core.Base
{
    public class UserBase
    {
        private static InstancesController<UserBase> ictrl = new InstancesController<UserBase>();

        /// <summary>
        /// Without a custom instance, each call builds a new UserBase, so callers get a fresh
        /// object every time.
        /// </summary>
        public static UserBase GetInstance()
        {
            if (!ictrl.HasCustom())
                return new UserBase();
            else
                return ictrl.GetInstance();
        }

        [IoCConstructor]
        protected UserBase()
        {
        }

        /// <summary>
        /// Check Access RestrictionPeriod
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsAccessPeriodValid()
        {
            // When the AccessRestrictionPeriod functionality is off, the check is skipped and
            // access is allowed.
            if (Functionality.ValidateFunctionality(TypeFunctionality.AccessRestrictionPeriod))
            {
                try
                {
                    AccessPeriod accessPeriod = await getTaskCheckAccessRestrictionPeriod();
                    // Only a non-null period marked invalid blocks access. A null period counts as
                    // allowed.
                    if (accessPeriod != null && !accessPeriod.IsValid)
                    {
                        App.Instance.ShowAccessRestrictionPeriodPage(accessPeriod);
                        return false;
                    }
                }
                catch (ExceptionBase) { }
                catch(System.Net.WebException) { }
                catch(Exception) { }
            }
            return true;
        }

        /// <summary>
        /// Task of check Access RestrictionPeriod
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<AccessPeriod> getTaskCheckAccessRestrictionPeriod()
        {
            // Runs the blocking server call on a background task, reading the server settings and
            // the current authentication ticket at call time.
            return await Task.Factory.StartNew(() =>
             {
                 var apiUser = new ApiUser(new DataServer().GetServer());
                 return apiUser.CheckAccessRestrictionPeriod(new DataAuthentication().GetAuthentication().Ticket);
             });
        }
    }
}
