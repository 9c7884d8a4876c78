/*
 * Contract exposing the request-signing alias and key bytes, plus a collection of mTLS client
 * certificates.
 */
using System.Security.Cryptography.X509Certificates;

namespace Resto.Front.Api.LorreTra.Certificates
{
	public interface ICertificateProvider
	{
		void Init();

		string GetSignReqAlias();

		byte[] GetSignReqKey();

		X509Certificate2Collection GetMTLSCertificates();
	}
}
