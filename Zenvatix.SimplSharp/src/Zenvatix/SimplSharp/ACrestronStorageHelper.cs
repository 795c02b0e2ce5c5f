/*
 * Defines the typed storage contract: for each supported value kind there is a protected Set and
 * Get pair keyed by string, plus a public Clear. The concrete global and local helpers override
 * these methods and call them from their own generic Get<T> and Set<T>, which pick the right pair
 * from the requested type.
 */
using System;

namespace Zenvatix.SimplSharp
{
    /// <summary>
    /// This abstract class serves as a base for any
    /// type of Crestron storage helper which can return a 
    /// typed version of the property's value
    /// </summary>
    public abstract class ACrestronStorageHelper
    {
        protected abstract void SetInt(string key, Int32 value);
        protected abstract Int32 GetInt(string key);

        protected abstract void SetUint(string key, UInt32 value);
        protected abstract UInt32 GetUint(string key);
        protected abstract void SetString(string key, String value);
        protected abstract String GetString(string key);

        protected abstract void SetBool(string key, Boolean value);
        protected abstract Boolean GetBool(string key);

        protected abstract void SetDouble(string key, Double value);
        protected abstract Double GetDouble(string key);

        protected abstract void SetLong(string key, Int64 value);
        protected abstract Int64 GetLong(string key);

        protected abstract void SetUlong(string key, UInt64 value);
        protected abstract UInt64 GetUlong(string key);

        protected abstract void SetBytes(string key, Byte[] value);
        protected abstract Byte[] GetBytes(string key);

        /// <summary>
        /// Implementations keep object values as JSON text stored under the given key.
        /// </summary>
        protected abstract void SetObject<T>(string key, T value);
        protected abstract T GetObject<T>(string key);

        public abstract void Clear(string key);

    }
}
