/*
 * Takes a snapshot of every Texture object Unity reports as loaded, keyed by native texture ID.
 * For each texture it records the ID, name, dimensions, runtime memory size and, for Texture2D
 * only, the format. Dump logs the snapshot sorted by size. Diff compares two snapshots by key and
 * logs count and size differences plus the entries present on only one side.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

using UnityEngine;

namespace Melvezo {
	/// <summary>
	/// Texture(Image) 사용량 체크 인스턴스 객체 
	/// </summary>
	public class TextureUsage {
		public class Item {
			public int TextureID;
			public string TextureName;
			public int Width;
			public int Height;
			public int Size;
			/// <summary>
			/// Size in mebibytes; for example, 4194304 bytes gives 4.0.
			/// </summary>
			public float SizeMB;
			public string Format;

			public Item() {
			}

			public string Dump() {
				return string.Format( "{0} / {1} / {2} / {3} / {4} / {5:F2}", 
					TextureID, 
					TextureName, 
					Width,
					Height,
					Format,
					SizeMB
				);
			}
		}
		
		public int TotalSize;
		public Dictionary< int, Item > DictionaryTextureUsage = new Dictionary<int, Item>();

		public TextureUsage() {
			var list = Resources.FindObjectsOfTypeAll<Texture>();
			
			// Colliding IDs are replaced by synthetic negative keys -1, -2, and so on, in
			// enumeration order. These keys depend on snapshot order, so Diff may pair different
			// textures under the same negative key.
			int idGenerator = -1;
			for( int i=0; list.Length > i; ++i )  {
				var item = new TextureUsage.Item();
				var texture = list[ i ];

				item.TextureID = texture.GetNativeTextureID();
				item.TextureName = texture.name;
				item.Width = texture.width;
				item.Height = texture.height;
				item.Size = Profiler.GetRuntimeMemorySize( texture ); //Bytes
				item.SizeMB = item.Size / 1024f / 1024f;
				
				var textureCasted2D = texture as Texture2D;
				if( null != textureCasted2D ) {
					// Other texture types leave Format null, which string.Format prints as an
					// empty field in Dump.
					item.Format = textureCasted2D.format.ToString();
				}
				TotalSize += item.Size;
				// 플레이어 빌드 에서는 id 충돌이 발생
				if( false == DictionaryTextureUsage.AddIfNotExist( item.TextureID, item )) {
					item.TextureID = idGenerator--;
					if ( !DictionaryTextureUsage.AddIfNotExist( item.TextureID, item ) ) {
						Debug.LogError( "TextureUsage.TextureUsage(): " + item.TextureID );
					}
				}
			}
		}

		public void Dump() {
			var list = DictionaryTextureUsage.Values.ToList();
			// Largest textures come first, and the header prints TotalSize in MB next to the
			// count.
			list.Sort( ( a, b ) => b.Size - a.Size );

			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.AppendLine( string.Format( "Count: {0} / Size: {1:F2}", list.Count, TotalSize/1024f/1024f ) );
			for( int i=0; list.Count > i; ++i ) {
				stringBuilder.AppendLine( list[i].Dump() );
			}
			
			Debug.Log( stringBuilder.ToString() );
		}

		public void Diff( TextureUsage rhs ) {
			var stringBuilder = new System.Text.StringBuilder();

			// Differences are this snapshot minus rhs, so a positive count or size means this
			// snapshot has more.
			int lhsCount = DictionaryTextureUsage.Count;
			int rhsCount = rhs.DictionaryTextureUsage.Count;
			stringBuilder.AppendLine( "Count: " + lhsCount 
				+ " / " + rhsCount 
				+ " / " + ( lhsCount - rhsCount ) 
			);

			float lhsSizeMB = TotalSize / 1024f/1024f;
			float rhsSizeMB = rhs.TotalSize / 1024f/1024f;
			stringBuilder.AppendLine( string.Format( "Size: {0:F2} / {1:F2} / {2:F3}"
				, lhsSizeMB
				, rhsSizeMB
				, lhsSizeMB - rhsSizeMB
			));

			stringBuilder.AppendLine( "LHS: " );
			foreach( var it in DictionaryTextureUsage ) {
				// A key that GetOrDefault finds missing from rhs marks a texture that exists only
				// in this snapshot; the second loop does the reverse.
				var item = rhs.DictionaryTextureUsage.GetOrDefault( it.Key );
				if( null == item ) {
					var enumItem = it.Value;
					stringBuilder.AppendLine( enumItem.Dump() );
				}
			}
			stringBuilder.AppendLine( "RHS: " );
			foreach( var it in rhs.DictionaryTextureUsage ) {
				var item = DictionaryTextureUsage.GetOrDefault( it.Key );
				if( null == item ) {
					var enumItem = it.Value;
					stringBuilder.AppendLine( enumItem.Dump() );
				}
			}
			
			Debug.Log( stringBuilder.ToString() );
		}
	}
}
