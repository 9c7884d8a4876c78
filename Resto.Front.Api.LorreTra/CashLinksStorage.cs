using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// Кассовая ссылка, registered at the bank
	/// </summary>
	public class CashLink
	{
		public string number { get; set; }
	}

	/// <summary>
	/// Cash links read from a JSON file
	/// </summary>
	public class CashLinksStorage
	{
		private readonly List<CashLink> _links;

		public CashLinksStorage(string path)
		{
			_links = File.Exists(path) ? JsonConvert.DeserializeObject<List<CashLink>>(File.ReadAllText(path)) ?? new List<CashLink>() : new List<CashLink>();
		}

		public List<CashLink> GetData()
		{
			return _links;
		}
	}
}
