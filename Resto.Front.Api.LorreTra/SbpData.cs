using System;

namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// Bank data of one order, kept in the offline storage
	/// </summary>
	public class SbpData : IStorageItem
	{
		public Guid orderId { get; set; }
		public decimal sum { get; set; }
		public QrResponse response { get; set; }
		public ResponseData state { get; set; }
		public OrderStatusEnum status { get; set; }
		public bool payInProcess { get; set; }
		public bool printed { get; set; }
		public bool delivery { get; set; }
		public bool fastfood { get; set; }
	}
}
