namespace System.Collections.Generic
{
    /// <summary>
    /// ForEach for any sequence (dictionaries, arrays), as List&lt;T&gt; has it.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
