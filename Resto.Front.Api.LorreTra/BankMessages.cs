namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// The data block of every bank answer
	/// </summary>
	public class ResponseData
	{
		public string ErrorCode { get; set; }
		public string message { get; set; }
		public string qrcId { get; set; }
		public string payrrn { get; set; }
		/// <summary>
		/// NTST not paid, ACWP paid, RJCT rejected
		/// </summary>
		public string status { get; set; }
	}

	public class QrResponse
	{
		/// <summary>
		/// Payload of the QR code
		/// </summary>
		public string qr { get; set; }
		public ResponseData data { get; set; }
	}

	public class StateRequest
	{
		public string qrcId { get; set; }
		public string payrrn { get; set; }
	}

	public class StateResponse
	{
		public ResponseData data { get; set; }
	}
}
