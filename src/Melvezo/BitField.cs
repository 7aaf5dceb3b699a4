/*
 * Packs booleans into an array of 32-bit words and offers single-bit access, whole-array fills and
 * word-by-word NOT/AND/OR/XOR between fields. BitField stores bit index i in word i>>5 at position
 * i&31, counted down from the most significant bit, so index 0 is the top bit of word 0.
 * BitField2D lays a width-by-height grid over one BitField in row-major order, at index y*width+x.
 * Its rows are packed end to end rather than aligned to word boundaries. It adds overlays of
 * another grid at an offset, and a few routines that read and write a horizontal run of cells as
 * one left-aligned uint through the private GetBits/SetBits pair.
 */
using UnityEngine;
using System.Collections;


namespace Melvezo
{
	// -------------------------------------------------------------------
	// BitField
	// -------------------------------------------------------------------
	public class BitField
	{
        /// <summary>
        /// Bits per word. BIT_DIVISOR is its base-2 log, so index&gt;&gt;5 picks the word.
        /// BIT_REMAINER is the mask 31, so index&amp;31 picks the bit within that word.
        /// </summary>
        public const int BIT_COUNT    = 32;
        public const int BIT_DIVISOR  =  5;
        public const uint BIT_REMAINER = BIT_COUNT - 1;
        // maximum value of unsigned 32bit integer
        public const uint MAX_BUFFER  = 0xffffffffU;

        // 論理的サイズ
        private int n_Size = 0;
        // ビット配列
        private uint[] n_Buffer = null;


        /// <summary>
        /// Leaves an empty zero-word buffer, so PhysicalSize and the fill loops still work on a
        /// field of size 0.
        /// </summary>
        public BitField()
        {
            n_Size = 0;
            n_Buffer = new uint[0];
        }

        /// <summary>
        /// Allocates a zeroed buffer of ceil(size/32) words through Resize.
        /// </summary>
        public BitField( int size )
        {
            Resize( size );
        }

        public BitField( BitField source )
        {
            // On a newly built instance n_Buffer is still null, so this condition always holds.
            // Resize allocates a buffer matching the source size before the words are copied, and
            // the two fields share no storage.
            if( n_Buffer==null || n_Size!=source.n_Size ) Resize( source.n_Size );
            source.n_Buffer.CopyTo( n_Buffer, 0 );
        }

        // 論理的要素数
        public int Size
        {
            get{ return n_Size; }
        }

        // 物理的要素数
        public int PhysicalSize
        {
            // Rounds up to whole words. Size 33 gives (33+31)/32 = 2, size 32 gives 1, and size 0
            // gives 0.
            get{ return (n_Size + BIT_COUNT-1) / BIT_COUNT; } 
        }   
        
        // バイトで表した物理的サイズ
        public int BytePhysicalSize
        {
            // Four bytes per word, so 2 words give 8.
            get{ return PhysicalSize * BIT_COUNT/8; }
        }

        // インデクサ
		public bool this[int index] {
			get{ return Get( index ); }
            // Clears the target bit with the inverted mask, then ORs it back in only when value is
            // true; the other 31 bits of the word are kept. Example, index 37: word 37>>5 = 1,
            // position 37&31 = 5, mask 0x80000000>>5 = 0x04000000.
            set {
                int i = (index >> BIT_DIVISOR);
                uint org = n_Buffer[i];
                uint mask = (uint)(0x80000000L >> (int)(index&BIT_REMAINER));
                uint mask_rev = ~mask;
                n_Buffer[i] = (org & mask_rev)
                                | ((value?MAX_BUFFER:0) & mask);
            }
		}

        /// <summary>
        /// Returns the live backing array, so writes through it change the field;
        /// BitField2D.GetBits and SetBits work on the words through this.
        /// </summary>
        public uint[] BitArray
        {
            get{ return n_Buffer; }
        }

        /// <summary>
        /// Replaces the buffer with a new zeroed one; existing bits are not carried over.
        /// </summary>
        public void Resize( int size )
        {
            n_Size = size;
            n_Buffer = new uint[ PhysicalSize ];
        }

        /// <summary>
        /// Clears every word, including the padding bits past Size in the last word.
        /// </summary>
        public void ResetAll()
        {
            for( int i=0; i<n_Buffer.Length; i++ ) n_Buffer[i] = 0;
        }

