/*
 * Provides a List<T> viewed as a width-by-height grid, plus two coordinate structs, PointF and
 * PointI, used for its sizes and positions. List2D stores cell (x,y) at flat index y*width+x.
 * SetSize rebuilds the whole list whenever the extents change, filling it with new T() or with
 * values from a caller hook. The 2D indexers, flips and ForEach2D all depend on Count matching
 * width*height. The point structs provide componentwise arithmetic, value equality and clamping,
 * and PointI adds neighbour offsets where Up lowers y and Down raises it.
 */
using UnityEngine;
using System.Collections.Generic;



namespace Melvezo
{
	/// <summary>
	/// Requires a public parameterless T constructor, because SetSize fills new cells with new T().
	/// </summary>
	public class List2D<T> : List<T> where T : new()
	{
        /// <summary>
        /// Stays zero until SetSize runs; the constructors that take no extents leave it at zero.
        /// </summary>
        private int width;
        private int height;

        // 横要素数
        public int Width
        {
            get{ return width; }
            // Changing one extent goes through SetSize, which discards every current element when
            // the size differs.
            set{ SetSize( value, height ); }
        }

        // 縦要素数
        public int Height
        {
            get{ return height; }
            set{ SetSize( width, value ); }
        }
        
        // 縦横
        public PointI Size
        {
            get{ return new PointI( width, height ); }
        }

        /// <summary>
        /// Hook that SetSize calls once per cell, row by row, to create that cell's value.
        /// </summary>
        public delegate T CreationFunction(int x, int y);
        public delegate void Enumerate2D( int x, int y );



		public List2D() :
            base()
		{
		}



		public List2D( int capacity ) :
            base( capacity )
		{
		}



		public List2D( IEnumerable<T> collection  ) :
            base( collection )
		{
		}



		/// <summary>
		/// Reserves capacity first, then SetSize adds the width*height elements. When width and
		/// height are both 0, SetSize returns early and the list stays empty.
		/// </summary>
		public List2D( int width, int height ) :
            base( width*height )
		{
            SetSize( width, height );
		}



		public List2D( PointI size ) :
            base( size.x*size.y )
		{
            SetSize( size.x, size.y );
		}



		/// <summary>
		/// List&lt;T&gt;(IEnumerable) copies the elements, so class-type elements end up as
		/// references shared by both grids; the extents are copied unchanged.
		/// </summary>
		public List2D( List2D<T> source ) :
            base( source )
		{
            this.width = source.width;
            this.height = source.height;
		}
        


        // サイズを変更する
        public void SetSize( int width, int height )
        {
            // Same extents: returns early and keeps the current contents.
            if( this.width==width && this.height==height ) return;
            this.width  = width;
            this.height = height;
            Clear();
            for( int i=0; i<width*height; i++ ){
                // Each cell gets its own new T() instance.
                Add( new T() );
            }
        }

        // サイズを変更する(hookで作る)
        public void SetSize( int width, int height, CreationFunction hook )
        {
            // Has the same early return as the other overload, so the hook is not called when the
            // size is unchanged.
            if( this.width==width && this.height==height ) return;
            this.width  = width;
            this.height = height;
            Clear();
            for( int y=0; y<height; y++ ){
                for( int x=0; x<width; x++ ){
                    // Adding cells in y-then-x order puts hook(x,y) at index y*width+x.
                    Add( hook(x,y) );
                }
            }
        }



        // 縦横値を指定する
        public void SetSize( PointI size )
        {
            SetSize( size.x, size.y );
        }
        
        
        
        /// <summary>
        /// Assigns the same element to every slot; for a class T, every cell then refers to one
        /// instance.
        /// </summary>
        public void Fill( T element )
        {
            for( int i=0; i<Count; i++ ){
                this[i] = element;
            }
        }
        
        
        

        // 座標位置をインデックス値に変換する
        public int ToIndex( int x, int y )
        {
            // Example: with width 5, (2,3) maps to 17.
            return y*Width+x;
        }


        // 座標位置をインデックス値に変換する
        public int ToIndex( PointI pos )
        {
            return pos.y*Width+pos.x;
        }

        
        // 左右反転
        public void FlipX()
        {
            // Swaps column x with column width-1-x across the left half. With an odd width the
            // middle column stays put; for width 5 the pairs are 0-4 and 1-3, and column 2 is
            // untouched.
            int halfw = width/2;
            for( int y=0; y<height; y++ ){
                for( int x=0; x<halfw; x++ ){
                    int nx = width-1-x;
                    T tmp             = this[x,y];
                    this[x,y] = this[nx,y];
                    this[nx,y]= tmp;
                }
            }
        }
        
        
        
