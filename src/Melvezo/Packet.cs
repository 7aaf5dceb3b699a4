/*
 * Wraps a MemoryStream with a BinaryReader and a BinaryWriter that share its single position, so a
 * caller writes fields, seeks back and reads them through one object. The four-byte header lives
 * in its own array beside the stream and is never written into it. Reset empties the content but
 * keeps the allocated capacity. Realloc closes the current stream and rebinds all three objects to
 * a buffer the caller supplies.
 */
using System;
using System.IO;

namespace Melvezo
{
    public class Packet
    {
        const int DefaultSize = 0x80;
        const int HeaderUsageByteSize = sizeof(int);

        MemoryStream   _ms;
        BinaryReader   _br;
        BinaryWriter   _bw;
        byte[]         _header = new byte[HeaderUsageByteSize];
        int[]          _temphead = new int[1];

        public Packet( int size = DefaultSize )
        {
            // Expandable stream: size is only the starting capacity, and writing past it grows the
            // buffer.
            Stream = new MemoryStream( size );
            Writer = new BinaryWriter( Stream );
            Reader = new BinaryReader( Stream );
        }

        public Packet( byte[] buffer )
        {
            // Fixed-size stream over the caller's own array; publiclyVisible true lets RawBuffer
            // call GetBuffer, and writes past buffer.Length throw because this stream cannot grow.
            Stream = new MemoryStream( buffer, 0, buffer.Length, true, true );
            Writer = new BinaryWriter( Stream );
            Reader = new BinaryReader( Stream );
        }

        public MemoryStream Stream
        {
            get { return _ms; }
            private set { _ms = value; }
        }

        public BinaryReader Reader
        {
            get { return _br; }
            private set { _br = value; }
        }

        public BinaryWriter Writer
        {
            get { return _bw; }
            private set { _bw = value; }
        }

        public byte[] RawBuffer
        {
            // Returns the whole underlying array, including unused capacity beyond Length, whereas
            // Data returns a copy trimmed to Length.
            get { return Stream.GetBuffer(); }
        }

        public byte[] Header
        {
            get { return _header; }
        }

        public byte[] Data
        {
            get { return Stream.ToArray(); }
        }

        public long Length
        {
            get { return Stream.Length; }
        }

        public long Capacity
        {
            get { return Stream.Capacity; }
        }

        /// <summary> 스트림의 포지션을 초기화 한다. </summary>
        public void Reset()
        {
            Flush();

            Writer.Seek( 0, SeekOrigin.Begin );
            Stream.Seek( 0, SeekOrigin.Begin );
            // Setting Length to 0 drops the content but keeps the capacity, so the same memory is
            // reused by later writes.
            Stream.SetLength( 0 );
        }

        /// <summary> 패킷을 새 메모리로 할당받는다. </summary>
        public void Realloc( byte[] buffer )
        {
            Flush();
            Close();
            // 기존 스트림 비우기와 닫기가 선행되어야한다.
            Dispose();

            Stream = new MemoryStream( buffer, 0, buffer.Length, true, true );
            Writer = new BinaryWriter( Stream );
            Reader = new BinaryReader( Stream );
        }

        /// <summary> 스트림의 버퍼의 내용을 default stream 에 기록한다. </summary>
        public void Flush()
        {
            Writer.Flush();
            Stream.Flush();
        }

        /// <summary> 스트림을 닫는다. </summary>
        public void Close()
        {
            Reader.Close();
            Writer.Close();
            Stream.Close();
        }

        /// <summary> 패킷에 헤더 정보를 설정한다. </summary>
        public void SetHeader( int size )
        {
            _temphead[0] = size;
            // Copies the int's four bytes in platform byte order, e.g. 0x10 on a little-endian
            // machine gives 10 00 00 00.
            Buffer.BlockCopy( _temphead, 0, _header, 0, HeaderUsageByteSize );
        }

        /// <summary> 패킷에 헤더를 제외한 패킷 스트림의 길이를 설정한다. </summary>
        public void SetLength( int value )
        {
            // Truncates the content or extends it with zeros; on a stream built over a fixed
            // buffer, a value above that buffer's length throws.
            Stream.SetLength( value );
        }

        void Dispose()
        {
            ((IDisposable)Reader).Dispose();
            ((IDisposable)Writer).Dispose();
            Stream.Dispose();
        }
    }


}
