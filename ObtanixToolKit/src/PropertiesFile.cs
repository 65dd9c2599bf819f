using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Named values kept in a file of their own: the application's preferences, a tool's user
    /// properties. The file is read when a value is first asked for, and written by Save and by
    /// every SetProperty. It holds the kind of properties (GetPropertiesType) and the values, saved
    /// with binary serialization; a file of another kind, or one that can't be read, gives no
    /// values.
    /// </summary>
    public abstract class PropertiesFile
    {
        private Dictionary<string, object> _properties;

        /// <summary>
        /// The full path of the file.
        /// </summary>
        protected abstract string GetFilePath();

        /// <summary>
        /// The kind of properties the file holds, kept in the file.
        /// </summary>
        protected abstract string GetPropertiesType();

        /// <summary>
        /// Maps the types named in files of older versions onto the current ones; none by default.
        /// </summary>
        protected virtual SerializationBinder GetSerializationBinder()
        {
            return null;
        }

        /// <summary>
        /// The value stored under the name, or null.
        /// </summary>
        public object GetProperty(string name)
        {
            object value;
            return Properties.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// The value stored under the name; when there is none, defaultValue is stored and returned.
        /// </summary>
        public object GetProperty(string name, object defaultValue)
        {
            object value;
            if (!Properties.TryGetValue(name, out value) || value == null)
            {
                SetProperty(name, defaultValue);
                value = defaultValue;
            }
            return value;
        }

        public virtual void SetProperty(string name, object value)
        {
            Properties[name] = value;
            Save();
        }

        public void Save()
        {
            string filePath = GetFilePath();
            try
            {
                using (Stream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, GetPropertiesType());
                    formatter.Serialize(stream, Properties);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SerializationException)
            {
                System.Diagnostics.Trace.WriteLine("Unable to save the properties file " + filePath + ": " + ex.Message);
            }
        }

        private Dictionary<string, object> Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = Load() ?? new Dictionary<string, object>();
                }
                return _properties;
            }
        }

        private Dictionary<string, object> Load()
        {
            string filePath = GetFilePath();
            if (!File.Exists(filePath))
            {
                return null;
            }
            try
            {
                using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    BinaryFormatter formatter = new BinaryFormatter { Binder = GetSerializationBinder() };
                    if (!GetPropertiesType().Equals(formatter.Deserialize(stream)))
                    {
                        return null;
                    }
                    return (Dictionary<string, object>)formatter.Deserialize(stream);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SerializationException || ex is InvalidCastException)
            {
                System.Diagnostics.Trace.WriteLine("Unable to read the properties file " + filePath + ": " + ex.Message);
                return null;
            }
        }
    }
}
