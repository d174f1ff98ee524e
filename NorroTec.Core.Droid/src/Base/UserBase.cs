/*
 * Decides whether the current user's access period allows the app to be used. GetInstance returns
 * a registered custom instance from the InstancesController if one exists, and a plain UserBase
 * otherwise. The constructor is protected, so code outside the type hierarchy has to go through
 * GetInstance. IsAccessPeriodValid checks the period only when the AccessRestrictionPeriod
 * functionality is enabled. It gets the period through the virtual
 * getTaskCheckAccessRestrictionPeriod, which subclasses can override.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using System;
using NorroTec.Core.Enum;
using System.Threading.Tasks;
using NorroTec.Core.Pages.Static;
using NorroTec.Core.Base;

namespace NorroTec.Core.Base
{
    public class UserBase
    {
        static InstancesController<UserBase> ictrl = new InstancesController<UserBase>();

        [IoCConstructor(0)]
        protected UserBase()
        {
        }

        public static UserBase GetInstance()
        {
            if (ictrl.HasCustom())
            {
                return ictrl.GetInstance();
            }
            else
            {
                return new UserBase();
            }
        }

        #region Validate Access Period

        /// <summary>
        /// Returns false only when the server reports an invalid period, after showing the
        /// restriction page. A disabled functionality, a null period and any exception all lead to
        /// true.
        /// </summary>
        public async Task<bool> IsAccessPeriodValid()
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.AccessRestrictionPeriod))
            {
                try
                {
                    var accessPeriod = await getTaskCheckAccessRestrictionPeriod();

                    if (accessPeriod != null)
                    {
                        if (!accessPeriod.IsValid)
                        {
                            App.Instance.ShowAccessRestrictionPeriodPage(accessPeriod);

                            return false;
                        }
                    }
                }
                catch (Exceptions.ExceptionBase)
                {
                }
                catch (System.Net.WebException)
                {
                }
                catch (Exception)
                {
                }
            }

            return true;
        }

        protected virtual async Task<AccessPeriod> getTaskCheckAccessRestrictionPeriod()
        {
            // The ApiUser call returns its result directly, so it runs inside
            // Task.Factory.StartNew and the await does not block the caller. It uses the stored
            // authentication ticket.
            return await Task.Factory.StartNew(() =>
            {
                var apiUser = new ApiUser(new DataServer().GetServer());

                return apiUser.CheckAccessRestrictionPeriod(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        #endregion
    }

}
