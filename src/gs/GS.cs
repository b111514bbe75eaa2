/*
 * Entry point of the gs services. Init takes the game's descriptor (game and app ids, versions,
 * the advertising id, and the analytics server to report to), makes the Api the game then uses,
 * and calls back when the services are ready.
 */
using System;
using System.Collections.Generic;

namespace gs
{
	public static class GS
	{
		private static api.Api services;

		public static void Init(Dictionary<string, object> descriptor, Action onReady)
		{
			services = new api.Api(descriptor ?? new Dictionary<string, object>());

			if (onReady != null)
			{
				onReady();
			}
		}

		/// <summary>
		/// The services made by Init; null before it.
		/// </summary>
		public static api.Api Api
		{
			get
			{
				return services;
			}
		}
	}
}
