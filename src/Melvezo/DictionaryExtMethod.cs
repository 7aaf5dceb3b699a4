/*
 * Extension helpers on Dictionary for lookup with a fallback, conditional insert or overwrite,
 * moving a value to a new key, and building a readable text dump of every entry.
 */
using System.Collections.Generic;
using System.Text;

namespace Melvezo
{
public static class DictionaryExtMethod
{
    public static TValue GetOrDefault<TKey, TValue>( this Dictionary<TKey, TValue> _lhs, TKey _key )
    {
        TValue value;
        // TryGetValue sets value to default(TValue) on a miss, so a missing key yields null for
        // reference types or zero for numbers.
        _lhs.TryGetValue( _key, out value );
        return value ;
    }

	public static TValue GetOrDefault<TKey, TValue> ( this Dictionary<TKey,TValue> _lhs, TKey _key, TValue _default )
	{
		TValue value;
		if ( _lhs.TryGetValue( _key, out value ) )
		{
			return value;
		}
		return _default;
	}

	public static bool AddIfNotExist<TKey,TValue> ( this Dictionary<TKey,TValue> _lhs, TKey _key, TValue _value )
	{
		if ( !_lhs.ContainsKey( _key ) )
		{
			_lhs.Add( _key, _value );
			return true;
		}
		return false;
	}

	// 추가 했으면 true, 바꾸었으면 false.
	public static bool AddOrUpdate<TKey,TValue> ( this Dictionary<TKey,TValue> _lhs, TKey _key, TValue _value )
	{
		if ( _lhs.ContainsKey( _key ) )
		{
			_lhs[_key] = _value;
			return false;
		}
		else
		{
			_lhs.Add( _key, _value );
			return true;
		}
	}

	// 레이블을 바꾸면 true, 아니면 false 리턴.
	public static bool Rename<TKey,TValue>( this Dictionary<TKey,TValue> _lhs, TKey _oldKey, TKey _newKey )
	{
		TValue value ;
		if ( ! _lhs.TryGetValue( _oldKey, out value ) )
			return false;

		// Renaming a key to itself also returns false, because the old key is still present at
		// this check.
		if ( _lhs.ContainsKey( _newKey ) )
			return false;

		_lhs.Remove( _oldKey );
		_lhs.Add( _newKey, value );
		return true;
	}

	public static string Dump<TKey,TValue> (	this Dictionary<TKey,TValue> _lhs )
	{
		StringBuilder builder = new StringBuilder();
		// The header shows the generic type names and the entry count, for example
		// "Dictionary<String, Int32> : 2".
		builder.AppendLine( "Dictionary<" + typeof( TKey ).Name + ", " + typeof( TValue ).Name + "> : " + _lhs.Count );
		foreach ( var kPair in _lhs )
		{
			builder.Append( ' ' );
			// A null value is written as "null".
			builder.Append( kPair.Key.ToString() );
			builder.Append( " / " );
			builder.AppendLine( kPair.Value != null ? kPair.Value.ToString() : "null" );
		}
		return builder.ToString();
	}
}
}