        /// <summary>
        /// Sets every word to all ones, so the padding bits past Size in the last word become 1
        /// too, and the word-wise operations below carry them along.
        /// </summary>
        public void SetAll()
        {
            for( int i=0; i<n_Buffer.Length; i++ ) n_Buffer[i] = 0xffffffffU;
        }

        public bool Get( int index )
        {
            uint org = n_Buffer[index >> BIT_DIVISOR];
            // Uses the same word/position split as the indexer: the word comes from index>>5 and
            // the bit from the top-based position index&31.
            uint mask = (uint)(0x80000000L >> (int)(index&BIT_REMAINER));
            return (org&mask)!=0;
        }

        public void Set( int index )
        {
            uint mask = (uint)(0x80000000L >> (int)(index&BIT_REMAINER));
            n_Buffer[index >> BIT_DIVISOR] |= mask;
        }

        public void Reset( int index )
        {
            uint mask = (uint)(0x80000000L >> (int)(index&BIT_REMAINER));
            n_Buffer[index >> BIT_DIVISOR] &= ~mask;
        }
        
        /// <summary>
        /// Flips the bit with XOR and returns its new state, which is true when the bit is now set.
        /// </summary>
        public bool Toggle( int index )
        {
            int i = (index >> BIT_DIVISOR);
            uint mask = (uint)(0x80000000L >> (int)(index&BIT_REMAINER));
            n_Buffer[i] = n_Buffer[i] ^ mask;
            return (n_Buffer[i]&mask)!=0;
        }

        public bool CopyFrom( BitField source )
        {
            // Fails without copying when the logical sizes differ. Equal sizes mean equal word
            // counts, so the whole source array fits.
            if( n_Size != source.n_Size ) return false;
            source.n_Buffer.CopyTo( n_Buffer, 0 );
            return true;
        }

        /// <summary>
        /// Works word by word over this field's PhysicalSize, so src needs at least as many words.
        /// Padding bits are inverted as well.
        /// </summary>
        public void ResultOfNot( BitField src )
        {
            int t = PhysicalSize;
            for( int i=0; i<t; i++ ){
                n_Buffer[i] = ~src.n_Buffer[i];
            }
        }

        /// <summary>
        /// Combines word by word over this field's word count, so both sources need at least that
        /// many words. This field may also be one of the sources, since each word is read before it
        /// is written.
        /// </summary>
        public void ResultOfAnd( BitField src1, BitField src2 )
        {
            int t = PhysicalSize;
            for( int i=0; i<t; i++ ){
                n_Buffer[i] = src1.n_Buffer[i] & src2.n_Buffer[i];
            }
        }

        /// <summary>
        /// Same word-wise scheme as ResultOfAnd, using OR.
        /// </summary>
        public void ResultOfOr( BitField src1, BitField src2 )
        {
            int t = PhysicalSize;
            for( int i=0; i<t; i++ ){
                n_Buffer[i] = src1.n_Buffer[i] | src2.n_Buffer[i];
            }
        }

        /// <summary>
        /// Same word-wise scheme as ResultOfAnd, using XOR.
        /// </summary>
        public void ResultOfXor( BitField src1, BitField src2 )
        {
            int t = PhysicalSize;
            for( int i=0; i<t; i++ ){
                n_Buffer[i] = src1.n_Buffer[i] ^ src2.n_Buffer[i];
            }
        }
        
        private int MakeMask( int local )
        {
            return (int)(0x80000000>>local);
        }
    }


	// -------------------------------------------------------------------
	// BitField2D
	// -------------------------------------------------------------------
	public class BitField2D
	{
        /// <summary>
        /// Grid extents. Size is their product, and the flat index of (x,y) is y*n_Width+x.
        /// </summary>
        private int n_Width;
        private int n_Height;
        private BitField n_field;



        public BitField2D( int width, int height )
        {
            n_Width  = width;
            n_Height = height;
            // Example: width 10 and height 3 make 30 bits in one word, and cell (3,2) is bit 23.
            n_field  = new BitField( width*height );
        }



