/*
 * Key/value store shared by the forms; every access locks the dictionary, so any thread may use
 * it.
 */
using System;
using System.Collections.Generic;

namespace Alnotor.CompactForms
{
    /// <summary>Key/value store shared by the forms (FormStack.Session); a missing key reads as null.</summary>
    public class FormSession
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                // A missing key reads as null, the same as a key stored with null. Use Contains to
                // tell them apart. A null key throws ArgumentNullException from the dictionary.
                lock (_values)
                    return _values.TryGetValue(key, out object value) ? value : null;
            }
            set
            {
                lock (_values)
                    _values[key] = value;
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
                return _values.ContainsKey(key);
        }

        public void Remove(string key)
        {
            lock (_values)
                _values.Remove(key);
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            object value = this[key];
            if (value == null)
                return defaultValue;
            try
            {
                // Strings "true" and "False" convert; numbers give false for 0 and true otherwise.
                // A string such as "yes" throws FormatException, which returns defaultValue.
                return Convert.ToBoolean(value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        public string GetString(string key)
        {
            return this[key]?.ToString();
        }
    }
}
