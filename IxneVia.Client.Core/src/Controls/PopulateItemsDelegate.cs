/*
 * Delegate that produces items from a query string and a source list.
 */
using System.Collections;

namespace IxneVia.Client.Core.Controls
{
    public delegate IEnumerable PopulateItemsDelegate(string i_Query, IList i_SourceList);
}