        public BitField2D( BitField2D source )
        {
            n_Width  = source.n_Width;
            n_Height = source.n_Height;
            // Copies the bits into a new buffer, so the two grids do not share storage.
            n_field  = new BitField( source.n_field );
        }


        // 横要素数
        public int Width
        {
            get{ return n_Width; }
        }


        // 縦要素数
        public int Height
        {
            get{ return n_Height; }
        }
        
        public PointI Dimensions
        {
            get{ return new PointI( n_Width, n_Height ); }
        }


        // 論理的要素数
        public int Size
        {
            get{ return n_Width*n_Height; }
        }


        // 物理的要素数
        public int PhysicalSize
        {
            get{ return n_field.PhysicalSize; } 
        }   
        
        
        // バイトで表した物理的サイズ
        public int BytePhysicalSize
        {
            get{ return n_field.BytePhysicalSize; }
        }


        // インデクサ
		public bool this[int x, int y] {
			get{ return Get( x, y ); }
            set { n_field[ (y*n_Width)+x ] = value; }
		}
        


        /// <summary>
        /// Live word array of the underlying field.
        /// </summary>
        public uint[] BitArray
        {
            get{ return n_field.BitArray; }
        }



        // 全部0にする
        public void ResetAll()
        {
            n_field.ResetAll();
        }



        // 全部1にする
        public void SetAll()
        {
            n_field.SetAll();
        }


        public bool Get( int x, int y )
        {
            return n_field.Get( (y*n_Width)+x );
        }
        


        public void Set( int x, int y )
        {
            n_field.Set( (y*n_Width)+x );
        }
        


        public void Reset( int x, int y )
        {
            n_field.Reset( (y*n_Width)+x );
        }
        
        
        
        public bool Toggle( int x, int y )
        {
            return n_field.Toggle( (y*n_Width)+x );
        }
        


        public bool CopyFrom( BitField2D source )
        {
            // Compares both extents, so a 2x6 and a 3x4 grid are refused even though each holds 12
            // bits.
            if( n_Width!=source.n_Width || n_Height!=source.n_Height ) return false;
            n_field.CopyFrom( source.n_field );
            return true;
        }



        /// <summary>
        /// The whole-field operations hand off to BitField and work on the flat buffer, so every
        /// source needs at least this grid's word count.
        /// </summary>
        public void ResultOfNot( BitField2D src )
        {
            n_field.ResultOfNot( src.n_field );
        }


        public void ResultOfAnd( BitField2D src1, BitField2D src2 )
        {
            n_field.ResultOfAnd( src1.n_field, src2.n_field );
        }



        public void ResultOfOr( BitField2D src1, BitField2D src2 )
        {
            n_field.ResultOfOr( src1.n_field, src2.n_field );
        }



        public void ResultOfXor( BitField2D src1, BitField2D src2 )
        {
            n_field.ResultOfXor( src1.n_field, src2.n_field );
        }



        // src内容とこのオブジェクトのand
        // オブジェクトのoffset位置にsrcをマッピングし、
        // 場所が被ってる場所の論理積が結果となる
        public void ResultOfAnd( int offset_x, int offset_y, BitField2D src )
        {
            // Places src with its origin at (offset_x, offset_y) and clips it to this grid,
            // covering columns sx..ex-1 and rows sy..ey-1. Example: this 8x8, src 4x4, offset
            // (-2,6) gives sx=0, ex=2, sy=6, ey=8, with src columns starting at 2 and src rows at
            // 0. Cells outside the overlap keep their value, and with no overlap the loops do
            // nothing.
            int sx = Mathf.Max(0,offset_x);
            int ex = Mathf.Min(n_Width,offset_x+src.n_Width);
            int sy = Mathf.Max(0,offset_y);
            int ey = Mathf.Min(n_Height,offset_y+src.n_Height);
            int src_y = sy;
            // Row in src that matches row sy of this grid; it advances together with my.
            int st_src_y = src_y-offset_y;
            for( int my=sy; my<ey; my++ ){
                int src_x = sx;
                int st_src_x = src_x-offset_x;
                for( int mx=sx; mx<ex; mx++ ){
                    // With bool &=, this cell is cleared only where the matching src cell is
                    // false.
                    n_field[(my*n_Width)+mx] &= src.n_field[(st_src_y*src.n_Width)+st_src_x];
                    src_x++;
                    st_src_x++;
                }
                src_y++;
                st_src_y++;
            }
        }
        



