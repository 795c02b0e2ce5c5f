namespace Zenvatix.SimplSharp {
	/// <summary>Manage some local non volatile storage.</summary>
	public interface IStorageManager {

		/// <summary>Saves a value to local storage.</summary>
		/// <param name="key">The key to use for the save and later retrieval.</param>
		/// <param name="value">The value to save.</param>
		/// <typeparam name="T">The type of the thing to save.</typeparam>
		void Set<T>(string key, T value);

		/// <summary>Gets saved storage.</summary>
		/// <param name="key">The key to look up.</param>
		/// <typeparam name="T">The type of the thing to get.</typeparam>
		/// <returns>The thing.</returns>
		T Get<T>(string key);

		/// <summary>Clears storage associated with this key.</summary>
		/// <param name="key">The key that ties it all together.</param>
		void Clear(string key);
	}
}
