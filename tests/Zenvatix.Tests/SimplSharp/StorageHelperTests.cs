/*
 * Runs the same store, read and clear sequence against both the global and the local Crestron
 * storage helpers through IStorageManager. The sequence covers ulong, string, byte array, DateTime
 * and an AStorableObject subclass. It checks that a cleared or missing key reads back as the
 * type's default.
 */
using System;
using Xunit;
using Zenvatix.SimplSharp;

namespace Zenvatix.Tests.SimplSharp
{
    public class StorageHelperTests
    {
        public class Item : AStorableObject
        {
            public Item(string key) : base(key) { }

            public int Level { get; set; }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EachHelperGivesBackWhatItStoredAndTheDefaultForAMissingKey(bool global)
        {
            IStorageManager store = global ? new CrestronGlobalStorageHelper() : new CrestronLocalStorageHelper();
            // Storing an AStorableObject goes through the concrete helper's Set, picked to match
            // the store.
            Action<AStorableObject> setObject = global ? ((CrestronGlobalStorageHelper)store).Set : ((CrestronLocalStorageHelper)store).Set;
            // A fresh GUID prefix keeps keys from earlier runs and from the other helper apart.
            string key = Guid.NewGuid().ToString();
            DateTime when = new DateTime(2024, 5, 6, 7, 8, 9);

            // ulong.MaxValue checks that the top of the range survives storage.
            store.Set(key + "u", ulong.MaxValue);
            store.Set(key + "s", "text");
            store.Set(key + "b", new byte[] { 1, 2 });
            store.Set(key + "d", when);
            setObject(new Item(key + "o") { Level = 7 });

            Assert.Equal(ulong.MaxValue, store.Get<ulong>(key + "u"));
            Assert.Equal("text", store.Get<string>(key + "s"));
            Assert.Equal(new byte[] { 1, 2 }, store.Get<byte[]>(key + "b"));
            Assert.Equal(when, store.Get<DateTime>(key + "d"));
            Assert.Equal(7, store.Get<Item>(key + "o").Level);

            store.Clear(key + "s");
            // A cleared key gives null for a reference type, and a key never set gives 0 for int.
            Assert.Null(store.Get<string>(key + "s"));
            Assert.Equal(0, store.Get<int>(key + "none"));
            Assert.Null(store.Get<Item>(key + "none"));
        }
    }
}
