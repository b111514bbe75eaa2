/*
 * Stands in for the GameSparks SDK's DeviceAuthenticationRequest: signs the player in by this
 * device's id, which the SDK fills in itself.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace GameSparks.Api.Requests
{
	public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
	{
		public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest", reply => new AuthenticationResponse(reply))
		{
			Set("deviceId", SystemInfo.deviceUniqueIdentifier);
			Set("deviceOS", "ANDROID");
		}
	}
}
