/*
 * Keeps the most recent lines in a fixed-size ring. Append fills slots 0..Capacity-1 in order;
 * once the ring is full it overwrites the oldest slot and moves n_Cursor past it. Every read maps
 * a logical position, where 0 is the oldest kept line, to slot (n_Cursor+position) % Capacity.
 * Resize rebuilds the ring in logical order starting from slot 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{

    // ---------------------------------------------------------------------------
    // Lines
    // ---------------------------------------------------------------------------
    public class Lines<T>
    {
        public const int DEFAULT_CAPACITY = 1000;
    
        public int Capacity{
            get{ return n_Capacity; }
            private set{ n_Capacity = value; }
        }


        // 現在有効な行数
        public int EnableCount{
            get{ return n_LineCount; }
            private set{ n_LineCount = value; }
        }
        
        // 溢れているか？
        public bool IsOverflow{
            // True once Capacity lines are held; from then on each append drops the oldest line.
            get{ return EnableCount==Capacity; }
        }


        // 全有効行を走査する列挙子
        public System.Collections.Generic.IEnumerable<T> AllLines
        {
            get{
                for( int i=0; i<n_LineCount; i++ ){
                    // Yields the lines from oldest to newest.
                    yield return n_Lines[ (n_Cursor+i) % Capacity ];
                }
            }
        }	    

		// メンバ
        private int n_Capacity;     // 格納可能行数
		private List<T> n_Lines;    // 行データコレクション
		private int n_Cursor;	    // 有効な行のうちでトップとなる行の場所
        private int n_LineCount;    // 有効な行数
		
        public Lines( int capacity )
        {
            // A zero or negative capacity is logged and replaced by DEFAULT_CAPACITY (1000).
            if( capacity<=0 ){
                Debug.LogError( "Lines.Lines(): Capacity shoud be >= 0: "+capacity );
                capacity = DEFAULT_CAPACITY;
            }
            this.Capacity = capacity;
            
            n_Lines = new List<T>( this.Capacity );
            // Append and the indexers assign by index, so the list needs Capacity entries in place
            // from the start.
            n_Lines.Fill( Capacity, default(T) );
        }



        // 行を入力する
        public void Append( T line )
        {
            // Example, capacity 3: after a, b, c the slots are [a,b,c] with cursor 0. Appending d
            // overwrites slot 0 and moves the cursor to 1, so the logical order reads b, c, d.
            if( n_LineCount<Capacity ){
                // 満杯になる前…
                n_Lines[n_LineCount] = line;
                n_LineCount++;
            }else{
                // 満杯になったら先頭データを上書きしてカーソル移動
                n_Lines[n_Cursor] = line;
                n_Cursor = (n_Cursor+1) % Capacity;
            }
        }



        // 全行消去する
        public void Clear()
        {
            // Restores Capacity default entries so that later writes by index keep working.
            n_Lines.Clear();
            n_Lines.Fill( Capacity, default(T) );
            n_LineCount = 0;
            n_Cursor = 0;
        }



        // 指定の行が入ってきた順で何番目かを取得する
        public T GetLine( int no )
        {
            // 本当の先頭さんは(最終行カーソル-行数)の場所に存在する
            // 違う場所が先頭になる場合はCapacityの分だけ足すでOK
            return n_Lines[ (n_Cursor+no) % Capacity ];
        }



        // 取得は最終行から何行前かを指定して行う
        // -1とか指定したら死ぬよ
        // GetLatestLine( 0 ) ←最終行
        // GetLatestLine( 1 ) ←最終行の一つ前
        public T GetLatestLine( int no )
        {
            // no 0 is the newest line. With 3 lines held, GetLatestLine(0) reads logical position
            // 2.
            return GetLine(n_LineCount-1-no);
        }
        
        

        // 行数を変更する
        public void Resize( int newCapacity )
        {
            if( newCapacity==Capacity ) return;

            // データの入れ物を作り直す
            List<T> resized = new List<T>(newCapacity);
            resized.Fill( newCapacity, default(T) );
            // Copies lines in logical order starting from the oldest, so shrinking keeps the
            // oldest newCapacity lines.
            int resizedEnableLineCount = Math.Min( n_LineCount, newCapacity );
            for( int i=0; i<resizedEnableLineCount; i++ ){
                resized[i] = GetLine(i);
            }
            
            // いろいろ引き継ぎ・更新する
            n_Lines = resized;
            Capacity = newCapacity;
            n_LineCount = resizedEnableLineCount;
            // The copied lines start at slot 0, so the cursor restarts there.
            n_Cursor = 0;
        }
        
        // resizeしたときに消える行、みたいなのを探して返す
        // なければ null
        public T FindNextLineToRemove()
        {
            // 埋まってないならない
            if( n_LineCount<Capacity ) return default(T);
            
            // 先頭を返す
            return n_Lines[n_Cursor];
        }



        // インデクサ
		public T  this[int index] {
			// Uses the same logical-to-slot mapping as GetLine.
			get{ return n_Lines[ (n_Cursor+index) % Capacity ]; }
            set{ n_Lines[ (n_Cursor+index) % Capacity ] = value; }
		}
    }






}
