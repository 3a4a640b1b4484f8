/*
 * Splits a sequence into consecutive batches of a fixed size and passes each one through a
 * selector, lazily. The public overloads are not iterators, so bad arguments throw at call time
 * instead of on first enumeration. BatchImpl then fills one array per batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.Framework
{
    public static class MoreEnumerableExtentions
    {
        public static IEnumerable<IEnumerable<TSource>> Batch<TSource>(this IEnumerable<TSource> source, int size)
        {
            return Batch(source, size, x => x);
        }

        public static IEnumerable<TResult> Batch<TSource, TResult>(
            this IEnumerable<TSource> source, int size,
            Func<IEnumerable<TSource>, TResult> resultSelector)
        {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            // Size must be 1 or more; zero or a negative size throws.
            if (size <= 0) {
                throw new ArgumentOutOfRangeException("size");
            }
            if (resultSelector == null) {
                throw new ArgumentNullException("resultSelector");
            }
            return BatchImpl(source, size, resultSelector);
        }

        static IEnumerable<TResult> BatchImpl<TSource, TResult>(
             this IEnumerable<TSource> source,
             int size,
             Func<IEnumerable<TSource>, TResult> resultSelector)
        {
            TSource[] bucket = null;
            var count = 0;

            foreach (var item in source) {
                if (bucket == null) {
                    // A new array is made for each batch, so batches already yielded are not
                    // overwritten by later items.
                    bucket = new TSource[size];
                }

                bucket[count++] = item;
                if (count != size) {
                    continue;
                }

                // A lazy view over this bucket; it stays valid because the next batch gets a fresh
                // array.
                yield return resultSelector(bucket.Select(x => x));

                bucket = null;
                count = 0;
            }

            // Return the last bucket with all remaining elements
            if (bucket != null && count > 0) {
                // Example: 7 items with size 3 give [0,1,2], [3,4,5] and then [6]. Take(count)
                // drops the two unused slots. An empty source yields nothing.
                yield return resultSelector(bucket.Take(count));
            }
        }
    }
}
