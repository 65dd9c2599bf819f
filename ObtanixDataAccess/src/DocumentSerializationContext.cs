using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Travels in StreamingContext.Context while a document (a tool, a settings file) is read or
    /// written: the file format version, objects lent to the parts being read (the owning
    /// parameter document is lent under the key "IParameterDocument"), and a signal once the whole
    /// document is read, for parts that need other parts.
    /// </summary>
    public class DocumentSerializationContext
    {
        private readonly Dictionary<Tuple<object, string>, object> _temporaries = new Dictionary<Tuple<object, string>, object>();

        public DocumentSerializationContext(int version)
        {
            Version = version;
        }

        public int Version { get; private set; }

        /// <summary>
        /// Raised once by FinishDeserialization; the handlers are dropped afterwards.
        /// </summary>
        public event Action<DocumentSerializationContext> DeserializationFinished;

        /// <summary>
        /// Lends value under the key, for the owner's parts or, with a null owner, for any part.
        /// </summary>
        public void StoreTemporary(object owner, string key, object value)
        {
            _temporaries[Tuple.Create(owner, key)] = value;
        }

        /// <summary>
        /// The value lent under the key, or null.
        /// </summary>
        public object RetrieveTemporary(object owner, string key)
        {
            object value;
            return _temporaries.TryGetValue(Tuple.Create(owner, key), out value) ? value : null;
        }

        /// <summary>
        /// Called by the reader when the whole document has been read.
        /// </summary>
        public void FinishDeserialization()
        {
            var deserializationFinished = DeserializationFinished;
            DeserializationFinished = null;
            deserializationFinished?.Invoke(this);
        }
    }
}
