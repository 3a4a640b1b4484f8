using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Collections.Generic
{

	/// <summary>
	/// Helper class for the <see cref="IList{T}"/> interface.
	/// </summary>
	public static class IListExtensions
	{
		/// <summary>
		/// Determines whether the list has no items.
		/// </summary>
		public static bool IsEmpty<T>(this IList<T> list)
		{
			return (list.Count == 0);
		}
		public static int RemoveWhere<T>(this ObservableCollection<T> collection, Func<T, bool> condition)
		{
			// Matches are copied first so the collection is not changed while being enumerated;
			// each removal raises its own change notification.
			List<T> itemsToRemove = collection.Where(condition).ToList();

			foreach (T itemToRemove in itemsToRemove) {
				collection.Remove(itemToRemove);
			}

			return itemsToRemove.Count;
		}
	}
}
