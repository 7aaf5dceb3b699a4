/*
 * Reads an int at an offset by handing IntEx.FromByte the four bytes in reverse index order.
 */
using UnityEngine;

namespace Melvezo
{
public static class BytesExtMethod
{
	public static int ReadInt ( this byte[] _bytes, int _startIndex )
	{
		return IntEx.FromByte( _bytes[_startIndex+3], _bytes[_startIndex+2], _bytes[_startIndex+1], _bytes[_startIndex] );
	}

}

}
