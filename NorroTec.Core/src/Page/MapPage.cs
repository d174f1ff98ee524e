/*
 * Shows an enrollment address in a header over a map, then geocodes that address and pins it. The
 * constructor sets the title, builds the layout and starts LoadData before tracking the page view.
 * LoadData fetches the server, then starts geocoding without awaiting it, so the loading flag
 * clears once the server is fetched while the map may still move afterwards. Geocoding failures
 * are swallowed and leave the map at its fixed opening view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorroTec.Core.Page
{
	public class MapPage : ContentPageBase
	{
		#region Ioc
		static private InstancesController<MapPage> ictrl = new InstancesController<MapPage>();

		public static MapPage GetInstance(EnrollAddress enrollAddress, string title)
		{
			if (!ictrl.HasCustom())
				return new MapPage(enrollAddress, title);

			return ictrl.GetInstance(0, enrollAddress, title);
		}

		[IoCConstructor()]
		protected MapPage(EnrollAddress enrollAddress, string title)
		{
			PreInit(title);
			Initialize(enrollAddress, title);
			TrackAppPage("MapPage");
		}
		#endregion

		public virtual void PreInit(string title)
		{
			Title = title;
			BackgroundColor = Color.White;
		}

		private EnrollAddress enrollAddress;
		private Xamarin.Forms.Maps.Map map;

		public virtual void Initialize(EnrollAddress enrollAddress, string title)
		{
			this.enrollAddress = enrollAddress;

			// Reading Address here means a null enrollAddress throws during construction.
			var addressAux = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Text = enrollAddress.Address,
				TextColor = Skin.labelWhiteColor
			};

			var header = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				Padding = new Thickness(5, 10),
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
					addressAux
				}
			};

			// The map opens on a fixed position with a one-mile radius until geocoding moves it.
			map = new Xamarin.Forms.Maps.Map(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(-14.2392976, -53.1805018), Xamarin.Forms.Maps.Distance.FromMiles(1.0)))
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsShowingUser = true
			};

			var bodyContainer = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(0),
				Spacing = 0,
				Children =
				{
					header,
					map
				}
			};

			createLayout(bodyContainer);

			LoadData();
		}

		async void LoadData()
		{
			try
			{
				IsLoading = true;

				// The server is stored before positioning starts, and is what GetTaskEnrollAddress
				// builds its API client from.
				server = await getServerAsync();

				// Not awaited: its own catch keeps errors away from this handler, and the finally
				// runs without waiting for it.
				getTaskPosition(enrollAddress);

			}
			catch (ExceptionBase ex)
			{
				DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
			}
			catch (System.Net.WebException)
			{
				DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
			}
			catch (Exception)
			{
				DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
			}
			finally
			{
				IsLoading = false;
			}
		}

		/// <summary>
		/// Runs the API call on a worker task, using the stored authentication ticket and the
		/// server fetched by LoadData, so it must not run before that fetch completes.
		/// </summary>
		async Task<EnrollAddress> GetTaskEnrollAddress(int enrollmentID)
		{
			return await Task.Factory.StartNew(() =>
			{
				var api = new ApiCourse(server);

				var dataAuthentication = new DataAuthentication();
				var authentication = dataAuthentication.GetAuthentication();

				return api.GetEnrollAddress(authentication.Ticket, enrollmentID);
			});
		}

		async void getTaskPosition(EnrollAddress enrollAddress)
		{
			try
			{
				var locator = new Geocoder();

				var positions = await locator.GetPositionsForAddressAsync(enrollAddress.AddressLocation);

				// The results are copied into a list so the first one can be indexed.
				var locations = new List<Position>();

				foreach (var position in positions)
				{
					locations.Add(position);
				}

				// With no match the map keeps its opening view and gets no pin.
				if (locations.Count != 0)
				{
					var center = locations[0];

					var pin = new Pin
					{
						Type = PinType.Place,
						Position = center,
						Label = enrollAddress.Locale,
						Address = enrollAddress.Address
					};

					// Only the first geocoded position is used: the map zooms to a 100 m radius
					// around it and pins it with the locale as label.
					map.MoveToRegion(MapSpan.FromCenterAndRadius(center, Distance.FromMeters(100)));

					map.Pins.Add(pin);
				}
			}
			catch (Exception) { }
		}
	}
}
