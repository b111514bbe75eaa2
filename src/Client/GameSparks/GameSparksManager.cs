/*
 * Keeps the GameSparks session ready for requests. Init waits until GameSparks is available and
 * then signs the device in. Verify, called before every request, answers true at once while the
 * session is signed in; otherwise it waits for the sign-in under way, or starts one, and answers
 * whether it succeeded. Every waiting caller is answered together when a sign-in ends.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Poker.Client.GameSparks
{
	public static class GameSparksManager
	{
		private static bool initialized;
		private static bool authenticating;
		private static Action<bool> verifyCallbacks;

		public static void Init()
		{
			if (initialized)
			{
				return;
			}
			initialized = true;

			if (GS.Available)
			{
				Authenticate();
			}
			else
			{
				GS.GameSparksAvailable += OnGameSparksAvailable;
			}
		}

		public static void Verify(Action<bool> callback)
		{
			if (GS.Available && GS.Authenticated)
			{
				callback(true);
				return;
			}

			verifyCallbacks += callback;
			if (GS.Available)
			{
				Authenticate();
			}
			else
			{
				Init();
			}
		}

		private static void OnGameSparksAvailable(bool available)
		{
			if (available && !GS.Authenticated)
			{
				Authenticate();
			}
		}

		private static void Authenticate()
		{
			if (authenticating)
			{
				return;
			}
			authenticating = true;

			new DeviceAuthenticationRequest().Send((response) => OnAuthenticated(true), (response) => OnAuthenticated(false));
		}

		private static void OnAuthenticated(bool result)
		{
			authenticating = false;

			Action<bool> callbacks = verifyCallbacks;
			verifyCallbacks = null;
			if (callbacks != null)
			{
				callbacks(result);
			}
		}
	}
}