        public void ResultOfOr( int offset_x, int offset_y, BitField2D src )
        {
            int sx = Mathf.Max(0,offset_x);
            int ex = Mathf.Min(n_Width,offset_x+src.n_Width);
            int sy = Mathf.Max(0,offset_y);
            int ey = Mathf.Min(n_Height,offset_y+src.n_Height);
            int src_y = sy;
            int st_src_y = src_y-offset_y;
            for( int my=sy; my<ey; my++ ){
                // Uses the same clipping as the offset ResultOfAnd. Here src_x is already the src
                // column, and it restarts at sx-offset_x on each row.
                int src_x = sx-offset_x;
                for( int mx=sx; mx<ex; mx++ ){
                    // Sets this cell wherever the src cell is set; cells already set stay set.
                    n_field[(my*n_Width)+mx] |= src.n_field[(st_src_y*src.n_Width)+src_x];
                    src_x++;
                }
                st_src_y++;
            }
        }
        
        // uint単位で処理を実行するので少し早い
        // offset_xが32の境界値から少しでも離れてないと無意味だが…
        public void ResultOfOr2( int offset_x, int offset_y, BitField2D src )
        {
            // Gives the same result as the offset ResultOfOr, but handles each row's overlap as a
            // whole. The span is read from both grids as one left-aligned uint, ORed, and written
            // back with SetBits. GetBits and SetBits join at most two adjacent words into one
            // uint, so each row's overlap has to fit in 32 bits.
            int sx = Mathf.Max(0,offset_x);
            int ex = Mathf.Min(n_Width,offset_x+src.n_Width);
            int aligned_w = ex-sx;
            // No horizontal overlap means nothing to do. Rows without vertical overlap are already
            // excluded by the loop bounds.
            if( aligned_w<=0 ) return;

            int sy = Mathf.Max(0,offset_y);
            int ey = Mathf.Min(n_Height,offset_y+src.n_Height);
            // Column range of the overlap in src coordinates. For example, offset_x=-3 with sx=0
            // and ex=5 gives src columns 3..7, ending at 8.
            int src_sx = sx-offset_x;
            int src_ex = ex-offset_x;
            int src_y = sy;
            int st_src_y = src_y-offset_y;
            for( int my=sy; my<ey; my++ ){
                // Both spans come back left-aligned, with zeros past the span length. The OR
                // therefore lines them up cell for cell, and SetBits writes back exactly ex-sx
                // cells.
                uint mask = GetBits( sx, ex, my ) | src.GetBits( src_sx, src_ex, st_src_y );
                SetBits( sx, ex, my, mask );
                src_y++;
                st_src_y++;
            }
        }



        public void ResultOfXor( int offset_x, int offset_y, BitField2D src )
        {
            // Uses the same clipping and src indexing as the offset ResultOfOr.
            int sx = Mathf.Max(0,offset_x);
            int ex = Mathf.Min(n_Width,offset_x+src.n_Width);
            int sy = Mathf.Max(0,offset_y);
            int ey = Mathf.Min(n_Height,offset_y+src.n_Height);
            int src_y = sy;
            int st_src_y = src_y-offset_y;
            for( int my=sy; my<ey; my++ ){
                int src_x = sx-offset_x;
                for( int mx=sx; mx<ex; mx++ ){
                    // XOR flips this cell wherever the src cell is set.
                    n_field[(my*n_Width)+mx] ^= src.n_field[(st_src_y*src.n_Width)+src_x];
                    src_x++;
                }
                st_src_y++;
            }
        }


        // 指定Ｙに対してサーチを行う
        // start_x,end_x,py => (判定開始Ｘ, 終了Ｘ＋１, 判定Y)
        // return => 範囲内で論理和が0になったＸ位置
        public int ScanHorizon2( int start_x, int end_x, int py )
        {
            // startからendの間で線を引く
            uint tmp = GetBits( start_x, end_x, py );

            // 線を引いた状態で0から0以外が出る境界線を調べる
            int cast = (int)tmp;
            // GetBits puts cell start_x in the top bit, so the leading-zero count from
            // CountLeadingZeroes is the number of clear cells before the first set one. Example:
            // start_x 4, end_x 10, cells 4 and 5 clear and cell 6 set gives 4+2=6. When the whole
            // span is clear, Mathf.Min caps the result at end_x.
            return Mathf.Min( start_x + cast.CountLeadingZeroes(), end_x );
        }
        
        
        
