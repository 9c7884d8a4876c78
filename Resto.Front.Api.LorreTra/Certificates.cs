/*
 * Builds a client certificate collection from file paths stored in application settings, creating
 * it on the first read and caching it in a static field. It loads the certificate file and reads
 * the PEM private key with BouncyCastle. The key is converted to a .NET RSA key and attached to a
 * copy of the certificate.
 */
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using System.IO;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle;
using Resto.Front.Api.LorreTra.Properties;

namespace Resto.Front.Api.LorreTra
{
	public static class Certificates
	{
		/// <summary>
		/// Null until Collection is first read. After that it holds the cached collection, which is
		/// empty if no certificate path is set.
		/// </summary>
		private static X509Certificate2Collection _collection;

        /// <summary>
        /// Список сертификатов клиента
        /// </summary>
		public static X509Certificate2Collection Collection
		{
			get
			{
				if (_collection == null)
				{
                    X509Certificate2Collection temp = new X509Certificate2Collection();
                    // With a null or empty certificate setting, the collection stays empty and the
                    // key file is never read.
                    if (!string.IsNullOrEmpty(Settings.Default.client_certificate))
                    {
                        
                        temp.Add(BouncyCreateCertFromPemAndCrt(Settings.Default.client_certificate, Settings.Default.client_certificate_key));
                    }
				    // The field is set only after the build succeeds, so a load that throws leaves
				    // it null and the next read tries again.
				    _collection = temp;
				}

				return _collection;
			}
		}

        private static X509Certificate2 BouncyCreateCertFromPemAndCrt(string publicCertPath, string privatePemPath)
        {

            X509Certificate2 x509 = new X509Certificate2(publicCertPath);

            AsymmetricKeyParameter keyParams;
            var reader = new PemReader(new StringReader(File.ReadAllText(privatePemPath)));
            var pemObject = reader.ReadObject();
            // A PEM can hold either a bare RSA private key or a key pair. The other branch takes
            // the private half of the pair.
            if (pemObject is RsaPrivateCrtKeyParameters)
            {
                keyParams = pemObject as RsaPrivateCrtKeyParameters;
                RSA rsa = DotNetUtilities.ToRSA(keyParams as RsaPrivateCrtKeyParameters);
                x509 = x509.CopyWithPrivateKey(rsa);
            }
            else
            {
                var keyPair = pemObject as AsymmetricCipherKeyPair;
                RSA rsa = DotNetUtilities.ToRSA(keyPair.Private as RsaPrivateCrtKeyParameters);
                x509 = x509.CopyWithPrivateKey(rsa);
            }

            return x509;
        }
    }
}
