using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// Оффлайн-хранилище: items by order, kept in a JSON file
	/// </summary>
	public class OfflineStorage<T> where T : class, IStorageItem
	{
		private readonly string _path;
		private readonly List<T> _items;

		public OfflineStorage(string path)
		{
			_path = path;
			_items = File.Exists(path) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) ?? new List<T>() : new List<T>();
		}

		public T GetData(Guid orderId)
		{
			lock (_items)
				return _items.FirstOrDefault(a => a.orderId == orderId);
		}

		/// <summary>
		/// Replaces the item stored for the same order
		/// </summary>
		public void AddData(T item)
		{
			lock (_items)
			{
				_items.RemoveAll(a => a.orderId == item.orderId);
				_items.Add(item);
			}
		}

		public void Save()
		{
			lock (_items)
				File.WriteAllText(_path, JsonConvert.SerializeObject(_items, Formatting.Indented));
		}
	}
}
