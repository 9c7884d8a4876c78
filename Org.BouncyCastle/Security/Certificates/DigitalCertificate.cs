using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security;
using System.Security.Cryptography.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;


namespace Org.BouncyCastle.Security.Certificates
{
    public class DigitalCertificate
    {
        /// <summary>
        /// SignData - Signs the data with the certificate's private key. If the key cannot be used as an RSA CSP key,
        /// the signature is taken from a detached CMS message instead.
        /// </summary>
        /// <param name="dataToSign">The data to be signed.</param>
        /// <param name="certificate">The X509 certificate holding the private key used for signing.</param>
        /// <param name="hashAlgorithm">The hash algorithm used for the signature.</param>
        /// <returns>The signature bytes.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static Byte[] SignData(byte[] dataToSign, X509Certificate2 certificate, Oid hashAlgorithm)
        {
            // Both signing paths need the private key, so fail early with a clear message.
            if (!certificate.HasPrivateKey)
                throw new CryptographicException("The private key for this certificate was not found.");
            try
            {
                // Throws when the key is not an RSA CSP key, since the cast yields null; that
                // exception selects the CMS path below.
                return (certificate.PrivateKey as RSACryptoServiceProvider).SignData(
                    dataToSign, hashAlgorithm.Value);
            }
            catch (Exception)
            {
                string exLine = "3";
                try
                {
                    exLine = "4";
                    // Detached content, so the CMS message carries only the signature over
                    // dataToSign, not the data itself.
                    SignedCms signedCms = new SignedCms(new ContentInfo(dataToSign), true);
                    signedCms.ComputeSignature(
                        new CmsSigner(certificate)
                        {
                            IncludeOption = X509IncludeOption.None,
                            DigestAlgorithm = new Oid(hashAlgorithm)
                        }, false);


                    // The encoded CMS is reparsed with Bouncy Castle to read the signer's
                    // signature bytes.
                    CmsSignedData signedData = new CmsSignedData(signedCms.Encode());
                    SignerInformationStore signerInfos = signedData.GetSignerInfos();
                    SignerInformation si = null;
                    exLine = "5";
                    // Exactly one signer was added above, so the first entry is the one.
                    foreach (SignerInformation signerInformation in signerInfos.GetSigners())
                    {
                        si = signerInformation;
                        break;
                    }
                    exLine = "6";

                    return si.GetSignature();

                }
                catch (Exception aex)
                {
                    // Provider-type failures are reported as unsupported key types; any other
                    // failure surfaces only exLine.
                    if (aex.Message.Contains("Invalid provider type specified."))
                        throw new CryptographicException("CNG certificates and keys are not yet supported: " + aex.Message);
                    else
                        throw new Exception(exLine);
                }
            }
        }
    }

}
