using System.Collections.Generic;

namespace SharedGenericComponents
{
    /// <summary>
    /// The dictionary that the device managers derive from.
    /// </summary>
    public class EventDictonary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
