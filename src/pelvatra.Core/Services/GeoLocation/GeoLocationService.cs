/*
 * Finds the device's approximate location with an HTTP GET to a JSON IP-geolocation endpoint and
 * exposes the city, country and region strings. Init keeps trying until a lookup succeeds, waiting
 * longer after each failure. TryToResolveLocationAsync never throws: it returns false on a non-OK
 * status or on any exception. On success it copies fields from the deserialized LocationInfoJson
 * into the properties. Until then every property is null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using pelvatra.Core.Services.Network;

namespace pelvatra.Core.Services.GeoLocation {

	public class GeoLocationService: IGeoLocationService {
		
		IMvxJsonConverter jsonConverter;
		HttpClient httpClient;

		readonly string serviceUrl = "http://freegeoip.net/json";

        public GeoLocationService(IMvxJsonConverter jsonConverter)
        {
			this.jsonConverter = jsonConverter;
			httpClient = Mvx.Resolve<INetworkService> ().GetNewHttpClient (true);
        }

		#region IGeoLocationService implementation

		/// <summary>
		/// Because this method is async void, callers cannot await it. It returns at its first
		/// await, so the properties fill in later.
		/// </summary>
		public async void Init ()
		{
			Mvx.Trace ("GeoLocationService initialization");

			bool resolved = false;
			int attempt = 0;

			while(!resolved) {
				resolved = await TryToResolveLocationAsync ();

				if (!resolved) {
					// Try to resolve location every 10 second+
					await Task.Delay ((int)Math.Min(Math.Pow(2, attempt) * 10000, int.MaxValue));
				}

				attempt++;
			}
		}

		public string City {
			get;
			private set;
		}

		public string Country {
			get;
			private set;
		}

		public string CountryCode {
			get;
			private set;
		}

		public string Region {
			get;
			private set;
		}

		public string RegionName {
			get;
			private set;
		}	

		#endregion

		#region Private methods

		async Task <bool> TryToResolveLocationAsync() {
			try {
				var request = new HttpRequestMessage(HttpMethod.Get, serviceUrl);	
				var response = await httpClient.SendAsync (request);

				// Any status other than 200 counts as a failure and leaves the properties
				// unchanged.
				if (response.StatusCode == HttpStatusCode.OK) {
					string jsonResponse = await response.Content.ReadAsStringAsync ();
					LocationInfoJson locationInfo = jsonConverter.DeserializeObject<LocationInfoJson>(jsonResponse);

					City = locationInfo.city;
					Country = locationInfo.country_name;
					CountryCode = locationInfo.country_code;
					Region = locationInfo.region_code;
					RegionName = locationInfo.region_name;

					Mvx.Trace ("Location resolved: {0}", jsonResponse);

					return true;
				}
				else
					Mvx.Trace ("Location request failed. Code:{0}, Message:{1}", response.StatusCode.ToString (), response.ReasonPhrase);
			} catch (Exception e) {
				Mvx.Warning ("Exception during resolving app location: {0}", e);
			}

			return false;
		}
		#endregion
	}

	/// <summary>
	/// The property names follow the response's lower snake-case keys, so the JSON converter can
	/// match them by name.
	/// </summary>
	class LocationInfoJson {
		public string ip { get; set; }
		public string country_code { get; set; }
		public string country_name { get; set; }
		public string region_code { get; set; }
		public string region_name { get; set; }
		public string city { get; set; }
		public string zip_code { get; set; }
	}
}
