/*
 * Stands in for the GameSparks SDK's request base: the request as JSON (its class and fields) and
 * Send, which calls back with the typed response, on failure when the reply carries an error.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
	public abstract class GSTypedRequest<TRequest, TResponse>
		where TRequest : GSTypedRequest<TRequest, TResponse>
		where TResponse : GSTypedResponse
	{
		protected readonly JObject request;
		private readonly Func<JObject, TResponse> makeResponse;

		protected GSTypedRequest(string className, Func<JObject, TResponse> makeResponse)
		{
			request = new JObject { ["@class"] = "." + className };
			this.makeResponse = makeResponse;
		}

		public string JSONString
		{
			get { return request.ToString(Formatting.None); }
		}

		protected TRequest Set(string name, JToken value)
		{
			request[name] = value;
			return (TRequest)this;
		}

		/// <summary>
		/// One callback for success and failure alike.
		/// </summary>
		public void Send(Action<TResponse> callback)
		{
			Send(callback, callback);
		}

		public void Send(Action<TResponse> successCallback, Action<TResponse> failureCallback)
		{
			GS.Send((JObject)request.DeepClone(), reply =>
			{
				TResponse response = makeResponse(reply);
				Action<TResponse> callback = response.HasErrors ? failureCallback : successCallback;
				if (callback != null)
				{
					callback(response);
				}
			});
		}
	}
}
