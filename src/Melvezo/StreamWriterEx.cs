/*
 * Writes text to a file, overwriting or appending, and logs any exception and returns false
 * instead of throwing.
 */
using UnityEngine;
using System.IO;

namespace Melvezo
{
public static class StreamWriterEx
{
	public static bool Save( string _path, string _content, bool _append = false ) 
	{
	    try
		{
			using ( StreamWriter sw = new StreamWriter( _path, _append ) )
			{
				sw.Write( _content );
				sw.Close();
			}
	    }
		catch( System.Exception e )
		{
			Debug.LogException( e );
			return false ;
		}
		return true;
	}
}
}
