/*
 * Reads and writes typed values in the controller's global data store. Callers use Get<T> and
 * Set<T>, which pick a typed protected method from T and forward to the matching
 * CrestronDataStoreStatic global call. DateTime values are stored as text. AStorableObject
 * subclasses are stored as JSON text through Set(AStorableObject), under their own StoreKey.
 * Writes and Clear throw when the store reports anything but success; reads return the out value
 * without looking at the store's status. The class holds no state of its own.
 */
using System;
using System.Linq;
using System.Text;
using Crestron.SimplSharp.CrestronDataStore;

namespace Zenvatix.SimplSharp
{
    /// <summary>
    /// Overrides every abstract typed pair for the global store; because those pairs are protected,
    /// callers reach them only through the public generic members.
    /// </summary>
    public class CrestronGlobalStorageHelper : ACrestronStorageHelper, IStorageManager
    {
        /// <summary>
        /// This class is constructor
        /// </summary>
        public CrestronGlobalStorageHelper()
            : base()
        {

        }

        /// <summary>
        /// This method is to get a global value and return the typed value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public T Get<T>(string key)
        {
            // Dispatch is on the exact type. A nullable such as int? reads the same stored value
            // as int, so it never yields null. Any type not listed, such as float or short,
            // reaches the throw at the end.
            Type type = typeof(T);
            if (type == typeof(int) || type == typeof(int?))
            {
                // The double cast through object is needed because an int cannot be converted
                // straight to an open T. At run time T is int or int?, and unboxing a boxed int
                // into either one succeeds.
                return (T)(object)this.GetInt(key);
            }
            else if (type == typeof(uint) || type == typeof(uint?))
            {
                return (T)(object)this.GetUint(key);
            }
            else if (type == typeof(string))
            {
                return (T)(object)this.GetString(key);
            }
            else if (type == typeof(bool) || type == typeof(bool?))
            {
                return (T)(object)this.GetBool(key);
            }
            else if (type == typeof(double) || type == typeof(double?))
            {
                return (T)(object)this.GetDouble(key);
            }
            else if (type == typeof(long) || type == typeof(long?))
            {
                return (T)(object)this.GetLong(key);
            }
            else if (type == typeof(ulong) || type == typeof(ulong?))
            {
                return (T)(object)this.GetUlong(key);
            }
            else if (type == typeof(byte[]))
            {
                return (T)(object)this.GetBytes(key);
            }
            else if (type == typeof(DateTime))
            {
                // DateTime? is a different type from DateTime and matches no branch, so it ends in
                // the exception.
                return (T)(object)this.GetDateTime(key);
            }
            else if (type.IsSubclassOf(typeof(AStorableObject)))
            {
                return (T)(object)this.GetObject<T>(key);
            }
            else
            {
                throw new Exception("Type not supported for global Crestron storage");
            }
        }

        /// <summary>
        /// Here and in the other readers, the status returned by the store is not inspected; the
        /// value in the out parameter is returned as it is.
        /// </summary>
        protected override bool GetBool(string key)
        {
            bool value;
            CrestronDataStoreStatic.GetGlobalBoolValue(key, out value);
            return value;
        }

        protected override byte[] GetBytes(string key)
        {
            byte[] value;
            CrestronDataStoreStatic.GetGlobalByteValue(key, out value);
            return value;
        }

        protected override double GetDouble(string key)
        {
            double value;
            CrestronDataStoreStatic.GetGlobalDoubleValue(key, out value);
            return value;
        }

        protected override int GetInt(string key)
        {
            int value;
            CrestronDataStoreStatic.GetGlobalIntValue(key, out value);
            return value;
        }

        protected override long GetLong(string key)
        {
            long value;
            CrestronDataStoreStatic.GetGlobalLongValue(key, out value);
            return value;
        }

