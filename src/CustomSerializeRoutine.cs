using System.Collections.Generic;
using System.IO;
using System;

using Melvezo;

/// <summary>
/// Common 디렉토리의 스크립트에서 관리하면 NET2.0 버전 유지관리에 차질이 생기므로 
/// 함께 버전업이 가능한 게임쪽 폴더에서 직렬화 루틴을 관리한다 
/// </summary>
public class CustomSerializeRoutine {
	/// <summary>
	/// Reads an element count and rejects a negative one. On a seekable stream it also rejects a
	/// count larger than the bytes left, before any list is filled.
	/// </summary>
	private static int ReadCount( BinaryReader reader ) {
		int size = reader.ReadInt32();
		if( size < 0 ) {
			throw new InvalidDataException( "Invalid element count: " + size );
		}
		Stream stream = reader.BaseStream;
		if( stream.CanSeek && size > stream.Length - stream.Position ) {
			throw new EndOfStreamException( "Element count exceeds remaining data: " + size );
		}
		return size;
	}

	/// <summary>
	/// Reads at most 81920 bytes at a time, so a large count does not allocate the whole buffer up
	/// front. If the stream ends early, the result is shorter than size and no exception is thrown.
	/// </summary>
	private static byte[] ReadByteArray( BinaryReader reader, int size ) {
		using( MemoryStream buffer = new MemoryStream() ) {
			int remaining = size;
			while( remaining > 0 ) {
				byte[] chunk = reader.ReadBytes( Math.Min( remaining, 81920 ) );
				if( chunk.Length == 0 ) {
					break;
				}
				buffer.Write( chunk, 0, chunk.Length );
				remaining -= chunk.Length;
			}
			return buffer.ToArray();
		}
	}

	#region DevCommandManager
	/// <summary>
	/// Field order must match Deserialize exactly: Path, Help, type count and types, then
	/// description count and descriptions. BinaryWriter.Write(string) throws on null, so Path, Help
	/// and every description must be set.
	/// </summary>
	public static void Serialize( BinaryWriter writer, DevCommandManager.CommandAdded message ) {
		writer.Write( message.Path );
		writer.Write( message.Help );

		int typeListSize = message.ParameterList.Count;
		writer.Write( typeListSize );
		for( int i=0; typeListSize > i; ++i ) {
			Type type = message.ParameterList[ i ];
			SerializeHelper.Serialize( writer, type );
		}

		int descListsize = message.DescList.Count;
		writer.Write( descListsize );
		for( int i=0; descListsize > i; ++i ) {
			string desc = message.DescList[ i ];
			writer.Write( desc );
		}
	}

	/// <summary>
	/// The second parameter only selects the overload; its value is never read.
	/// </summary>
	public static MessageBase Deserialize( BinaryReader reader, DevCommandManager.CommandAdded _ ) {
		DevCommandManager.CommandAdded message = new DevCommandManager.CommandAdded();
		
		message.Path = reader.ReadString();
		message.Help = reader.ReadString();

		int size = ReadCount( reader );
		message.ParameterList = new List<Type>();
		for( int i=0; size > i; ++i ) {
			Type v = null;
			SerializeHelper.Deserialize( reader, out v );
			message.ParameterList.Add( v );
		}
		
		size = ReadCount( reader );
		message.DescList = new List<string>();
		for( int i=0; size > i; ++i ) {
			string v = null;
			v = reader.ReadString();
			message.DescList.Add( v );
		}
		return message;
	}

	public static void Serialize( BinaryWriter writer, DevCommandManager.CommandRemoved message ) {
		writer.Write( message.Path );
	}
	public static MessageBase Deserialize( BinaryReader reader, DevCommandManager.CommandRemoved _ ) {
		return new DevCommandManager.CommandRemoved() {
			Path = reader.ReadString(),
		};
	}

	public static void Serialize( BinaryWriter writer, DevCommandManager.ExecuteCommandLine message ) {
		writer.Write( message.CommandLine );
	}
	public static MessageBase Deserialize( BinaryReader reader, DevCommandManager.ExecuteCommandLine _ ) {
		return new DevCommandManager.ExecuteCommandLine() {
			CommandLine = reader.ReadString(),
		};
	}

	/// <summary>
	/// Bytes goes out as an Int32 length followed by the raw bytes, and is read back through
	/// ReadCount and ReadByteArray.
	/// </summary>
	public static void Serialize( BinaryWriter writer, DevCommandManager.Screenshot message ) {
		writer.Write( message.FileName );
		int size = message.Bytes.Length;
		writer.Write( size );
		writer.Write( message.Bytes );
	}
	public static MessageBase Deserialize( BinaryReader reader, DevCommandManager.Screenshot _ ) {
		DevCommandManager.Screenshot message = new DevCommandManager.Screenshot();
		message.FileName = reader.ReadString();
		int size = ReadCount( reader );
		message.Bytes = ReadByteArray( reader, size );
		return message;
	}
	#endregion

	#region MessageLogger
	/// <summary>
	/// Enums travel as Int32, so renumbering LogSource or LogLevel changes the meaning of received
	/// logs.
	/// </summary>
	public static void Serialize( BinaryWriter writer, MessageLogger.Log log ) {
		writer.Write( ( int )log.LogSource );
		writer.Write( ( int )log.LogLevel );
		writer.Write( log.Level );
		writer.Write( log.Message );
		writer.Write( log.Time );
	}
	public static MessageBase Deserialize( BinaryReader reader, MessageLogger.Log _ ) {
		return new MessageLogger.Log() {
			LogSource = (LogSource)reader.ReadInt32(),
			LogLevel = (LogLevel)reader.ReadInt32(),
			Level = reader.ReadString(),
			Message = reader.ReadString(),
			Time = reader.ReadString(),
		};
	}

