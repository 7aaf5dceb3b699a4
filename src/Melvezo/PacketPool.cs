using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Thread-safe pool: Spawn moves packets into the in-use list, Despawn returns them; packets
    /// over 0x2000 bytes bypass the pool.
    /// </summary>
    public class PacketPool
    {
        #region Constants

        public const int DefaultReserveCount = 0;
        public const int DefaultPacketStartByteSize = 0x080;
        public const int MaxPoolablePacketByteSize = 0x2000;

        #endregion

        #region Instance Data

        readonly object _lockobj = new object();

        readonly List<Packet> _placeables = new List<Packet>();
        readonly List<Packet> _displayables = new List<Packet>();

        #endregion

        #region Life Cycle

        public PacketPool( int reserveCount = DefaultReserveCount )
        {
            Reserve( reserveCount );
        }

        #endregion

        #region Properties

        /// <summary> 풀이 관리하는 패킷들의 총 개수 </summary>
        public int TotalCount
        {
            get { return PlaceableCount + DisplayedCount; }
        }

        /// <summary> 배치 가능한 패킷들의 개수 </summary>
        public int PlaceableCount
        {
            get { return _placeables.Count; }
        }

        /// <summary> 배치된 패킷들의 개수 </summary>
        public int DisplayedCount
        {
            get { return _displayables.Count; }
        }

        /// <summary> 현재 풀 내에 있는 패킷들의 총 용량 </summary>
        public long PlaceableCapacity
        {
            get
            {
                long totalLength = 0;
                for ( int i = 0; i < _placeables.Count; ++i )
                    totalLength += _placeables[i].Capacity;

                return totalLength;
            }
        }

        /// <summary> 배치된 패킷들의 총 용량 </summary>
        public long DisplayedCapacity
        {
            get
            {
                long totalLength = 0;
                for ( int i = 0; i < _displayables.Count; ++i )
                    totalLength += _displayables[i].Capacity;

                return totalLength;
            }
        }

        #endregion

        #region Instance Operations
        
        /// <summary>
        /// 풀에서 패킷을 꺼낸다.
        /// </summary>
        /// <param name="size">요구되는 패킷의 사이즈</param>
        public Packet Spawn( int size = DefaultPacketStartByteSize )
        {
            // 거대 패킷은 풀링에서 제외 취급한다.
            if ( size > MaxPoolablePacketByteSize )
                return new Packet( size );

            lock ( _lockobj )
            {
                Packet p = FetchPacket( size );

                if ( null == p )
                    p = new Packet( size );

                _displayables.Add( p ); // 스폰하면 사용중 리스트에 추가된다.

                return p;
            }
        }

        public void Despawn( Packet packet )
        {
            // Checks Capacity, not the requested size, so a pooled packet that grew past the limit
            // is closed and removed from the in-use list.
            if ( packet.Capacity > MaxPoolablePacketByteSize )
            {
                lock ( _lockobj )
                    _displayables.Remove( packet );
                packet.Close();
                return;
            }

            lock ( _lockobj )
            {
                // Rejects packets spawned elsewhere or despawned twice, keeping one packet from
                // sitting in the free list twice.
                if ( false == _displayables.Remove( packet ) )
                {
                    Debug.LogError( "PacketPool.Despawn(): The packet is not from this pool" );
                    return;
                }

                // Reset before storing so the next Spawn gets an empty stream at position 0.
                packet.Reset();
                _placeables.Add( packet ); // 디스폰하면 사용가능 리스트로 옮겨진다.
            }
        }

        void Reserve( int reserveCount )
        {
            lock ( _lockobj )
            {
                // Only tops up the free list to reserveCount; it never shrinks it.
                int shortfall = reserveCount - _placeables.Count;

                if ( shortfall <= 0 )
                    return;

                for ( int i = 0; i < shortfall; ++i )
                {
                    _placeables.Add( new Packet( DefaultPacketStartByteSize ) );
                }
            }
        }

        /// <summary>
        /// 패킷 풀에서 요구하는 패킷 사이즈 바이트보다 크거나 같은 패킷 중 가장 용량이
        /// 낮은 패킷을 반환한다.
        /// 배치 가능한 패킷이 없을 경우 NULL 을 반환한다.
        /// </summary>
        /// <param name="size">패킷의 용량을 바이트단위로 설정</param>
        Packet FetchPacket( int size )
        {
            int targetIndex = -1;
            long minLength = long.MaxValue;

            for ( int i = 0; i < _placeables.Count; ++i )
            {
                Packet p = _placeables[i]; // 풀 저장된 패킷들의 index
                // Best fit: the smallest capacity that is at least size, e.g. for 200 bytes among
                // capacities 128, 256 and 512, the 256 one is picked.
                if ( size <= p.Capacity ) // 풀의 패킷 용량이 요구 사이즈보다 크거나 같다면
                {
                    long d = p.Capacity - size;
                    if ( d < minLength )
                    {
                        minLength = d;
                        targetIndex = i;
                    }
                }
            }

            if ( targetIndex != -1 )
            {
                Packet t = _placeables[targetIndex];
                // SwitchingRemoveAt is used instead of List.RemoveAt; the order of free packets
                // does not matter for the best-fit search.
                _placeables.SwitchingRemoveAt( targetIndex );
                return t;
            }

            return null;
        }

        #endregion
    }
}
