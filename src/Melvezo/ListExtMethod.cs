using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
public static class ListExtMethod
{
	public static bool IsEmpty<T>( this List<T> _lhs ) { return _lhs.Count == 0 ; }
	/// <summary>
	/// Throws on an empty list, as RemoveLast does.
	/// </summary>
	public static T LastElement<T>( this List<T> _lhs ) { return _lhs[_lhs.Count - 1] ; }

	public static T RemoveLast<T>( this List<T> _lhs )
	{
		var last = _lhs[_lhs.Count - 1];
		_lhs.RemoveAt( _lhs.Count - 1 );
		return last;
	}

	/// <summary>
	/// 리스트 내 특정 위치의 원소를 삭제
	/// 리스트의 마지막 원소를 삭제되는 원소 자리에 복사 후,
	/// 마지막 원소를 제거.
	/// </summary>
	public static void SwitchingRemoveAt<T>( this List<T> _lhs, int _index )
	{
		if ( _index < _lhs.Count )
		{
			_lhs[_index] = _lhs[_lhs.Count-1];
			_lhs.RemoveAt( _lhs.Count - 1 );
		}
	}

	/// <summary>
	/// 리스트 내 특정 원소를 삭제
	/// 리스트의 마지막 원소를 삭제되는 원소 자리에 복사 후,
	/// 마지막 원소를 제거.
	/// </summary>
	public static void SwitchingRemove<T>( this List<T> _lhs, T _element )
	{
		int idx = _lhs.IndexOf( _element );
		if ( idx >= 0 )
		{
			_lhs[idx] = _lhs[_lhs.Count-1];
			_lhs.RemoveAt( _lhs.Count - 1 );
		}
	}

	public static void Replace<T>( this List<T> _lhs, T _target, T _new )
	{
		for ( int i = 0; i < _lhs.Count; ++i )
		{
			// Replaces every match, not just the first. A null element throws.
			if ( _lhs[i].Equals( _target ) )
				_lhs[i] = _new;
		}
	}

	/// <summary>
	/// 리스트를 specimen의 객체로 지정된 크기만큼 채운다.
	/// </summary>
	/// <param name="_size">채워지는 크기</param>
	public static void Fill<T>( this List<T> _lhs, int _size, T _specimen )
	{
	    // Every slot holds the same specimen, so for a reference type all slots share one object.
	    for ( int i = 0; i < _size; i++ )
	    {
	        _lhs.Add( _specimen );
	    }
	}

	/// <summary>
	/// 리스트를 해당 타입의 기본 객체로 지정된 크기만큼 채운다.
	/// </summary>
	public static void Fill<T>( this List<T> _lhs, int _size)
	{
	    for ( int i = 0; i < _size; i++ )
	    {
	        _lhs.Add( default(T) );
	    }
	}

	public static bool AddIfNotExist<T>( this List< T > _lhs, T _item )
	{
		if ( _lhs.IndexOf( _item ) == -1 )
		{
			_lhs.Add( _item );
			return true;
		}
		else
		{
			return false;
		}
	}

	public static int InsertOrAdd<T>( this List<T> _lhs, T _item, System.Predicate<T> _match )
	{
		// The item goes before the first match, or at the end when nothing matches. Returns where
		// it ended up.
		int idx = _lhs.FindIndex( _match );
		if ( idx != -1 )
		{
			_lhs.Insert( idx, _item );
			return idx;
		}
		else
		{
			_lhs.Add( _item );
			return _lhs.Count - 1;
		}
	}

	public static int InsertOrAdd<T>( this List<T> _lhs, int _indexOrNegative, T _item )
	{
		if ( _indexOrNegative < 0 )
		{
			_lhs.Add( _item );
			return _lhs.Count - 1;
		}
		else
		{
			_lhs.Insert( _indexOrNegative, _item );
			return _indexOrNegative;
		}
	}

	/// <summary>
	/// Removes only the first element that matches.
	/// </summary>
	public static bool Remove<T>( this List<T> _lhs, System.Predicate<T> _match )
	{
		int idx = _lhs.FindIndex( _match );
		if ( idx != -1 )
		{
			_lhs.RemoveAt( idx );
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// 리스트 크기를 지정된 크기로 맞춘다.
	/// 부족하면 기본 객체로 채우고, 넘치면 뒤에서부터 제거한다.
	/// </summary>
	/// <param name="_size">맞춰질 리스트 크기</param>
	/// <returns>증감된 변량</returns>
	public static int Crop<T>( this List<T> _lhs, int _size)
	{
		// Grows or shrinks the list to the given size. For example, size 2 with 5 items returns -3
		// and removes the last three.
		int delta = _size - _lhs.Count;

	    for ( int i = 0; i < delta; i++ )
	    {
	        _lhs.Add( default(T) );
	    }

		for ( int i = 0; i > delta; --i )
		{
			_lhs.RemoveAt( _lhs.Count - 1 );
		}

		return delta ;
	}
}

}
