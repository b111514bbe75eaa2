/*
 * Declares an on-screen popup that can be positioned, shown and hidden, and that reports being
 * shown and button clicks through events, plus a delegate that receives clicked button ids.
 */
using UnityEngine;
using gs.popup;

namespace gs.popup
{
    public interface Popup
    {

        event System.EventHandler onPopupShown;

        event System.EventHandler<ButtonClickArgs> onButtonClick;
        
        int x { get; set; }
        
        int y { get; set; }
        
        int height { get; }
        
        int width { get; }
        
        void show();
        
        void hide();

    }
    
    public interface PopupDelegate
    {
    	
    	void buttonClick( string id );
    	
    }
    
}
