/*
 * Mirrors the debug log into an NGUI UITextList on the same object. Awake copies the
 * StorageLogger's stored lines and sizes the list's history to that logger. It then registers a
 * listener that appends each new message or exception text.
 */
using System;
using UnityEngine;
using Melvezo;
using Logger = Melvezo.Logger;

public class NGUILogView : MonoBehaviour {
    UITextList mTextList;
    UILabel mTemplate;
    NGUILogger mListener;
   
    void Awake(){
        mTextList = GetComponent<UITextList>();
		// Without a text list or its label, Awake returns before registering any listener.
		if ( mTextList == null )
			return;

        mTemplate = mTextList.textLabel;
		if ( mTemplate == null )
			return;

        StorageLogger logger = DebugSystem.logger.FindLogger<StorageLogger>();
        if( logger != null ){
            mTextList.paragraphHistory = logger.LoggingSize;
            // Copies every enabled stored entry, in index order.
            for( int i = 0 ; i < logger.Logs.EnableCount ; ++i ){
                mTextList.Add( logger.Logs[i] );
            }
        }
		
		mListener = new NGUILogger(this);
		DebugSystem.logger.AddListener( mListener );
	}

	// The global logger outlives the view, so the listener is removed with it.
	void OnDestroy(){
		DebugSystem.logger.RemoveListener( mListener );
	}
	
	class NGUILogger : Logger.IListener {
		NGUILogView ngui;
		
		public NGUILogger( NGUILogView v ){
			ngui = v;
		}
		
	    /// <summary>
	    /// Source, level and type are ignored, so every message is appended whatever its level.
	    /// </summary>
	    public void Log( LogSource source, LogLevel level, object type, string message ){
	        ngui.mTextList.Add( message );
	    }
	    
		public void LogException( LogSource source, object type, Exception ex ){
	        ngui.mTextList.Add( ex.ToString() );
	    }
	    
		public void Cleanup(){
		}
	}
}
