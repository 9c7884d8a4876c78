using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.LorreTra.Properties;
using System;
using System.Net.Http;
using System.Text;

namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// Client of the bank's fast-payment service: JSON over HTTP to Settings.sbp_url. Every call
	/// returns null when the bank cannot be reached or answers with an HTTP error.
	/// </summary>
	internal static class SBP
	{
		public static QrResponse GetQr(IOrder order, decimal sum, string cashLinkNumber)
		{
			return Post<QrResponse>("qr", new { orderId = order.Id, sum, cashLink = cashLinkNumber });
		}

		public static StateResponse GetState(StateRequest request)
		{
			return Post<StateResponse>("state", request);
		}

		/// <summary>
		/// Refunds the order's bank order if it is paid, else cancels it; on success the stored
		/// data is marked CANCELED. An order already CANCELED needs no bank call.
		/// </summary>
		public static bool CancelAndReturn(Guid orderId, out string error)
		{
			var data = LorreTra.Storage.GetData(orderId);
			if (data?.response?.data == null)
			{
				error = "Отсутвуют данные для возврата";
				return false;
			}
			error = null;
			if (data.status == OrderStatusEnum.CANCELED)
				return true;
			var request = new StateRequest { qrcId = data.response.data.qrcId, payrrn = data.response.data.payrrn };
			var paid = GetState(request)?.data?.status == "ACWP";
			var result = Post<StateResponse>(paid ? "refund" : "cancel", request);
			if (result == null)
			{
				error = "Нет связи с банком";
				return false;
			}
			if (TaltatoErrorCodeHelper.NotOk(result.data?.ErrorCode))
			{
				error = result.data?.message;
				return false;
			}
			data.status = OrderStatusEnum.CANCELED;
			data.state = result.data;
			LorreTra.Storage.Save();
			return true;
		}

		private static T Post<T>(string method, object request) where T : class
		{
			try
			{
				var handler = new HttpClientHandler();
				handler.ClientCertificates.AddRange(Certificates.Collection);
				using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) })
				{
					var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
					var response = client.PostAsync(new Uri(new Uri(Settings.Default.sbp_url), method), content).GetAwaiter().GetResult();
					var text = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().GetAwaiter().GetResult();
					PluginContext.Log.Info("SBP " + method + ": " + text);
					return JsonConvert.DeserializeObject<T>(text);
				}
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error("SBP " + method + " failed: " + ex.Message);
				return null;
			}
		}
	}
}
