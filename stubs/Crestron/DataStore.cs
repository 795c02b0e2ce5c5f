/*
 * Stands in for the Crestron SDK's data store (Crestron.SimplSharp.CrestronDataStore): typed values
 * under a tag, one global and one local store, kept in memory for the life of the process.
 */
using System.Collections.Concurrent;

namespace Crestron.SimplSharp.CrestronDataStore
{
    /// <summary>
    /// Keeps each value boxed in one of two concurrent dictionaries, one global and one local,
    /// which the Get, Set and clear methods of their scope share, so the same tag in each scope
    /// holds separate values. A set always succeeds and replaces whatever is under the tag,
    /// whatever its type. A get checks the stored type exactly: an int stored by SetGlobalIntValue
    /// and read with GetGlobalLongValue gives CDS_TYPE_MISMATCH and 0. Clearing a tag that is not
    /// there gives CDS_RECORD_NOT_FOUND.
    /// </summary>
    public class CrestronDataStore
    {
        public enum CDS_ERROR
        {
            CDS_SUCCESS,
            CDS_RECORD_NOT_FOUND,
            CDS_TYPE_MISMATCH,
        }
    }

    public static class CrestronDataStoreStatic
    {
        private static readonly ConcurrentDictionary<string, object> global = new ConcurrentDictionary<string, object>();
        private static readonly ConcurrentDictionary<string, object> local = new ConcurrentDictionary<string, object>();

        private static CrestronDataStore.CDS_ERROR Set(ConcurrentDictionary<string, object> store, string tag, object value)
        {
            store[tag] = value;
            return CrestronDataStore.CDS_ERROR.CDS_SUCCESS;
        }

        /// <summary>A missing tag or a value of another type gives default(T) and an error.</summary>
        private static CrestronDataStore.CDS_ERROR Get<T>(ConcurrentDictionary<string, object> store, string tag, out T value)
        {
            value = default;
            if (!store.TryGetValue(tag, out object stored))
                return CrestronDataStore.CDS_ERROR.CDS_RECORD_NOT_FOUND;
            if (stored is not T typed)
                return CrestronDataStore.CDS_ERROR.CDS_TYPE_MISMATCH;
            value = typed;
            return CrestronDataStore.CDS_ERROR.CDS_SUCCESS;
        }

        private static CrestronDataStore.CDS_ERROR Clear(ConcurrentDictionary<string, object> store, string tag) =>
            store.TryRemove(tag, out _) ? CrestronDataStore.CDS_ERROR.CDS_SUCCESS : CrestronDataStore.CDS_ERROR.CDS_RECORD_NOT_FOUND;

        public static CrestronDataStore.CDS_ERROR GetGlobalBoolValue(string tag, out bool value) => Get(global, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetGlobalByteValue(string tag, out byte[] value) => Get(global, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetGlobalDoubleValue(string tag, out double value) => Get(global, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetGlobalIntValue(string tag, out int value) => Get(global, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetGlobalLongValue(string tag, out long value) => Get(global, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetGlobalStringValue(string tag, out string value) => Get(global, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetGlobalUintValue(string tag, out uint value) => Get(global, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetGlobalULongValue(string tag, out ulong value) => Get(global, tag, out value);
        public static CrestronDataStore.CDS_ERROR SetGlobalBoolValue(string tag, bool value) => Set(global, tag, value);
        public static CrestronDataStore.CDS_ERROR SetGlobalByteValue(string tag, byte[] value) => Set(global, tag, value);
        public static CrestronDataStore.CDS_ERROR SetGlobalDoubleValue(string tag, double value) => Set(global, tag, value);
        public static CrestronDataStore.CDS_ERROR SetGlobalIntValue(string tag, int value) => Set(global, tag, value);
        public static CrestronDataStore.CDS_ERROR SetGlobalLongValue(string tag, long value) => Set(global, tag, value);
        public static CrestronDataStore.CDS_ERROR SetGlobalStringValue(string tag, string value) => Set(global, tag, value);
        public static CrestronDataStore.CDS_ERROR SetGlobalUintValue(string tag, uint value) => Set(global, tag, value);
        public static CrestronDataStore.CDS_ERROR SetGlobalULongValue(string tag, ulong value) => Set(global, tag, value);
        public static CrestronDataStore.CDS_ERROR clearGlobal(string tag) => Clear(global, tag);

        public static CrestronDataStore.CDS_ERROR GetLocalBoolValue(string tag, out bool value) => Get(local, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetLocalByteValue(string tag, out byte[] value) => Get(local, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetLocalDoubleValue(string tag, out double value) => Get(local, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetLocalIntValue(string tag, out int value) => Get(local, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetLocalLongValue(string tag, out long value) => Get(local, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetLocalStringValue(string tag, out string value) => Get(local, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetLocalUintValue(string tag, out uint value) => Get(local, tag, out value);
        public static CrestronDataStore.CDS_ERROR GetLocalULongValue(string tag, out ulong value) => Get(local, tag, out value);
        public static CrestronDataStore.CDS_ERROR SetLocalBoolValue(string tag, bool value) => Set(local, tag, value);
        public static CrestronDataStore.CDS_ERROR SetLocalByteValue(string tag, byte[] value) => Set(local, tag, value);
        public static CrestronDataStore.CDS_ERROR SetLocalDoubleValue(string tag, double value) => Set(local, tag, value);
        public static CrestronDataStore.CDS_ERROR SetLocalIntValue(string tag, int value) => Set(local, tag, value);
        public static CrestronDataStore.CDS_ERROR SetLocalLongValue(string tag, long value) => Set(local, tag, value);
        public static CrestronDataStore.CDS_ERROR SetLocalStringValue(string tag, string value) => Set(local, tag, value);
        public static CrestronDataStore.CDS_ERROR SetLocalUintValue(string tag, uint value) => Set(local, tag, value);
        public static CrestronDataStore.CDS_ERROR SetLocalULongValue(string tag, ulong value) => Set(local, tag, value);
        public static CrestronDataStore.CDS_ERROR clearLocal(string tag) => Clear(local, tag);
    }
}
