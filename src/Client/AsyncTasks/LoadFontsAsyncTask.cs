/*
 * Asks FontManager to update its fonts and completes from the callback, so the task ends only
 * after the update reports back.
 */
using Core;
using Poker.Client.API;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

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
