/*
 * Shows an address header above a map, then asynchronously geocodes the enrollment's address
 * location to drop a pin and zoom in on it. The constructor runs PreInit for title and background,
 * then Initialize, which builds the layout and starts LoadData. LoadData fetches the server before
 * starting geocoding, and errors while fetching surface as alerts. The map stays on a fixed
 * starting region with a one-mile radius until a position is found.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorroTec.Core.Page
{
    public class MapPage : ContentPageBase
    {
        private static InstancesController<MapPage> ictrl = new InstancesController<MapPage>();

        /// <summary>
        /// Same factory pattern as other pages: a plain instance unless ictrl reports a custom
        /// registration.
        /// </summary>
        public static MapPage GetInstance(EnrollAddress enrollAddress, string title)
        {
            if (!ictrl.HasCustom())
                return new MapPage(enrollAddress, title);
            else
                return ictrl.GetInstance(0, enrollAddress, title);
        }

        private EnrollAddress enrollAddress;
        private Map map;

        [IoCConstructorAttribute(0)]
        protected MapPage(EnrollAddress enrollAddress, string title)
        {
            // Title and background are set before Initialize builds the content.
            this.PreInit(title);
            this.Initialize(enrollAddress, title);

            // Page tracking is recorded after the layout is built and loading has started.
            TrackAppPage("MapPage", null, null, false, false);
        }

        public virtual void PreInit(string title)
        {
            this.Title = title;
            this.BackgroundColor = Color.White;
        }

        public virtual void Initialize(EnrollAddress enrollAddress, string title)
        {
            // Stored before LoadData, which geocodes its AddressLocation and labels the pin with
            // its Locale and Address.
            this.enrollAddress = enrollAddress;

            // Header band with a semi-transparent black background holding a bold caption and the
            // address text.
            var stackMap = new StackLayout
            {
                Children =
                    {
                        new Label
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Text = AppResource.Address,
                            TextColor = Skin.labelWhiteColor,
                            FontAttributes = FontAttributes.Bold
                        },
                        new Label
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Text = enrollAddress.Address,
                            TextColor = Skin.labelWhiteColor
                        }
                    },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = new Thickness(5, 10)
            };

            // Initial view centred on a fixed position with a one-mile radius. IsShowingUser also
            // displays the device location.
            this.map = new Map(
                            MapSpan.FromCenterAndRadius(
                                new Position(-14.2392976, -53.1805018), Distance.FromMiles(1)))
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsShowingUser = true
            };

            var stackContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0,
                Children =
                    {
                        stackMap,
                        this.map
                    }
            };

            this.createLayout(stackContent);

            // LoadData is async void, so the constructor returns before the server fetch and
            // geocoding complete.
            this.LoadData();
        }

        private async void LoadData()
        {
            try
            {
                // IsLoading is cleared in the finally block whatever the outcome.
                this.IsLoading = true;

                // The server is kept on the page, and GetTaskEnrollAddress reads it to build its
                // API client.
                this.server = await getServerAsync();
                // getTaskPosition is async void and not awaited. IsLoading is therefore cleared
                // before geocoding finishes, and geocoding errors stay inside that method.
                getTaskPosition(enrollAddress);
            }
            catch (ExceptionBase e)
            {
                // ExceptionBase messages are shown as they are, WebException gets the fixed
                // connection text, and anything else gets the generic error text.
                DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
            }
            catch (System.Net.WebException e)
            {
                DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception e)
            {
                DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        private async Task<EnrollAddress> GetTaskEnrollAddress(int enrollmentID)
        {
            // Runs the blocking API call on a thread-pool task, passing the stored authentication
            // ticket and the enrollment id.
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(this.server);
                var authentication = new DataAuthentication().GetAuthentication();
                return api.GetEnrollAddress(authentication.Ticket, enrollmentID);
            });
        }
        private async void getTaskPosition(EnrollAddress enrollAddress)
        {
            try
            {
                // The geocoder may return several positions, which are copied into a list so the
                // first one can be indexed.
                var positions = await new Geocoder().GetPositionsForAddressAsync(enrollAddress.AddressLocation);

                List<Position> listApositions = new List<Position>();

                foreach (var position in positions)
                {
                    listApositions.Add(position);
                }
                // With no results the map keeps its initial region and gets no pin.
                if (listApositions.Count != 0)
                {
                    Position positionEnroll = listApositions[0];

                    var pins = new Xamarin.Forms.Maps.Pin
                    {
                        Type = PinType.Place,
                        Position = positionEnroll,
                        Label = enrollAddress.Locale,
                        Address = enrollAddress.Address
                    };

                    // Zooms to a 100-metre radius around the first match, then adds a place pin
                    // labelled with the locale and the address.
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(positionEnroll, Distance.FromMeters(100)));
                    this.map.Pins.Add(pins);
                }                    
            }
            catch (Exception e)
            {

            }
        }
    }
}
