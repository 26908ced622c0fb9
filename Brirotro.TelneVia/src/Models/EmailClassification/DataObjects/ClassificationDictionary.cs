using System.Collections.Generic;

namespace Brirotro.TelneVia.Models.EmailClassification.DataObjects
{
    /// <summary>
    /// The classification selected per key (an inspector with its mail).
    /// </summary>
    public class ClassificationDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
