/*
 * Abstract authentication entry point whose static Instance is the GameSparks implementation.
 * Callers choose a login type and receive a JSON result or an error string.
 */
using System;
using System.Security.Cryptography;
using GameSparks.Api.Requests;
using Poker.Client.API.Impl;

namespace Poker.Client.API
{
	public abstract class Authentication
	{
		public enum AuthenticationTypes
		{
			Device,
			UsernamePassword,
			SocialNetwork,
		}

		public static Authentication Instance = new GameSparksAuthenticationAPI();
        
		public abstract void Authenticate(AuthenticationTypes authenticationType, Action<JSONObject> successCallback, Action<string> failureCallback);
   	}
}