        // 上下反転
        public void FlipY()
        {
            // Same scheme applied to rows: row y swaps with row height-1-y, and with an odd height
            // the middle row stays.
            int halfh = height/2;
            for( int y=0; y<halfh; y++ ){
                int ny = height-1-y;
                for( int x=0; x<width; x++ ){
                    T tmp             = this[x,y];
                    this[x,y] = this[x,ny];
                    this[x,ny]= tmp;
                }
            }
        }
        
        
        
        // 2重ループ中ユーザーに処理させる
        public void ForEach2D( Enumerate2D function )
        {
            // Calls function row by row with x varying fastest, which matches the storage order.
            for( int y=0; y<Height; y++ ){
                for( int x=0; x<Width; x++ ){
                    function(x,y);
                }
            }
        }



        // 座標を指定して値を設定する
        public T this[int x, int y] {
            // Maps to flat index y*width+x on the base list using the stored width.
            get{ return base[ y*width+x ]; }
            set{ base[ y*width+x ] = value; }
        }
        
        

        // 座標を指定して値を設定する
        public T this[PointI pos] {
            get{ return base[ pos.y*width+pos.x ]; }
            set{ base[ pos.y*width+pos.x ] = value; }
        }
    }



    // ---------------------------------------------------------------------------
    // 汎用座標系クラス
    // ---------------------------------------------------------------------------
	public struct PointF
	{
        /// <summary>
        /// Never assigned here, so it holds the default value (0,0).
        /// </summary>
        public static PointF zero;
        
        public float x;
        public float y;

        // float座標値
		public PointF( float x, float y )
		{
			this.x = x;
			this.y = y;
		}


		public PointF( PointF source )
		{
			this.x = source.x;
			this.y = source.y;
		}
		

        public float X
        {
            get{ return x; }
            set{ x = value; }
        }
        

        public float Y
        {
            get{ return y; }
            set{ y = value; }
        }
        
        

        // 範囲内制限
        public void Clamp( PointF min, PointF max )
        {
            // Clamps each axis separately. Because this is a struct method it changes only the
            // copy it is called on, so calling it on a value returned by a property has no lasting
            // effect.
            X = NumberH.Clamp( min.X, X, max.X );
            Y = NumberH.Clamp( min.Y, Y, max.Y );
        }


        // 範囲内制限
        public void Clamp( RectF rect )
        {
            // left/right bound X, and up/down bound Y.
            X = NumberH.Clamp( rect.left, X, rect.right );
            Y = NumberH.Clamp( rect.up, Y, rect.down );
        }
        
        // 値が一緒かを判定する
        public bool IsSame( PointF rhs )
		{
			return x==rhs.x && y==rhs.y;
		}
        

        // 各種演算子オーバーロード
        public override bool Equals( object rhs )
        {
            // Unboxes rhs as a PointF, so a null or another type makes the cast throw rather than
            // return false.
            return this == (PointF)rhs;
        }



        public bool Equals( PointF rhs )
        {
            return this == rhs;
        }



        public override int GetHashCode()
        {
            return base.GetHashCode();
        }



        public static PointF operator - (PointF pos)
		{
			return new PointF( -pos.x, -pos.y );
		}



        public static PointF operator + (PointF lhs, PointF rhs)
		{
			return new PointF( lhs.x+rhs.x, lhs.y+rhs.y );
		}



        public static PointF operator - (PointF lhs, PointF rhs)
		{
			return new PointF( lhs.x-rhs.x, lhs.y-rhs.y );
		}
        

		/// <summary>
		/// Componentwise product, not a dot product: (2,3)*(4,5) = (8,15).
		/// </summary>
		public static PointF operator * (PointF lhs, PointF rhs)
		{
			return new PointF( lhs.x*rhs.x, lhs.y*rhs.y );
		}
        


		public static PointF operator / (PointF lhs, PointF rhs)
		{
			// Componentwise division; a zero component in rhs gives infinity or NaN under float
			// rules.
			return new PointF( lhs.x/rhs.x, lhs.y/rhs.y );
		}

        
        
		public static PointF operator * (PointF lhs, float rhs)
		{
			return new PointF( lhs.x*rhs, lhs.y*rhs );
		}



		public static PointF operator * (float lhs, PointF rhs)
		{
			return new PointF( rhs.x*lhs, rhs.y*lhs );
		}



		public static PointF operator / (PointF lhs, float rhs)
		{
			return new PointF( lhs.x/rhs, lhs.y/rhs );
		}



		public static bool operator == (PointF lhs, PointF rhs)
		{
			return lhs.x==rhs.x && lhs.y==rhs.y;
		}



