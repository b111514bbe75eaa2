/*
 * Declares a scalable popup asset with a position and size that can be read back as a Unity Rect.
 */
using UnityEngine;

using gs.environment;
using gs.store;
using gs.worker;

namespace gs.popup.asset
{
	public interface Asset
	{
	
		double scale								{ get; set; }
		
		int x										{ get; set; }
		
		int y										{ get; set; }
		
		int width									{ get; set; }
		
		int height									{ get; set; }
	
		Rect getRect();
	
	}

}