        /// <summary>
        /// Reads the key as a plain string and deserialises it into T, so GetString on the same key
        /// shows the raw JSON.
        /// </summary>
        protected override T GetObject<T>(string key)
        {
            string jsonValue;
            CrestronDataStoreStatic.GetGlobalStringValue(key, out jsonValue);

            if (jsonValue != null)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jsonValue);
            }
            else
            {
                // A null string gives default(T), which is null for the class types that reach
                // this method.
                return default(T);
            }
        }

        protected override string GetString(string key)
        {
            string value;
            CrestronDataStoreStatic.GetGlobalStringValue(key, out value);
            return value;
        }

        protected override uint GetUint(string key)
        {
            uint value;
            CrestronDataStoreStatic.GetGlobalUintValue(key, out value);
            return value;
        }

        protected override ulong GetUlong(string key)
        {
            ulong value;
            CrestronDataStoreStatic.GetGlobalULongValue(key, out value);
            return value;
        }

        /// <summary>
        /// Parses text written by SetDateTime. Empty or missing text returns default(DateTime),
        /// which is DateTime.MinValue, and DateTime.Parse is not called.
        /// </summary>
        protected DateTime GetDateTime(string key)
        {
            string dateTimeString = GetString(key);
            if (string.IsNullOrEmpty(dateTimeString))
            {
                return default(DateTime);
            }
            // DateTime.Parse reads with the current culture, the same culture that SetDateTime's
            // ToString writes with.
            return DateTime.Parse(dateTimeString);
        }

        /// <summary>
        /// This method is to set a typed value to global value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void Set<T>(string key, T value)
        {
            // Mirrors the dispatch in Get<T>. For a nullable T, a non-null value is boxed as its
            // underlying type: int? 5 boxes as int 5, so the (int) cast succeeds.
            Type type = typeof(T);
            if (type == typeof(int) || type == typeof(int?))
            {
                this.SetInt(key, (int)(object)value);
            }
            else if (type == typeof(uint) || type == typeof(uint?))
            {
                this.SetUint(key, (uint)(object)value);
            }
            else if (type == typeof(string))
            {
                this.SetString(key, (string)(object)value);
            }
            else if (type == typeof(bool) || type == typeof(bool?))
            {
                this.SetBool(key, (bool)(object)value);
            }
            else if (type == typeof(double) || type == typeof(double?))
            {
                this.SetDouble(key, (double)(object)value);
            }
            else if (type == typeof(long) || type == typeof(long?))
            {
                this.SetLong(key, (long)(object)value);
            }
            else if (type == typeof(ulong) || type == typeof(ulong?))
            {
                this.SetUlong(key, (ulong)(object)value);
            }
            else if (type == typeof(byte[]))
            {
                this.SetBytes(key, (byte[])(object)value);
            }
            else if (type == typeof(DateTime))
            {
                this.SetDateTime(key, (DateTime)(object)value);
            }
            else if (type.IsSubclassOf(typeof(AStorableObject)))
            {
                // Object types are refused here; Set(AStorableObject) stores them under their own
                // StoreKey instead of a separate key.
                throw new InvalidOperationException("Use the Set(AStorableObject value) method instead.");
            }
            else
            {
                throw new InvalidOperationException("Type not supported for global Crestron storage");
            }
        }
        /// <summary>
        /// Each global setter compares the returned CDS_ERROR with CDS_SUCCESS and throws with the
        /// status text otherwise, so a failed write is always reported.
        /// </summary>
        protected override void SetBool(string key, bool value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetGlobalBoolValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set bool value in global storage: " + result.ToString());
            }
        }

        protected override void SetBytes(string key, byte[] value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetGlobalByteValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set byte array value in global storage: " + result.ToString());
            }
        }

        protected override void SetDouble(string key, double value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetGlobalDoubleValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set double value in global storage: " + result.ToString());
            }
        }

        protected override void SetInt(string key, int value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetGlobalIntValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set int value in global storage: " + result.ToString());
            }
        }

        protected override void SetLong(string key, long value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetGlobalLongValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set long value in global storage: " + result.ToString());
            }
        }

        /// <summary>
        /// Serialises with Json.NET's default settings and stores the result as a global string,
        /// which GetObject reads back.
        /// </summary>
        protected override void SetObject<T>(string key, T value)
        {
            string jsonValue = Newtonsoft.Json.JsonConvert.SerializeObject(value);
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetGlobalStringValue(key, jsonValue);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set object value in global storage: " + result.ToString());
            }
        }

        protected override void SetString(string key, string value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetGlobalStringValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set string value in global storage: " + result.ToString());
            }
        }

        protected override void SetUint(string key, uint value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetGlobalUintValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set uint value in global storage: " + result.ToString());
            }
        }

        protected override void SetUlong(string key, ulong value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetGlobalULongValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set ulong value in global storage: " + result.ToString());
            }
        }

        /// <summary>
        /// Stores the date as the default DateTime.ToString() text, which holds whole seconds and
        /// no DateTimeKind. GetDateTime therefore gets back only those parts.
        /// </summary>
        protected void SetDateTime(string key, DateTime value)
        {
            SetString(key, value.ToString());
        }

        /// <summary>
        /// Removes the key from global storage. Any status other than success throws, and the
        /// message names both the key and the status.
        /// </summary>
        public override void Clear(string key)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.clearGlobal(key);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception($"Failed to clear key {key} from global storage: {result.ToString()}");
            }
        }

        /// <summary>
        /// Stores a storable object under its own StoreKey. The value must not be null, because
        /// its StoreKey is read from it.
        /// </summary>
        public void Set(AStorableObject value)
        {
            // Although T is AStorableObject here, SerializeObject writes the public members of the
            // runtime type. A derived object is therefore saved whole, and Get<Derived>(StoreKey)
            // can rebuild it.
            this.SetObject<AStorableObject>(value.StoreKey, value);
        }
    }
}
