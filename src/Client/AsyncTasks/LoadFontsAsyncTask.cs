/*
 * Asks FontManager to update its fonts and completes from the callback, so the task ends only
 * after the update reports back.
 */
using Core;
using JacksonDunstan.Coroutines;
using Poker.Client.API;
using Poker.Client.Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Swrve.TimeSDK;

namespace Poker.Client.AsyncTasks
{
	public class LoadFontsAsyncTask : AsyncTask
	{
        //--- Constructors ---
		public LoadFontsAsyncTask () : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
            FontManager.UpdateFonts(() => {
				Complete();
	        });
		}
	}
}
