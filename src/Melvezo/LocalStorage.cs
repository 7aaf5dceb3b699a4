/*
 * Builds each subclass's file path inside Unity's persistent data folder; subclasses supply the
 * file name and the save and load logic.
 */
using System.IO;
using UnityEngine;

namespace Melvezo
{
	public abstract class LocalStorage
	{
		public abstract string FileName { get; }	

		public string DirectoryPath
		{
			get
			{
				return Application.persistentDataPath;
			}
		}

		public string FilePath
		{
			get
			{
				return Path.Combine(DirectoryPath, FileName);
			}
		}
		
		public abstract bool Save();
		public abstract bool Load();
	}
}
