/*
 * Exposes static members shaped like editor calls, including a path derived from
 * Application.dataPath.
 */
using UnityEngine;

namespace Melvezo
{    
	public static class EditorApplicationEx
	{
		static public bool isPaused
		{
			get
			{return Application.platform == RuntimePlatform.WindowsEditor;}
		}

		static public void Pause()
		{
		}

		static public string isoStoragePath
		{
			get
			{			
				string path = Application.dataPath;
				// Drops the last seven characters; in the editor dataPath ends in "/Assets",
				// leaving the project folder.
				return path.Substring(0, path.Length - 7);
			}
		}
	}

}
