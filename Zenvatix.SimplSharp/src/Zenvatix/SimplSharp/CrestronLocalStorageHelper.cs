/*
 * Gives typed access to the controller's local data store in the same way as the global helper,
 * but calls CrestronDataStoreStatic's local methods. Get<T> and Set<T> choose the protected typed
 * method from T. DateTime values are kept as text, and AStorableObject subclasses are kept as JSON
 * under their StoreKey through Set(AStorableObject). Any write or Clear whose status is not
 * CDS_SUCCESS throws an Exception that carries the status; reads return the out value without
 * checking the status. No fields are held, so any two instances behave the same.
 */
using System;
using System.Linq;
using System.Text;
using Crestron.SimplSharp.CrestronDataStore;

namespace Zenvatix.SimplSharp
{
    /// <summary>
    /// Overrides each abstract typed pair for the local store; since the pairs are protected,
    /// outside code uses only the public generic members.
    /// </summary>
    public class CrestronLocalStorageHelper : ACrestronStorageHelper, IStorageManager
    {
        /// <summary>
        /// This class is constructor
        /// </summary>
        public CrestronLocalStorageHelper()
            : base()
        {

        }


        /// <summary>
        /// This method is to get a local value and return the typed value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public T Get<T>(string key)
        {
            // Matching is by exact type, and int? and the other listed nullables map to their
            // plain reader, so asking for int? returns a value and never null. Types that are not
            // listed, such as decimal or DateTime?, end in the exception.
            Type type = typeof(T);
            if (type == typeof(int) || type == typeof(int?))
            {
                // Boxing to object first lets the int be cast to the generic T; the cast succeeds
                // whether T is int or int?.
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
                return (T)(object)this.GetDateTime(key);
            }
            else if (type.IsSubclassOf(typeof(AStorableObject)))
            {
                return (T)(object)this.GetObject<T>(key);
            }
            else
            {
                throw new Exception("Type not supported for local Crestron storage");
            }
        }

        /// <summary>
        /// The status code returned by the store is discarded here and in the other readers, so the
        /// out value is returned whatever the status.
        /// </summary>
        protected override bool GetBool(string key)
        {
            bool value;
            CrestronDataStoreStatic.GetLocalBoolValue(key, out value);
            return value;
        }

        protected override byte[] GetBytes(string key)
        {
            byte[] value;
            CrestronDataStoreStatic.GetLocalByteValue(key, out value);
            return value;
        }

        protected override double GetDouble(string key)
        {
            double value;
            CrestronDataStoreStatic.GetLocalDoubleValue(key, out value);
            return value;
        }

        protected override int GetInt(string key)
        {
            int value;
            CrestronDataStoreStatic.GetLocalIntValue(key, out value);
            return value;
        }

        protected override long GetLong(string key)
        {
            long value;
            CrestronDataStoreStatic.GetLocalLongValue(key, out value);
            return value;
        }