	/// <summary>
	/// Same layout as Log without LogLevel and Level; the reader must follow this order.
	/// </summary>
	public static void Serialize( BinaryWriter writer, MessageLogger.Exception message ) {
		writer.Write( ( int )message.LogSource );
		writer.Write( message.Message );
		writer.Write( message.StackTrace );
		writer.Write( message.Time );
	}
	public static MessageBase Deserialize( BinaryReader reader, MessageLogger.Exception _ ) {
		return new MessageLogger.Exception() {
			LogSource = (LogSource)reader.ReadInt32(),
			Message = reader.ReadString(),
			StackTrace = reader.ReadString(),
			Time = reader.ReadString(),
		};
	}

	#endregion

	#region MessageProtocol
	/// <summary>
	/// ApplicationVersion is a string and SourceVersion an Int32; both sides must keep this order.
	/// </summary>
	public static void Serialize( BinaryWriter writer, MessageProtocol.Version message ) {
		writer.Write( message.ApplicationVersion );
		writer.Write( message.SourceVersion );
	}
	public static MessageBase Deserialize( BinaryReader reader, MessageProtocol.Version _ ) {
		return new MessageProtocol.Version() {
			ApplicationVersion = reader.ReadString(),
			SourceVersion = reader.ReadInt32(),
		};
	}
	public static void Serialize( BinaryWriter writer, MessageProtocol.VersionResponse message ) {
		writer.Write( message.Succeed );
		writer.Write( message.ApplicationVersion );
	}
	public static MessageBase Deserialize( BinaryReader reader, MessageProtocol.VersionResponse _ ) {
		return new MessageProtocol.VersionResponse() {
			Succeed = reader.ReadBoolean(),
			ApplicationVersion = reader.ReadString(),
		};
	}

	#endregion

	#region Watcher
	/// <summary>
	/// Count as Int32, then each path as a length-prefixed string.
	/// </summary>
	public static void Serialize( BinaryWriter writer, Watcher.VariablesListed message ) {
		int size = message.PathList.Count;
		writer.Write( size );
		for( int i=0; size > i; ++i ) {
			string path = message.PathList[i];
			writer.Write( path );
		}
	}
	public static MessageBase Deserialize( BinaryReader reader, Watcher.VariablesListed _ ) {
		Watcher.VariablesListed message = new Watcher.VariablesListed();
		int size = ReadCount( reader );
		message.PathList = new List<string>();
		for( int i=0; size > i; ++i ) {
			string path = null;
			path = reader.ReadString();
			message.PathList.Add( path );
		}
		return message;
	}

	public static void Serialize( BinaryWriter writer, Watcher.ExecuteCommandLine message ) {
		writer.Write( message.Commandline );
	}
	public static MessageBase Deserialize( BinaryReader reader, Watcher.ExecuteCommandLine _ ) {
		return new Watcher.ExecuteCommandLine() {
			Commandline = reader.ReadString(),
		};
	}
	#endregion

	#region Watcher/Variable
	/// <summary>
	/// Int, Float and Str are written whatever Type says, so every entry has the same layout.
	/// </summary>
	public static void Serialize( BinaryWriter writer, ReportVariable.Serialized data ) {
		writer.Write( data.Path );
		writer.Write( ( int )data.Type );
		writer.Write( data.ReadOnly );
		writer.Write( data.Int );
		writer.Write( data.Float );
		writer.Write( data.Str );
	}
	public static ReportVariable.Serialized Deserialize( BinaryReader reader, ReportVariable.Serialized _ ) {
		return new ReportVariable.Serialized() {
			Path = reader.ReadString(),
			Type = (ReportVariable.VarType)reader.ReadInt32(),
			ReadOnly = reader.ReadBoolean(),
			Int = reader.ReadInt32(),
			Float = reader.ReadSingle(),
			Str = reader.ReadString(),
		};
	}
	/// <summary>
	/// Each entry is preceded by a presence flag, so null entries come back as null in the same
	/// position.
	/// </summary>
	public static void Serialize( BinaryWriter writer, Watcher.Reporting message ) {
		writer.Write( message.Index );

		int size = message.ReportList.Count;
		writer.Write(size);
		for( int i=0; size > i; ++i ) {
			var var = message.ReportList[ i ];
			bool isNull = ( null == var ); 
			writer.Write( false == isNull );
			if( false == isNull ) {
				Serialize( writer, var );
			}
		}
	}
	public static MessageBase Deserialize( BinaryReader reader, Watcher.Reporting _ ) {
		Watcher.Reporting message = new Watcher.Reporting();
		message.Index = reader.ReadInt32();
		int size = ReadCount( reader );
		message.ReportList = new List<ReportVariable.Serialized>();
		for( int i=0; size > i; ++i ) {
			ReportVariable.Serialized var = null;

			// A false flag means no fields follow for this entry.
			bool exist = reader.ReadBoolean();
			if( exist ) {
				var = Deserialize( reader, var );
			}

			message.ReportList.Add( var );
		}
		return message;
	}
	#endregion
}
