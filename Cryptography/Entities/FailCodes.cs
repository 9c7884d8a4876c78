namespace Cryptography.Entities
{
    /// <summary>
    /// Result codes set on CertificateInfo.State; 0 to 5 match the codes of ExtractAndEncryptPrivateKey.
    /// </summary>
    public static class FailCodes
    {
        public const int Success = 0;
        public const int PrivateKeyInvalidPassword = 1;
        public const int PrivateKeyRestoreFailed = 2;
        public const int PrivateKeyToMemoryFailure = 3;
        public const int PrivateKeyValidationFailed = 4;
        public const int SaveEncryptedPrivateKeyFailed = 5;
        public const int NoCertificateError = 6;
        public const int PrivateKeyFileError = 7;
        public const int PfxCreationFailed = 8;
    }
}
