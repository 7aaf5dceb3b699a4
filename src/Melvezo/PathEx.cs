/*
 * Path helpers that create the folder containing a file path, switch separators, and strip a
 * base-path prefix by plain string comparison.
 */
using UnityEngine;
using System.IO;

namespace Melvezo
{
public static class PathEx 
{
	public static bool AssureDirectory( string _path )
	{
		// Takes the parent folder, so "a/b/c.txt" creates "a/b".
		_path = Path.GetDirectoryName( _path );
		var info = Directory.CreateDirectory( _path );
		return info.Exists;
	}

	public static string UnifySeperator( string _path, bool _toWindow = true )
	{
		if ( _toWindow )
		{
			return _path.Replace( '/', '\\' );
		}
		else
		{
			return _path.Replace( '\\', '/' );
		}
	}

	// 경로 비교. 윈도우 드라이브를 지원하지 않는다.
	public static bool IsBasePath( string _basePath, string _path)
	{
		return _path.StartsWith( _basePath );
	}

	public static string ExtractRelativePath( string _basePath, string _path )
	{
		if ( !IsBasePath( _basePath, _path ) )
			return _path;

		// Base "Assets" with "Assets/Tex/a.png" gives "Tex/a.png"; one leading separator is
		// dropped.
		var sub = _path.Substring( _basePath.Length );
		if ( sub.Length == 0 )
			return sub;

		var c = sub[0];
		if ( c == '/' || c == '\\' )
		{
			return sub.Substring(1);
		}
		return sub;
	}
}
}
