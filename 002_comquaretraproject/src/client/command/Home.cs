/*
 * Wraps the "Home" server actions for ads: one call asks whether an ad is enabled and another
 * reports whether its reward was taken. Both send the stored user ID and access token through
 * ICommand.client.request and always invoke the callback with the handle, whether the request
 * succeeded or failed.
 */
namespace com.quaretra.project.client.command
{	

	using Client       = com.quaretra.project.client.Client;
	using NetworkHandler = Client.NetworkHandler;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System.Collections;
	using System;


	public class Home : ICommand
	{
		/// <summary>
		/// Passes the callback the server's Enable flag, or false if the request failed.
		/// </summary>
		public static NetworkHandler checkAd( Action<NetworkHandler, bool> callback )
		{
			return ICommand.client.request( (handle) => {

				bool isEnable = false;

				if (handle.isSucceed == true) {

					JObject container = handle.response.result as JObject;
					Hashtable result = container.ToObject<Hashtable>();

					// The cast needs the Enable value to be a JSON boolean; it throws if the key
					// is missing or holds another type.
					isEnable = (bool)result["Enable"];

				}

				if( callback != null ) {
					callback( handle, isEnable );
				}

			}
			, false
		    , "Home"
		    , "CheckAd"
		    , new Hashtable {
				{ "UserObjectID", Client.userObjectID},
				{ "AccessToken", Client.accessToken}
			    }
		    );
		}

		/// <summary>
		/// Sends isTake as the Take flag; the response body is not read.
		/// </summary>
		public static NetworkHandler takeAdReward( Action<NetworkHandler> callback, bool isTake )
		{
			return ICommand.client.request( (handle) => {

				if (callback != null) {
					callback( handle );
				}

			}
			, false
		    , "Home"
		    , "TakeAdReward"
		    , new Hashtable {
				{ "UserObjectID", Client.userObjectID},
				{ "AccessToken", Client.accessToken},
				{ "Take", isTake},
			    }
		    );
		}

		
	}
}
