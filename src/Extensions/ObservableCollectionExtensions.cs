/*
 * Appends each value with a separate Add call, so the collection raises one change notification
 * per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ScuolaMobile.Extensions;

public static class ObservableCollectionExtensions
{
    public static void AddRange<T>(this ObservableCollection<T> input, IEnumerable<T> values)
    {
        foreach (var value in values)
        {
            input.Add(value);
        }
    }
}
