using System;

namespace Resto.Front.Api.LorreTra.Certificates.Vault {
    /// <summary>
    /// Handlers catching GalroTorCertificateException also receive these vault failures.
    /// </summary>
    internal class VaultCertificateException : GalroTorCertificateException {
        public VaultCertificateException(string message) : base(message) { }

        /// <summary>
        /// Keeps the underlying cause available as InnerException.
        /// </summary>
        public VaultCertificateException(string message, Exception innerException) : base(message, innerException) { }
    }
}
