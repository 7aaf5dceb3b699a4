using System.Text;
using UnityEngine;
using System.IO;

namespace Melvezo
{
	// BufferedString은 c knows 형식의 문자열이다.
	// count와 데이터로 구성되는 CountedString과 달리, 고정된 버퍼를 쓴다.
	// 게임 리소스에 쓰이는 문자열은 모두 BufferedString이므로,
	// 리소스에 시든 문자열을 읽는단느 목적으로 구성했다.
	// 길이에 맞춰 null문자로 채운다.
	public static class BinaryReaderExtMethod
	{
	    public static string ReadCBufferedString ( this BinaryReader lhs, int maxLength )
	    {
	        // Always consumes maxLength bytes, so the reader ends after the fixed buffer whatever
	        // the string length.
	        byte[]	strBytes = lhs.ReadBytes( maxLength );
			string text = Encoding.ASCII.GetString( strBytes );
			// If the buffer contains no zero byte, the whole buffer is the string.
			int nullIndex = text.IndexOf('\0');
			return nullIndex < 0 ? text : text.Substring( 0, nullIndex );
	    }

		public static string ReadCCountedString ( this BinaryReader _lhs )
		{
			// The prefix counts characters, not bytes. ReadChars uses the reader's own encoding.
			uint length = _lhs.ReadUInt32();
			var chars = _lhs.ReadChars( (int)length );
			return new string( chars );
		}

		public static Matrix4x4 ReadMatrix4x4( this BinaryReader _lhs )
		{
			// Reads row by row, m00 through m03 first, so the file must store the matrix
			// row-major.
			return new Matrix4x4()
			{
				m00 = _lhs.ReadSingle(), m01 = _lhs.ReadSingle(),
				m02 = _lhs.ReadSingle(), m03 = _lhs.ReadSingle(),
				m10 = _lhs.ReadSingle(), m11 = _lhs.ReadSingle(),
				m12 = _lhs.ReadSingle(), m13 = _lhs.ReadSingle(),
				m20 = _lhs.ReadSingle(), m21 = _lhs.ReadSingle(),
				m22 = _lhs.ReadSingle(), m23 = _lhs.ReadSingle(),
				m30 = _lhs.ReadSingle(), m31 = _lhs.ReadSingle(),
				m32 = _lhs.ReadSingle(), m33 = _lhs.ReadSingle()
			};
		}

		public static Vector2 ReadVector2( this BinaryReader _lhs )
		{
			return new Vector2()
			{
				x = _lhs.ReadSingle(),
				y = _lhs.ReadSingle()
			};
		}

		public static Vector3 ReadVector3( this BinaryReader _lhs )
		{
			return new Vector3()
			{
				x = _lhs.ReadSingle(),
				y = _lhs.ReadSingle(),
				z = _lhs.ReadSingle()
			};
		}

		public static Vector4 ReadVector4( this BinaryReader _lhs )
		{
			return new Vector4( _lhs.ReadSingle(), _lhs.ReadSingle(), _lhs.ReadSingle(), _lhs.ReadSingle() );
		}
	    public static Quaternion ReadQuaternion( this BinaryReader _lhs )
		{
			return new Quaternion()
			{
				x = _lhs.ReadSingle(),
				y = _lhs.ReadSingle(),
				z = _lhs.ReadSingle(),
				w = _lhs.ReadSingle(),
			};
		}


	}
}