        // s と eの間の論理和をとって返す
        // この間に32bitをまたがる場合もoffset処理して返す
        // s,e => (開始位置番号, 終了位置番号＋１)
        private uint GetBits( int s, int e, int py )
        {
            // 1次元め
            int ssum = (py*n_Width) + s;
            // esum is the flat index of the last cell, e-1, so a span that ends exactly on a word
            // boundary stays in one word. smod is the top-based bit position of the first cell,
            // and emod is the number of bits below the last cell. smask keeps the bits from the
            // first cell downward, and emask keeps the bits from the last cell upward.
            int esum = ssum + e-s-1;  // -1で一応マタギに対応？…ｖ
            int sd32 = ssum >> BitField.BIT_DIVISOR;
            int ed32 = esum >> BitField.BIT_DIVISOR;    // 必要になったら足すからいいか
            int smod = ssum%BitField.BIT_COUNT;
            int emod = (int)BitField.BIT_REMAINER - esum%BitField.BIT_COUNT;
            uint smask = BitField.MAX_BUFFER>>smod;
            uint emask = BitField.MAX_BUFFER<<emod;
            // Here the span straddles two words. The tail of word sd32 is shifted to the top, and
            // the head of word ed32 is shifted right by 32-smod to follow it. Example: width 20,
            // py 1, s 10, e 16 gives ssum 30, esum 35, smod 30, smask 0x3 and emask 0xF0000000.
            // The two bits from word 0 land in bits 31-30, and the four bits from word 1 land in
            // bits 29-26.
            if( sd32!=ed32 ){
                uint st32 = (n_field.BitArray[sd32]&smask) << smod;
                uint en32 = (n_field.BitArray[ed32]&emask) >> (BitField.BIT_COUNT-smod);
                return st32 | en32;
            }else{
                // Single word: keep only the span bits and shift them to the top. Example: s 2, e
                // 5, py 0 gives mask 0x38000000, which shifted left by 2 becomes 0xE0000000.
                uint mask = smask & emask;
                return (n_field.BitArray[sd32]&mask) << smod;
            }
        }
        
        

        // s と eの間へ v を論理和する
        // この間に32bitをまたがる場合もoffset処理して返す
        // s,e => (開始位置番号, 終了位置番号＋１)
        private void SetBits( int s, int e, int py, uint v )
        {
            // 1次元め
            int ssum = (py*n_Width) + s;
            // Uses the same index and mask arithmetic as GetBits. v is expected left-aligned with
            // zeros past its first e-s bits, as GetBits returns it. Those bits replace the span
            // rather than being ORed into it.
            int esum = ssum + e-s-1;  // -1で一応マタギに対応？…ｖ
            int smod = ssum%BitField.BIT_COUNT;
            int emod = (int)BitField.BIT_REMAINER - esum%BitField.BIT_COUNT;
            uint smask = BitField.MAX_BUFFER>>smod;
            uint emask = BitField.MAX_BUFFER<<emod;
            int sd32 = ssum >> BitField.BIT_DIVISOR;
            int ed32 = esum >> BitField.BIT_DIVISOR;
            // Split case: the first 32-smod bits of v go into the low bits of word sd32, and the
            // rest go into the top of word ed32. Masking with ~smask and ~emask keeps every cell
            // outside the span.
            if( sd32!=ed32 ){
                uint st32 = v >> smod;
                uint en32 = v << (BitField.BIT_COUNT-smod);
                n_field.BitArray[sd32] = (n_field.BitArray[sd32] & ~smask) | st32;
                n_field.BitArray[ed32] = (n_field.BitArray[ed32] & ~emask) | en32;
            }else{
                // Single word: v is shifted down to the span's position, and the span bits are
                // cleared before v is ORed in.
                v >>= smod;
                uint mask = ~(smask & emask);
                n_field.BitArray[sd32] = (n_field.BitArray[sd32] & mask) | (v );
            }
        }
    }


}
