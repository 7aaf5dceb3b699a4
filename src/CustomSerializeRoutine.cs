/*
 * Hand-written binary encoders and decoders for the message types used by the dev command, logger,
 * protocol and watcher code, with one Serialize/Deserialize overload pair per type. Each Serialize
 * writes fields with BinaryWriter in a fixed order, and the matching Deserialize reads them back
 * in exactly that order, so a change to one side must be mirrored on the other. The unused second
 * parameter of each Deserialize only picks the overload. Counts read from the stream go through
 * ReadCount, and byte payloads go through ReadByteArray, before anything is sized from them.
 */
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
	/// Reads a 32-bit element count and rejects negative values. On seekable streams it also
	/// rejects a count larger than the bytes that remain, because the elements could not all be
	/// present when each takes at least one byte. Example: with length 100 and position 40 after
	/// the count, a count of 70 gives 70 &gt; 60 and throws EndOfStreamException.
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
	/// Copies up to size bytes in chunks of at most 81920, so the buffer grows only with data
	/// actually read and not with the claimed size. If the stream ends early, ReadBytes returns an
	/// empty array and the loop stops, returning a shorter array instead of throwing. Example: size
	/// 200000 reads 81920, 81920, then 36160.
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
	/// Layout: name, description, type count, each Type through SerializeHelper, name count, then
	/// each name. BinaryWriter.Write(string) throws on null, so name, description and every entry
	/// of paramNames must be non-null.
	/// </summary>
	public static void Serialize( BinaryWriter writer, DevCommandManager.CommandAdded message ) {
		writer.Write( message.name );
		writer.Write( message.description );

		int typeListSize = message.paramTypes.Count;
		writer.Write( typeListSize );
		for( int i=0; typeListSize > i; ++i ) {
			Type type = message.paramTypes[ i ];
			SerializeHelper.Serialize( writer, type );
		}

		int descListsize = message.paramNames.Count;
		writer.Write( descListsize );
		for( int i=0; descListsize > i; ++i ) {
			string desc = message.paramNames[ i ];
			writer.Write( desc );
		}
	}

	/// <summary>
	/// Each list is rebuilt from its own count on the wire, and nothing checks that paramTypes and
	/// paramNames end up the same length.
	/// </summary>
	public static MessageBase Deserialize( BinaryReader reader, DevCommandManager.CommandAdded _ ) {
		DevCommandManager.CommandAdded message = new DevCommandManager.CommandAdded();
		
		message.name = reader.ReadString();
		message.description = reader.ReadString();

		int size = ReadCount( reader );
		message.paramTypes = new List<Type>();
		for( int i=0; size > i; ++i ) {
			Type v = null;
			SerializeHelper.Deserialize( reader, out v );
			message.paramTypes.Add( v );
		}
		
		size = ReadCount( reader );
		message.paramNames = new List<string>();
		for( int i=0; size > i; ++i ) {
			string v = null;
			v = reader.ReadString();
			message.paramNames.Add( v );
		}
		return message;
	}

	public static void Serialize( BinaryWriter writer, DevCommandManager.CommandRemoved message ) {
		writer.Write( message.name );
	}
	public static MessageBase Deserialize( BinaryReader reader, DevCommandManager.CommandRemoved _ ) {
		return new DevCommandManager.CommandRemoved() {
			name = reader.ReadString(),
		};
	}

	public static void Serialize( BinaryWriter writer, DevCommandManager.ExecuteCommandLine message ) {
		writer.Write( message.commandLine );
	}
	public static MessageBase Deserialize( BinaryReader reader, DevCommandManager.ExecuteCommandLine _ ) {
		return new DevCommandManager.ExecuteCommandLine() {
			commandLine = reader.ReadString(),
		};
	}

	public static void Serialize( BinaryWriter writer, DevCommandManager.Screenshot message ) {
		writer.Write( message.fileName );
		int size = message.data.Length;
		writer.Write( size );
		writer.Write( message.data );
	}
	public static MessageBase Deserialize( BinaryReader reader, DevCommandManager.Screenshot _ ) {
		DevCommandManager.Screenshot message = new DevCommandManager.Screenshot();
		message.fileName = reader.ReadString();
		int size = ReadCount( reader );
		// On a stream that is not seekable, a truncated payload yields fewer bytes than size
		// rather than an error.
		message.data = ReadByteArray( reader, size );
		return message;
	}
	#endregion

	#region MessageLogger
	/// <summary>
	/// Enums are sent as 32-bit ints, so reordering LogSource or LogLevel values changes what the
	/// peer decodes. The order is Source, Level, StackTrace, Message, Silence.
	/// </summary>
	public static void Serialize( BinaryWriter writer, MessageLogger.Log log ) {
		writer.Write( ( int )log.Source );
		writer.Write( ( int )log.Level );
		writer.Write( log.StackTrace );
		writer.Write( log.Message );
		writer.Write( log.Silence );
	}
	public static MessageBase Deserialize( BinaryReader reader, MessageLogger.Log _ ) {
		return new MessageLogger.Log() {
			Source = (LogSource)reader.ReadInt32(),
			Level = (LogLevel)reader.ReadInt32(),
			StackTrace = reader.ReadString(),
			Message = reader.ReadString(),
			Silence = reader.ReadString(),
		};
	}

	/// <summary>
	/// Source, Message, StackTrace, then the channel text; the reader must follow this order.
	/// </summary>
	public static void Serialize( BinaryWriter writer, MessageLogger.Exception message ) {
		writer.Write( ( int )message.Source );
		writer.Write( message.Message );
		writer.Write( message.StackTrace );
		writer.Write( message.Silence );
	}
	public static MessageBase Deserialize( BinaryReader reader, MessageLogger.Exception _ ) {
		return new MessageLogger.Exception() {
			Source = (LogSource)reader.ReadInt32(),
			Message = reader.ReadString(),
			StackTrace = reader.ReadString(),
			Silence = reader.ReadString(),
		};
	}

	#endregion

	#region MessageProtocol
	public static void Serialize( BinaryWriter writer, MessageProtocol.Version message ) {
		writer.Write( message.Name );
		writer.Write( message.Number );
	}
	public static MessageBase Deserialize( BinaryReader reader, MessageProtocol.Version _ ) {
		return new MessageProtocol.Version() {
			Name = reader.ReadString(),
			Number = reader.ReadInt32(),
		};
	}
	/// <summary>
	/// Unlike Version, the Boolean comes first and Name second.
	/// </summary>
	public static void Serialize( BinaryWriter writer, MessageProtocol.VersionResponse message ) {
		writer.Write( message.Matched );
		writer.Write( message.Name );
	}
	public static MessageBase Deserialize( BinaryReader reader, MessageProtocol.VersionResponse _ ) {
		return new MessageProtocol.VersionResponse() {
			Matched = reader.ReadBoolean(),
			Name = reader.ReadString(),
		};
	}

	#endregion

	#region Watcher
	public static void Serialize( BinaryWriter writer, Watcher.VariablesListed message ) {
		int size = message.variables.Count;
		writer.Write( size );
		for( int i=0; size > i; ++i ) {
			string path = message.variables[i];
			writer.Write( path );
		}
	}
	public static MessageBase Deserialize( BinaryReader reader, Watcher.VariablesListed _ ) {
		Watcher.VariablesListed message = new Watcher.VariablesListed();
		// The count goes through ReadCount, so a negative or oversize count throws before the list
		// is filled.
		int size = ReadCount( reader );
		message.variables = new List<string>();
		for( int i=0; size > i; ++i ) {
			string path = null;
			path = reader.ReadString();
			message.variables.Add( path );
		}
		return message;
	}

	public static void Serialize( BinaryWriter writer, Watcher.ExecuteCommandLine message ) {
		writer.Write( message.commandLine );
	}
	public static MessageBase Deserialize( BinaryReader reader, Watcher.ExecuteCommandLine _ ) {
		return new Watcher.ExecuteCommandLine() {
			commandLine = reader.ReadString(),
		};
	}
	#endregion

	#region Watcher/Variable
	/// <summary>
	/// Every value field is written whatever VariableType says, so every entry has the same layout.
	/// </summary>
	public static void Serialize( BinaryWriter writer, ReportVariable.Serialized data ) {
		writer.Write( data.FullName );
		writer.Write( ( int )data.VariableType );
		writer.Write( data.BoolValue );
		writer.Write( data.IntValue );
		writer.Write( data.FloatValue );
		writer.Write( data.StringValue );
	}
	/// <summary>
	/// This overload returns the entry type and not MessageBase, and the Reporting decoder calls it
	/// for each element that is present.
	/// </summary>
	public static ReportVariable.Serialized Deserialize( BinaryReader reader, ReportVariable.Serialized _ ) {
		return new ReportVariable.Serialized() {
			FullName = reader.ReadString(),
			VariableType = (ReportVariable.VarType)reader.ReadInt32(),
			BoolValue = reader.ReadBoolean(),
			IntValue = reader.ReadInt32(),
			FloatValue = reader.ReadSingle(),
			StringValue = reader.ReadString(),
		};
	}
	/// <summary>
	/// Writes the frame and the count, then for each slot a presence flag, followed by the entry
	/// only when it is non-null. Example: [a, null, b] is written as 3, true, a, false, true, b, so
	/// null slots survive the round trip and indexes stay aligned.
	/// </summary>
	public static void Serialize( BinaryWriter writer, Watcher.Reporting message ) {
		writer.Write( message.frame );

		int size = message.messages.Count;
		writer.Write(size);
		for( int i=0; size > i; ++i ) {
			var var = message.messages[ i ];
			bool isNull = ( null == var ); 
			writer.Write( false == isNull );
			if( false == isNull ) {
				Serialize( writer, var );
			}
		}
	}
	public static MessageBase Deserialize( BinaryReader reader, Watcher.Reporting _ ) {
		Watcher.Reporting message = new Watcher.Reporting();
		message.frame = reader.ReadInt32();
		int size = ReadCount( reader );
		// Absent slots are added as null and not skipped, which keeps the list the same length as
		// the written count.
		message.messages = new List<ReportVariable.Serialized>();
		for( int i=0; size > i; ++i ) {
			ReportVariable.Serialized var = null;

			bool exist = reader.ReadBoolean();
			if( exist ) {
				// Passing the null local only selects the ReportVariable.Serialized overload, and
				// its value is not read.
				var = Deserialize( reader, var );
			}

			message.messages.Add( var );
		}
		return message;
	}
	#endregion
}
