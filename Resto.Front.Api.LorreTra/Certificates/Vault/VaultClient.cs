/*
 * Fetches secrets from a Vault server over HTTP with AppRole login, reading all URLs, credentials
 * and retry limits from plugin settings. Each public getter checks its URL setting and goes
 * through GetSecret, which obtains a token from GetOrRefreshToken and then reads the secret with a
 * GET. SendRequest builds the message, hands it to SendRequestWithRetries for transport retries,
 * maps the status code and deserializes the JSON body. The token and its expiry are static state
 * shared by all callers, so one login serves every secret until the lease ends. Configuration,
 * transport, status and parsing failures surface as VaultCertificateException.
 */
using Newtonsoft.Json;
using Resto.Front.Api.LorreTra.Certificates.Vault.Models;
using Resto.Front.Api.LorreTra.Certificates.Vault.Models.Auth;
using Resto.Front.Api.LorreTra.Certificates.Vault.Models.Request;
using Resto.Front.Api.LorreTra.Certificates.Vault.Models.Response;
using Resto.Front.Api.LorreTra.Certificates.Vault.Models.Secrets;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Resto.Front.Api.LorreTra.Certificates.Vault
{
	/// <summary>
	/// Реализует функциональность получения чувствительной информации из Vault 
	///<para />См. https://learn.hashicorp.com/tutorials/vault/production-hardening#step-3-turn-off-root-token.
	/// </summary>
	internal static class VaultClient
	{
		/// <summary>
		/// Static initializers run once, on first use of the class, so settings changed later in
		/// the process are not picked up.
		/// </summary>
		private static string AuthUrl = Properties.Settings.Default.vault_certificate_auth_url;

		private static string MtlsKeyUrl = Properties.Settings.Default.vault_certificate_secret_mtls_key_url;
		private static string MtlsCertificateUrl = Properties.Settings.Default.vault_certificate_secret_mtls_cert_url;
		private static string SignReqKeyUrl = Properties.Settings.Default.vault_certificate_secret_signreq_key_url;
		private static string SignReqClientAliasUrl = Properties.Settings.Default.vault_certificate_secret_signreq_alias_url;

		/// <summary>
		/// Number of send attempts; with 0 or less the loop never runs and the method throws at
		/// once.
		/// </summary>
		private static int ReqRetries = Properties.Settings.Default.vault_certificate_retries_count;
		/// <summary>
		/// Pause between attempts, passed to Task.Delay and so counted in milliseconds.
		/// </summary>
		private static int RetryInterval = Properties.Settings.Default.vault_certificate_retries_interval;

		private static string RoleId = Properties.Settings.Default.vault_certificate_auth_roleid;
		private static string SecretId = Properties.Settings.Default.vault_certificate_auth_secretid;

		/// <summary>
		/// Drops null properties when serializing, so a null SecretId leaves secret_id out of the
		/// login JSON; when reading, JSON nulls leave properties at their defaults.
		/// </summary>
		private static JsonSerializerSettings SerilizerSettings = new JsonSerializerSettings()
		{
			NullValueHandling = NullValueHandling.Ignore,
		};

		/// <summary>
		/// Per-attempt timeout; with 3 attempts and a 1000 ms interval, one request can take about
		/// 3 × (5 s + 1 s) = 18 s before giving up.
		/// </summary>
		private static TimeSpan RequestTimeout = TimeSpan.FromSeconds(5);

		/// <summary>
		/// Cached until its lease runs out; the next secret request after that logs in again.
		/// </summary>
		public static string Token { get; private set; }

		/// <summary>
		/// When the cached token's lease runs out; MaxValue for a token without a lease.
		/// </summary>
		private static DateTime TokenExpiry;

		/// <summary>
		/// Returns the cached token while its lease lasts, else logs in to get a new one. It never
		/// returns null or empty; it throws VaultCertificateException instead.
		/// </summary>
		public static async Task<string> GetOrRefreshToken()
		{
			// If AuthByRole throws, Token and TokenExpiry keep their old values and the exception
			// propagates to the caller.
			if (String.IsNullOrEmpty(Token) || DateTime.UtcNow >= TokenExpiry)
			{
				var auth = (await AuthByRole())?.Auth;
				// A body without an auth block makes Token null and TokenExpiry MaxValue, so the
				// check below throws; lease_duration 3600 sets the expiry to now plus one hour.
				Token = auth?.ClientToken;
				// A lease duration of 0 means the token does not expire.
				TokenExpiry = auth?.LeaseDuration > 0 ? DateTime.UtcNow.AddSeconds(auth.LeaseDuration) : DateTime.MaxValue;

				if (!String.IsNullOrEmpty(Token))
					PluginContext.Log.Info($"Auth token updated from Vault");
			}

			if (String.IsNullOrEmpty(Token))
			{
				PluginContext.Log.Error("Vault auth token is empty");

				throw new VaultCertificateException("Не удалось получить токен доступа к серверу Vault");
			}

			return Token;
		}

		/// <summary>
		/// Posts RoleId and SecretId to AuthUrl without a token header; only RoleId and AuthUrl are
		/// checked, so an empty SecretId is sent and a null one is omitted.
		/// </summary>
		private static async Task<VaultAuthResponse> AuthByRole()
		{
			if (String.IsNullOrEmpty(RoleId))
				throw new VaultCertificateException($"Параметр 'vault_certificate_auth_roleid' не задан в конфигурации");

			if (String.IsNullOrEmpty(AuthUrl))
				throw new VaultCertificateException($"Параметр 'vault_certificate_auth_url' не задан в конфигурации");

			var requestModel = new VaultAuthRoleRequest
			{
				SecretId = SecretId,
				RoleId = RoleId
			};

			var response = await SendRequest<VaultAuthResponse>(HttpMethod.Post, requestModel, AuthUrl, null);

			return response;
		}

		/// <summary>
		/// The four getters share one pattern: they reject an empty URL setting with a message
		/// naming it, then delegate to GetSecret, and each may return null when the body lacks
		/// data.
		/// </summary>
		public static async Task<VaultMTLSCertSecret> GetMTLSCertificate()
		{
			if (String.IsNullOrEmpty(MtlsCertificateUrl))
				throw new VaultCertificateException($"Параметр 'vault_certificate_secret_mtls_cert_url' не задан в конфигурации");

			var secret = await GetSecret<VaultMTLSCertSecret>(MtlsCertificateUrl);

			return secret;
		}

		public static async Task<VaultMTLSKeySecret> GetMTLSKey()
		{
			if (String.IsNullOrEmpty(MtlsKeyUrl))
				throw new VaultCertificateException($"Параметр 'vault_certificate_secret_mtls_key_url' не задан в конфигурации");

			var secret = await GetSecret<VaultMTLSKeySecret>(MtlsKeyUrl);

			return secret;
		}

		public static async Task<VaultSignReqCertAliasSecret> GetSignReqAlias()
		{
			if (String.IsNullOrEmpty(SignReqClientAliasUrl))
				throw new VaultCertificateException($"Параметр 'vault_certificate_secret_signreq_alias_url' не задан в конфигурации");
			
			var secret = await GetSecret<VaultSignReqCertAliasSecret>(SignReqClientAliasUrl);

			return secret;
		}

		public static async Task<VaultSignReqKeySecret> GetSignReqKey()
		{
			if (String.IsNullOrEmpty(SignReqKeyUrl))
				throw new VaultCertificateException($"Параметр 'vault_certificate_secret_signreq_key_url' не задан в конфигурации");
			
			var secret = await GetSecret<VaultSignReqKeySecret>(SignReqKeyUrl);

			return secret;
		}

		private static async Task<T> GetSecret<T>(string secretUrl) where T : class, new()
		{
			// A direct call with an empty URL fails here, before any login.
			if (String.IsNullOrEmpty(secretUrl))
				throw new VaultCertificateException("Не задан url для получения секрета");

			// A login, if due, happens before the secret read, so bad auth settings fail here even
			// when the secret URL is valid.
			string authToken = await GetOrRefreshToken();

			// The token makes SendRequest add the X-Vault-Token header; the secret's fields live
			// two levels down, at data.data.
			var response = await SendRequest<VaultSecretResponse<T>>(HttpMethod.Get, null, secretUrl, authToken, true);

			// Null when either the outer or the inner data object is missing or null in the JSON.
			T data = response.Data?.Data;

			return data;
		}

		/// <summary>
		/// Returns the deserialized body for 2xx responses and throws otherwise; a null or empty
		/// authToken means no token header, and a null requestBody means no content.
		/// </summary>
		private static async Task<T> SendRequest<T>(HttpMethod httpMethod, object requestBody, string uri, string authToken, bool logResponse = false) where T : class, new()
		{
			using (var httpMessage = new HttpRequestMessage())
			{
				// Declared outside the first try so the second try can deserialize the text once
				// the transport and status checks pass.
				string contentString = null;

				try
				{
					// заголовок с токеном приложения
					if (!String.IsNullOrEmpty(authToken))
						httpMessage.Headers.Add("X-Vault-Token", authToken);

					// тип запроса
					httpMessage.Method = httpMethod;

					// uri запроса
					httpMessage.RequestUri = new Uri(uri);

					// тело запроса
					httpMessage.Content = requestBody == null ? null : new StringContent(JsonConvert.SerializeObject(requestBody, SerilizerSettings), Encoding.UTF8, "application/json");

					HttpResponseMessage response = await SendRequestWithRetries(httpMessage);

					// SendAsync buffers the whole body by default, so it can be read here even
					// though the HttpClient used for the attempt is already disposed.
					contentString = await response.Content.ReadAsStringAsync();
					
					// The exceptions thrown for 401, 403 and other failures are caught by the
					// catch below, logged again and rethrown with them as the inner exception.
					if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
					{
						PluginContext.Log.Error($"HttpRequest to '{uri}' denied. StatusCode: {response.StatusCode}. Details: {contentString ?? "<NULL>"})");

						throw new VaultCertificateException("Доступ к серверу Vault запрещён");
					}
					
					if (!response.IsSuccessStatusCode)
					{
						PluginContext.Log.Error($"HttpRequest to '{uri}' failed. StatusCode: {response.StatusCode}. Details: {contentString ?? "<NULL>"})");

						throw new VaultCertificateException("Некорректный код ответа от сервера Vault");
					}
				}
				catch (Exception ex)
				{
					// Also covers an invalid uri string, since new Uri runs inside the try.
					PluginContext.Log.Error($"Error on send request to '{uri}'", ex);

					throw new VaultCertificateException("Ошибка при отправке запроса на сервер Vault", ex);
				}

				try
				{
					// A body of JSON null deserializes to null, which is returned as is.
					var responseObj = JsonConvert.DeserializeObject<T>(contentString, SerilizerSettings);

					return responseObj;
				}
				catch (Exception ex)
				{
					PluginContext.Log.Error($"Error on deserialize response to '{typeof(T).Name}' type", ex);

					throw new VaultCertificateException("Некорректный формат ответа от сервера Vault", ex);
				}
			}
		}

		/// <summary>
		/// Each attempt gets a new HttpClient and a copy of the message, both disposed afterwards,
		/// because a message can be sent only once. Only exceptions lead to a retry; any HTTP
		/// status, including 5xx, is returned at once.
		/// </summary>
		private async static Task<HttpResponseMessage> SendRequestWithRetries(HttpRequestMessage message)
		{
			// Incremented before SendAsync, so the warning shows the current attempt, e.g. 2/3,
			// and the final message shows the total.
			int retries = 0;
			// The content is read once up front so each attempt gets a fresh StringContent with
			// the same text.
			string body = message.Content == null ? null : await message.Content.ReadAsStringAsync();

			while (retries < ReqRetries)
			{
				using (var httpClient = new HttpClient() { Timeout = RequestTimeout })
				using (var attempt = new HttpRequestMessage(message.Method, message.RequestUri))
				{
					// Only request headers such as X-Vault-Token are copied; the content type
					// comes from the new StringContent.
					foreach (var header in message.Headers)
						attempt.Headers.TryAddWithoutValidation(header.Key, header.Value);
					if (body != null)
						attempt.Content = new StringContent(body, Encoding.UTF8, "application/json");
					try
					{
						retries++;
						
						// A timeout surfaces as an exception from SendAsync, so it counts as a
						// failed attempt.
						var response = await httpClient.SendAsync(attempt);

						return response;
					}
					catch (Exception ex)
					{
						PluginContext.Log.Warn($"Request to '{message.RequestUri}' failed. Attempt: {retries}/{ReqRetries}. Error: {ex.Message}");
					}

					// The delay also runs after the last failed attempt, before the loop ends and
					// the exception below is thrown.
					await Task.Delay(RetryInterval);
				}
			}

			// A plain Exception; SendRequest's catch turns it into a VaultCertificateException.
			throw new Exception($"Не удалось получить ответ от сервера Vault за {retries} попыток");
		}
	}
}