		public static bool operator != (PointF lhs, PointF rhs)
		{
			return lhs.x!=rhs.x || lhs.y!=rhs.y;
		}
	}



    // ---------------------------------------------------------------------------
    // 汎用座標系クラス
    // ---------------------------------------------------------------------------
	public struct PointI
	{
        /// <summary>
        /// Never assigned here, so it holds the default value (0,0).
        /// </summary>
        public static PointI zero;
        public int x;
        public int y;


        // int座標値
		public PointI( int x, int y )
		{
			this.x = x;
			this.y = y;
		}

        

		public PointI( PointI source )
		{
			this.x = source.x;
			this.y = source.y;
		}

        

        public int X
        {
            get{ return x; }
            set{ x = value; }
        }



        public int Y
        {
            get{ return y; }
            set{ y = value; }
        }

        

        /// <summary>
        /// Neighbour offsets: Left and Right change x by one, Up lowers y and Down raises it, and
        /// the diagonals combine both.
        /// </summary>
        public PointI Left
        {
            get{ return new PointI( x-1, y ); }
        }


        public PointI Up
        {
            get{ return new PointI( x,   y-1 ); }
        }



        public PointI Right
        {
            get{ return new PointI( x+1, y ); }
        }


        public PointI Down
        {
            get{ return new PointI( x, y+1 ); }
        }

        

        public PointI LeftUp
        {
            get{ return new PointI( x-1, y-1 ); }
        }

        

        public PointI RightUp
        {
            get{ return new PointI( x+1, y-1 ); }
        }



        public PointI LeftDown
        {
            get{ return new PointI( x-1, y+1 ); }
        }


        public PointI RightDown
        {
            get{ return new PointI( x+1, y+1 ); }
        }

        

        // 範囲内制限
        public void Clamp( PointI min, PointI max )
        {
            // Clamps x and y separately into [min, max] per axis, changing this copy only.
            this.x = NumberH.Clamp( min.x, x, max.x );
            this.y = NumberH.Clamp( min.y, y, max.y );
        }
        

        
        // 範囲内制限
        public void Clamp( RectI rect )
        {
            // left/right bound x, and up/down bound y.
            this.x = NumberH.Clamp( rect.left, x, rect.right );
            this.y = NumberH.Clamp( rect.up  , y, rect.down );
        }
        

        // 値が一緒かを判定する
        public bool IsSame( PointI rhs )
		{
			return x==rhs.x && y==rhs.y;
		}
        

        // 各種演算子オーバーロード
        public override bool Equals( object rhs )
        {
            // Unboxes rhs as a PointI, so a null or another type makes the cast throw.
            return this == (PointI)rhs;
        }



        public bool Equals( PointI rhs )
        {
            return this == rhs;
        }



        public override int GetHashCode()
        {
            return base.GetHashCode();
        }



        public static PointI operator - (PointI pos)
		{
			return new PointI( -pos.x, -pos.y );
		}


        public static PointI operator + (PointI lhs, PointI rhs)
		{
			return new PointI( lhs.x+rhs.x, lhs.y+rhs.y );
		}



        public static PointI operator - (PointI lhs, PointI rhs)
		{
			return new PointI( lhs.x-rhs.x, lhs.y-rhs.y );
		}


		public static PointI operator * (PointI lhs, PointI rhs)
		{
			// Componentwise product: (2,3)*(4,5) = (8,15).
			return new PointI( lhs.x*rhs.x, lhs.y*rhs.y );
		}


        
		public static PointI operator / (PointI lhs, PointI rhs)
		{
			// Integer division truncates toward zero per component, so (7,-7)/(2,2) = (3,-3); a
			// zero component throws DivideByZeroException.
			return new PointI( lhs.x/rhs.x, lhs.y/rhs.y );
		}

        

		public static PointI operator * (PointI lhs, int rhs)
		{
			return new PointI( lhs.x*rhs, lhs.y*rhs );
		}


		public static PointI operator * (int lhs, PointI rhs)
		{
			return new PointI( rhs.x*lhs, rhs.y*lhs );
		}


		public static PointI operator / (PointI lhs, int rhs)
		{
			// Truncates each component toward zero; an rhs of 0 throws DivideByZeroException.
			return new PointI( lhs.x/rhs, lhs.y/rhs );
		}



		public static bool operator == (PointI lhs, PointI rhs)
		{
			return lhs.x==rhs.x && lhs.y==rhs.y;
		}

        

		public static bool operator != (PointI lhs, PointI rhs)
		{
			return lhs.x!=rhs.x || lhs.y!=rhs.y;
		}
	}


}
