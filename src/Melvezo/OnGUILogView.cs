/*
 * Draws the newest lines of the StorageLogger in an IMGUI window, newest at the bottom, and a key
 * press toggles the window.
 */
using UnityEngine;
using Melvezo;

namespace Melvezo {
public class OnGUILogView : MonoBehaviour {
	public int StartX = 0;
	public int StartY = 0;
	public int Width = 200;
	public int Height = 100;
    
    public int LineHeight = 20;
    public int Padding = 6;
    
    public bool Visible = true;
    public KeyCode Keycode = KeyCode.Slash;
	
	StorageLogger Logger;
	const int Window_ID = 1;
	
	void Awake(){
	}
	
	void Start () {
	}

	void Update () {
        if( Input.GetKeyDown( Keycode ) ){            
            Visible = !Visible;
        }
	}
    
	void LateUpdate () {
	}
	
	void FixedUpdate () {
	}

	void OnGUI(){
        if( !Visible )
            return;
        
        if( Width > 0 && Height > 0 ){
		    Rect rt = new Rect( StartX, StartY, Width, Height );
		    GUI.Window( Window_ID, rt, LogWindow_Function, string.Empty );
        }
	}	
	
	void OnDestroy(){
	}
	
	void LogWindow_Function(int windowID){
		// The logger is looked up on first draw and cached. If none exists, nothing is drawn and
		// the lookup repeats on the next draw.
		if( Logger == null ){			
			Logger = DebugSystem.logger.FindLogger<StorageLogger>();
			if( Logger == null )
				return;
		}
		
		int contentHeight = Height - Padding * 2;
		// With Height 100, Padding 6 and LineHeight 20: (100 - 12) / 20 = 4 lines fit.
		int maxContentLine = contentHeight / LineHeight;
        if( maxContentLine <= 0 )
            return;
		
		for( int i = 0 ; i < maxContentLine && i < Logger.Logs.EnableCount ; ++i ){
			string logMsg = Logger.Logs.GetLatestLine(i);
            
            int contentY = Height - Padding - LineHeight * (i + 1);
			Rect lineRT = new Rect( Padding, contentY, Width - Padding * 2, LineHeight );
			GUI.Label( lineRT, logMsg );
		}
	}
}

}
