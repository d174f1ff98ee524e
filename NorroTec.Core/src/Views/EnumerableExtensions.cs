/*
 * Turns any IEnumerable into an IReadOnlyList<object> with the cheapest option that works. Lists
 * are wrapped in read-only views, so later changes to the source show through. Only sequences that
 * are not lists are copied into an array snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace NorroTec.Core.Views
{
	static class EnumerableExtensions
	{
		/// <summary>
		/// Read-only view over a non-generic IList, which forwards index and count to it.
		/// </summary>
		class ListAsReadOnlyList : IReadOnlyList<object>
		{
			IList _list;
			
			internal ListAsReadOnlyList(IList list)
			{
				_list = list;
			}
			
			public object this[int index] => _list[index];
			
			public int Count => _list.Count;

			public IEnumerator<object> GetEnumerator()
			{
				return _list.Cast<object>().GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// Read-only view over an IList&lt;T&gt;; for value-type T, each indexer access boxes the
		/// element.
		/// </summary>
		class GenericListAsReadOnlyList<T> : IReadOnlyList<object>
		{
			IList<T> _list;
			
			/// <summary>
			/// Public so Activator.CreateInstance can find it when the wrapper type is built by
			/// reflection.
			/// </summary>
			public GenericListAsReadOnlyList(IList<T> list)
			{
				_list = list;
			}
			
			public object this[int index] => _list[index];
			
			public int Count => _list.Count;

			public IEnumerator<object> GetEnumerator()
			{
				return _list.Cast<object>().GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		static internal IReadOnlyList<object> ToReadOnlyList(this IEnumerable enumerable)
		{
			var asReadOnlyList = enumerable as IReadOnlyList<object>;
			// Covariance makes this match lists of reference types, e.g. a List<string> is
			// returned as is.
			if (asReadOnlyList != null)
				return asReadOnlyList;
				
			var asList = enumerable as IList;
			// Catches List<int> and arrays, which implement non-generic IList.
			if (asList != null)
				return new ListAsReadOnlyList(asList);
				
			var asGenericList = enumerable as IList<object>;
			if (asGenericList != null)
				return new GenericListAsReadOnlyList<object>(asGenericList);

			// Reaches IList<T> types that implement neither of the above. The Name check runs
			// first because GetGenericTypeDefinition throws on non-generic interfaces such as
			// IList.
			var asAnyGenericList = enumerable
				.GetType()
				.GetTypeInfo()
				.ImplementedInterfaces
				.Where(iface => iface.Name == typeof(IList<>).Name && iface.GetGenericTypeDefinition() == typeof(IList<>))
				.Select(iface => new { type = iface, wrapped = typeof(GenericListAsReadOnlyList<>).MakeGenericType(iface.GenericTypeArguments[0]) })
				.Select(b => Activator.CreateInstance(b.wrapped, enumerable))
				.FirstOrDefault() as IReadOnlyList<object>;
			if (asAnyGenericList != null)
				return asAnyGenericList;
				
			// Fallback for plain sequences, which are enumerated once into a new array.
			return enumerable.Cast<object>().ToArray();
		}
	}
}
