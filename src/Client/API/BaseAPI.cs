/*
 * Sends backend events with automatic retries and a prompt the player can act on. LogEvent wraps
 * each request in an EventTracker, which carries the callbacks and both retry counters across
 * every attempt. LogEventInternal verifies the connection, sends the request, and sorts each
 * failure into a caller-handled error, a timed retry or a critical failure. ValidateRetry counts
 * automatic attempts and, once they run out, hands off to HandleFailure. HandleFailure either
 * reports to the caller or escalates to HandleCriticalFailure, which shows the network error
 * canvas.
 */
using System;
using Core;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Poker.Client.GameSparks;
using Poker.Client.UI;

namespace Poker.Client.API
{
	public abstract class BaseAPI
	{
		public const string TIMEOUT = "timeout";
		public const string LOG_CATEGORY = "Base API";

		public const int MAX_RETRIES = 3;
		public const int MAX_USER_INITIATED_RETRIES = 3;
		public const float RETRY_DELAY_SECONDS = 1;

		/// <summary>
		/// Only errors in this list trigger an automatic retry. Any other parsed error goes to the
		/// caller if it is listed in HandledErrors, and otherwise straight to critical handling.
		/// </summary>
		private static StringList retryConditions = new StringList { TIMEOUT };

		/// <summary>
		/// One tracker lasts the whole life of a request, so RetryCount and UserInitiatedRetryCount
		/// accumulate across re-sends of the same Request object.
		/// </summary>
		protected class EventTracker
		{
			public LogEventRequest Request;
			public Action<JSONObject> SuccessCallback;
			public Action<string> FailureCallback;
			public bool HandleCriticalFailure;
			public int RetryCount;
			public int UserInitiatedRetryCount;
			public StringList HandledErrors;

			public EventTracker() { }

			public EventTracker(
				LogEventRequest request,
				Action<JSONObject> successCallback,
				Action<string> failureCallback,
				bool handleCriticalFailure,
				StringList handledErrors = null)
			{
				Request = request;
				SuccessCallback = successCallback;
				FailureCallback = failureCallback;
				HandleCriticalFailure = handleCriticalFailure;
				HandledErrors = handledErrors;
			}
		}

		protected void LogEvent(
			LogEventRequest request,
			Action<JSONObject> successCallback,
			Action<string> failureCallback,
			bool handleCriticalFailure = false,
			StringList handledErrors = null)
		{
			// Every later retry reuses this tracker and its counters instead of creating a new
			// one.
			LogEventInternal(new EventTracker(request, successCallback, failureCallback, handleCriticalFailure, handledErrors));
			DALVEROConsole.Log("BaseAPI:" + request.JSONString);
		}

		private void LogEventInternal(EventTracker eventTracker)
		{
			GameSparksManager.Verify((result) =>
			{
				if (!result)
				{
					Logger.Log(LOG_CATEGORY, "Failed to validate GameSparks.");
					ValidateRetry(eventTracker, "Error refreshing connection");
					return;
				}

				Logger.Log(LOG_CATEGORY, "Sending request: " + eventTracker.Request.JSONString);
				eventTracker.Request.Send((success) =>
				{
					Logger.Log(LOG_CATEGORY, "Event sent successfully: " + eventTracker.Request.JSONString);

					JSONObject responseJson;
					// When there is no ScriptData, the success callback still receives a JSON
					// object holding a single "result": "success" field.
					if (success.ScriptData != null) responseJson = new JSONObject(success.ScriptData.JSON);
					else responseJson = new JSONObject(new StringStringMap { { "result", "success" } });

					if (eventTracker.SuccessCallback != null)
					{
						eventTracker.SuccessCallback(responseJson);
					}
				}, (failure) =>
				{
					Logger.Log(LOG_CATEGORY, "Event failed: " + eventTracker.Request.JSONString);

					var failureResult = "Unknown";
					if (failure.HasErrors && failure.Errors != null)
					{
						failureResult = failure.Errors.JSON;
						Logger.Log(LOG_CATEGORY, "Event failure result: " + failureResult);

						// Parse errors and treat as handled errors or critical failure.
						var json = new JSONObject(failure.Errors.JSON);
						if (json.HasField("error"))
						{
							var error = JSONUtils.String(json, "error");

							// HandledErrors is checked before retryConditions, so a caller that
							// lists "timeout" receives it directly instead of getting an automatic
							// retry. Without a FailureCallback, a handled error falls through to
							// the retry and critical branches.
							if (eventTracker.HandledErrors != null && eventTracker.HandledErrors.Contains(error) && eventTracker.FailureCallback != null)
							{
								// Pass this error back to the client to handle on its own.
								eventTracker.FailureCallback(error);
							}
							else if (retryConditions.Contains(error))
							{
								// Retry the request.
								ValidateRetry(eventTracker, error);
							}
							else
							{
								HandleCriticalFailure(eventTracker, error);
							}
							return;
						}
					}

					// This is a failure that cannot be parsed, try again.
					ValidateRetry(eventTracker, failureResult);
				});
			});
		}

		private void ValidateRetry(EventTracker eventTracker, string failureMessage)
		{
			eventTracker.RetryCount += 1;
			// The counter rises before the check, so with MAX_RETRIES at 3 the request is re-sent
			// after failures 1, 2 and 3, and the fourth failure gives up: four attempts in all.
			if (eventTracker.RetryCount > MAX_RETRIES)
			{
				Logger.Log(LOG_CATEGORY, "Event failed after all retries: " + eventTracker.Request.JSONString);
				HandleFailure(eventTracker, failureMessage);
			}
			else
			{
				Logger.Log(LOG_CATEGORY, "Retrying Event: " + eventTracker.Request.JSONString);
				Retry(eventTracker);
			}
		}

		private void Retry(EventTracker eventTracker)
		{
			DelayedCallController.DelayCall(RETRY_DELAY_SECONDS, () =>
			{
				LogEventInternal(eventTracker);
			});
		}

		protected void HandleFailure(EventTracker eventTracker, string failureMessage)
		{
			if (eventTracker.HandleCriticalFailure)
			{
				HandleCriticalFailure(eventTracker, failureMessage);
			}
			else
			{
				if (eventTracker.FailureCallback != null)
				{
					eventTracker.FailureCallback(failureMessage);
				}
			}
		}

		protected void HandleCriticalFailure(EventTracker eventTracker, string failureMessage)
		{
			// Because of the pre-increment, the prompt offers a retry only for the first two
			// critical failures (counts 1 and 2 are below 3), and the third shows the canvas with
			// no action. Resetting RetryCount gives each user-triggered attempt its own full set
			// of automatic retries.
			if (eventTracker != null && ++eventTracker.UserInitiatedRetryCount < MAX_USER_INITIATED_RETRIES)
			{
				eventTracker.RetryCount = 0;
				NetworkErrorCanvas.Show(() =>
				{
					LogEventInternal(eventTracker);
				});
			}
			else
			{
				NetworkErrorCanvas.Show(null);
			}
		}
	}
}