        /// <summary>
        /// Loads the key's string and converts it into T with Json.NET; the text is the same text
        /// that SetObject wrote.
        /// </summary>
        protected override T GetObject<T>(string key)
        {
            string jsonValue;
            CrestronDataStoreStatic.GetLocalStringValue(key, out jsonValue);

            if (jsonValue != null)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jsonValue);
            }
            else
            {
                // When no text is stored, the result is default(T), which is null for the
                // reference types routed here.
                return default(T);
            }
        }

        protected override string GetString(string key)
        {
            string value;
            CrestronDataStoreStatic.GetLocalStringValue(key, out value);
            return value;
        }

        protected override uint GetUint(string key)
        {
            uint value;
            CrestronDataStoreStatic.GetLocalUintValue(key, out value);
            return value;
        }

        protected override ulong GetUlong(string key)
        {
            ulong value;
            CrestronDataStoreStatic.GetLocalULongValue(key, out value);
            return value;
        }

        /// <summary>
        /// Reverses SetDateTime. Null or empty text returns default(DateTime) and Parse is not
        /// called.
        /// </summary>
        protected DateTime GetDateTime(string key)
        {
            string dateTimeString = GetString(key);
            if (string.IsNullOrEmpty(dateTimeString))
            {
                return default(DateTime);
            }
            // Parsing follows the current culture, which is the culture the writer's ToString also
            // used.
            return DateTime.Parse(dateTimeString);
        }

        /// <summary>
        /// This method is to set a typed value to local value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void Set<T>(string key, T value)
        {
            // Uses the same type dispatch as Get<T>. A non-null nullable argument is boxed as its
            // underlying value: long? 7 boxes as long 7, so the (long) unboxing cast works.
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
                // Storable objects are refused here; Set(AStorableObject) saves them under the key
                // they carry.
                throw new InvalidOperationException("Use the Set(AStorableObject value) method instead.");
            }
            else
            {
                throw new InvalidOperationException("Type not supported for Local Crestron storage");
            }
        }

        /// <summary>
        /// Like every local setter, this compares the result with CDS_SUCCESS and throws with the
        /// status name otherwise.
        /// </summary>
        protected override void SetBool(string key, bool value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetLocalBoolValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set bool value in local storage: " + result.ToString());

            }

        }

        protected override void SetBytes(string key, byte[] value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetLocalByteValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set byte value in local storage: " + result.ToString());

            }

        }

        protected override void SetDouble(string key, double value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetLocalDoubleValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set double value in local storage: " + result.ToString());

            }

        }

        protected override void SetInt(string key, int value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetLocalIntValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set int value in local storage: " + result.ToString());

            }

        }

        protected override void SetLong(string key, long value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetLocalLongValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set long value in local storage: " + result.ToString());

            }

        }

        /// <summary>
        /// Converts the value to JSON text and saves it as a local string for GetObject to read.
        /// </summary>
        protected override void SetObject<T>(string key, T value)
        {
            string jsonValue = Newtonsoft.Json.JsonConvert.SerializeObject(value);
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetLocalStringValue(key, jsonValue);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set object value in local storage: " + result.ToString());

            }

        }

        protected override void SetString(string key, string value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetLocalStringValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set string value in local storage: " + result.ToString());

            }

        }

        protected override void SetUint(string key, uint value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetLocalUintValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set Uint value in local storage: " + result.ToString());

            }

        }

        /// <summary>
        /// The ulong is written with the local ULong call, which pairs with the GetLocalULongValue
        /// read in GetUlong.
        /// </summary>
        protected override void SetUlong(string key, ulong value)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.SetLocalULongValue(key, value);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception("Failed to set Ulong value in local storage: " + result.ToString());

            }

        }

        /// <summary>
        /// Saves the date as DateTime.ToString() text in the current culture's general format,
        /// which keeps neither fractional seconds nor the DateTimeKind. GetDateTime parses this
        /// text back.
        /// </summary>
        protected void SetDateTime(string key, DateTime value)
        {
            SetString(key, value.ToString());
        }

        /// <summary>
        /// Deletes the key from local storage. It throws unless the store reports success, and the
        /// message includes the key and the status.
        /// </summary>
        public override void Clear(string key)
        {
            CrestronDataStore.CDS_ERROR result = CrestronDataStoreStatic.clearLocal(key);
            if (result != CrestronDataStore.CDS_ERROR.CDS_SUCCESS)
            {
                throw new Exception($"Failed to clear key {key} from local storage: {result.ToString()}");
            }
        }

        /// <summary>
        /// Stores an object under its StoreKey; a null value fails at the StoreKey read.
        /// </summary>
        public void Set(AStorableObject value)
        {
            // SerializeObject works from the runtime type, so every public member of the derived
            // class is saved, and Get<ThatType>(StoreKey) restores it.
            this.SetObject<AStorableObject>(value.StoreKey, value);
        }
    }
}
