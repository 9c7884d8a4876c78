/*
 * Turns a password-protected PKCS#12 key file and its certificate into a private key file whose
 * RSA parameters are each encrypted under a fixed embedded RSA key, and later reads such files
 * back to produce RSA signatures. An import runs as a chain: openssl converts the key to PEM and
 * then to a text dump, ReadPrivateKey parses that dump into RSAParameters, the result is checked
 * against the certificate's public key and written line by line, and the full variant also builds
 * a new PFX and loads it into memory. Steps pass their results through instance fields and through
 * working files named by the shared Constants object, so they must run in the order shown. The
 * privateKeyLength field links everything: it selects the 1024 or 2048 bit wrapping key, the byte
 * counts used to split and reassemble Modulus and D, and the length signatures are cut to.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Cryptography.Configuration;
using Cryptography.Entities;
/////////////////////////////////////////////////////////////////
////////This component extracts the private key of a file
////////and store it in an XML string.This XML string
////////contain Modulus , Exponent and D values of the
////////RSAParameters data structure. It also extracts the 
////////certificate of the same file and stores it to a 
////////binary string. These two data is served to the DB
////////For the rest of the other system tasks.
/////////////////////////////////////////////////////////////////

namespace Cryptography.Components
{
    /// <summary>
    /// Instances keep state from the last import (key length, parsed parameters, certificate,
    /// output path), so a later signing call on the same instance uses the key length found during
    /// that import.
    /// </summary>
    public class FirebirdCryptography
    {
        /// <summary>
        /// Private key parsed from the openssl text dump. ExtractPrivateKeyToMemory fills it,
        /// SaveEncryptedPrivateKey reads it, and CleanupResources resets it to an empty structure
        /// at the start of each import.
        /// </summary>
        private RSAParameters rsaParam;
        /// <summary>
        /// Expiry written into the key file: the caller's date if given, otherwise the
        /// certificate's NotAfter. It holds DateTime.MinValue between CleanupResources and
        /// ExtractCertificateInformation.
        /// </summary>
        private DateTime localDateOfExpiry;
        /// <summary>
        /// Starts as a fixed value set by CleanupResources, then gains characters picked from the
        /// certificate serial number. It is stored ASCII-encoded as the last line of the key file.
        /// </summary>
        private string serialNumber;
        /// <summary>
        /// Certificate loaded by ExtractCertificateInformation. ValidateEncryptedPrivateKey uses
        /// its public key and SaveEncryptedPrivateKey(CertificateInfo) uses its raw DER bytes.
        /// CleanupResources does not reset it.
        /// </summary>
        private X509Certificate2 cert;
        /// <summary>
        /// Supplies the working file paths and openssl argument fragments used by every step.
        /// ExtractAndEncryptPrivateKeyEx overwrites its PRIVATE_FKEY_FILE with the caller's target
        /// path, and that value stays for later calls on this instance.
        /// </summary>
        private Constants constants;
        /// <summary>
        /// Bytes of the PFX built by CreatePfxFile. ReadPfxFileIntoDatabase fills it, and it is
        /// copied to the result only on full success.
        /// </summary>
        private byte[] pfxFile;
        /// <summary>
        /// RSA key size in bits. Only the value 2048 selects the 2048 bit wrapping key; any other
        /// value uses the 1024 bit one. Modulus and D halves are privateKeyLength/16 bytes and
        /// signatures are cut to privateKeyLength/8 bytes, so this must match the key actually
        /// stored.
        /// </summary>
        private int privateKeyLength = 1024;




        /// <summary>
        /// Creates the Constants object that supplies paths and arguments, and sets the default key
        /// size of 1024 bits.
        /// </summary>
        public FirebirdCryptography()
        {
            constants = new Constants();
            PrivateKeySize = 1024;
        }

        /// <summary>
        /// On a fresh instance, set this to the stored key's size before EncryptData,
        /// EncryptDataSHA1, EncryptDataSHA256, GetDateOfExpiry or GetNoCertificate.
        /// DeserializePrivateKey picks the wrapping key and split lengths from it, so a 2048 bit
        /// key file read with the default 1024 cannot be decrypted. An import overwrites it with
        /// the length parsed from the key.
        /// </summary>
        public int PrivateKeySize {

            get
            {
                return privateKeyLength;
            }
            set
            {
                privateKeyLength = value;
            }
        }
        /// <summary>
        /// Before, only the number
        /// was returned to indicate
        /// whether the method passed
        /// or failed. But now, other
        /// values of importance
        /// were incorporated in the
        /// certificateinformation class.
        /// and the retruning type is now
        /// held in this class.
        /// </summary>
        public CertificateInfo ExtractAndEncryptPrivateKeyEx(string privateKeyFilePath, string privateKeyPassword,
    string certificateFilePath, DateTime? dateOfExpiry)
        {
            try
            {
                // Resets per-import state first. ExtractCertificateInformation appends to
                // serialNumber, so without this a second import on the same instance would carry
                // the previous serial characters.
                CleanupResources();
                var res = new CertificateInfo();
                
                // Points the encrypted key output at the path carried by the result object.
                // SaveEncryptedPrivateKey writes there, and RemoveExtractedFiles never deletes it,
                // so it is the lasting product of the import.
                constants.PRIVATE_FKEY_FILE = res.ResultKeyFile;

                // Each step runs only when the previous one succeeded, and the first failure
                // decides res.State. The steps share data through fields and working files, so
                // their order cannot change. For example, a wrong password makes openssl exit
                // nonzero in ExtractPrivateKey, and res comes back with PrivateKeyInvalidPassword
                // and no other fields filled.
                if (ExtractPrivateKey(privateKeyFilePath, privateKeyPassword))
                {
                    if (RestorePrivateKey())
                    {
                        // Parses the key text dump. This also updates privateKeyLength and
                        // res.PrivateKeyLength, which every later step relies on.
                        if (ExtractPrivateKeyToMemory(res))
                        {
                            // Must run before ValidateEncryptedPrivateKey and
                            // SaveEncryptedPrivateKey, which read the cert, localDateOfExpiry and
                            // serialNumber fields that it sets.
                            ExtractCertificateInformation(certificateFilePath, dateOfExpiry);
                            // Confirms the parsed private key matches the certificate's public key
                            // by a sign-and-verify round trip. A mismatch gives
                            // PrivateKeyValidationFailed, while an unusable certificate key throws
                            // instead.
                            if (ValidateEncryptedPrivateKey())
                            {
                                // Writes the twelve-line encrypted key file and sets res.Data to
                                // the base64 DER certificate. This overload reports errors by
                                // throwing rather than by returning false.
                                if (SaveEncryptedPrivateKey(res))
                                {
                                    // Converts the certificate file to PEM with openssl so it can
                                    // be combined with the private key PEM.
                                    if (ExtractCertificate(certificateFilePath))
                                    {                                        
                                        // Builds a new PFX from the private key PEM and the
                                        // certificate PEM, protected with the same password that
                                        // opened the input file.
                                        if (CreatePfxFile(privateKeyPassword))
                                        {
                                            //Now that the pfx file has been created, read it into the database.
                                            if (ReadPfxFileIntoDatabase())
                                            {
                                                // Only the fully successful path fills these fields.
                                                // Failure paths return res with State set, plus
                                                // whatever earlier steps already wrote, such as
                                                // PrivateKeyLength or Data.
                                                res.SerialNumber = serialNumber;
                                                res.ValidFrom = cert.NotBefore;
                                                res.ValidTo = cert.NotAfter;
                                                res.State = FailCodes.Success;
                                                res.PfxFile = pfxFile;
                                            }
                                            else
                                            {
                                                //This failure is due to an inability to read the pfx into the database.
                                                res.State = FailCodes.PfxCreationFailed;
                                            }
                                        }
                                        else
                                        {
                                            res.State = FailCodes.PrivateKeyFileError;
                                        }
                                    }
                                    else
                                    {
                                        res.State = FailCodes.NoCertificateError;
                                    }
                                }
                                else
                                {
                                    res.State = FailCodes.SaveEncryptedPrivateKeyFailed;
                                }
                            }
                            else
                            {
                                res.State = FailCodes.PrivateKeyValidationFailed;
                            }
                        }
                        else
                        {
                            //private key to memory failure
                            res.State = FailCodes.PrivateKeyToMemoryFailure;
                        }
                    }
                    else
                    {
                        //This failure is due to an inability to restore a private key.
                        res.State = FailCodes.PrivateKeyRestoreFailed;
                    }
                }
                else
                {
                    res.State = FailCodes.PrivateKeyInvalidPassword;
                }
                return res;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // Runs on success, on a failure code and on an exception alike, so the copied key,
                // PEM, text dump, XML and PFX working files do not outlive the call. The encrypted
                // key file is not among them.
                RemoveExtractedFiles();
            }
        }
        /// <summary>
        /// Shorter variant of the import that stops after writing the encrypted key file; it does
        /// not convert the certificate, build a PFX or report certificate details. The key file
        /// goes to whatever path constants.PRIVATE_FKEY_FILE holds at the time, including one left
        /// by an earlier ExtractAndEncryptPrivateKeyEx call on this instance. Returns Success
        /// unless a step fails.
        /// </summary>
        public int ExtractAndEncryptPrivateKey(string privateKeyFilePath, string privateKeyPassword, string certificateFilePath,DateTime? dateOfExpiry)
        {
            try
            {
                int result = FailCodes.Success;
                CleanupResources();
                if (ExtractPrivateKey(privateKeyFilePath, privateKeyPassword))
                {
                    if (RestorePrivateKey())
                    {
                        // Passing null skips recording the key length in a CertificateInfo;
                        // privateKeyLength is still updated.
                        if (ExtractPrivateKeyToMemory(null))
                        {
                            ExtractCertificateInformation(certificateFilePath, dateOfExpiry);
                            if (ValidateEncryptedPrivateKey())
                            {
                                // This overload catches its own errors and returns false, which
                                // becomes SaveEncryptedPrivateKeyFailed.
                                if (!SaveEncryptedPrivateKey())
                                {
                                    result = FailCodes.SaveEncryptedPrivateKeyFailed;
                                }
                            }

                            else
                            {
                                result = FailCodes.PrivateKeyValidationFailed;
                            }

                        }
                        else
                        {
                            result = FailCodes.PrivateKeyToMemoryFailure;
                        }
                    }
                    else
                    {
                        result = FailCodes.PrivateKeyRestoreFailed;
                    }
                }
                else
                {
                    result = FailCodes.PrivateKeyInvalidPassword;
                }
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                RemoveExtractedFiles();
            }
        }


        /// <summary>
        /// This method encrypts data with the private key so that it can be
        /// decrypted using the X509Certificate.By default the algorithm is MD5.
        /// </summary>
        /// <param name="data2Encrypt">The data to be encrypted.</param>
        /// <param name="privateKeyConfigFilePath">The xml string of the private key generated by the exctractprivatekey component</param>
        /// <returns></returns>
        public string EncryptData(string data2Encrypt, string privateKeyConfigFilePath)
        {
            PrivateKeyConfigurationEntity pkce;
            string signedString = "";
            try
            {
                // Decrypts the whole key file with the wrapping key chosen by privateKeyLength. A
                // file written for another key size cannot be read unless PrivateKeySize was set
                // first.
                pkce = DeserializePrivateKey(privateKeyConfigFilePath);
                var rsaPriv = new RSACryptoServiceProvider();
                rsaPriv.ImportParameters(pkce.RsaParam);
                byte[] data2SignArray;
                data2SignArray = Encoding.UTF8.GetBytes(data2Encrypt);
                var md5 = new MD5CryptoServiceProvider();

                // SignData hashes the UTF-8 bytes with MD5 and signs them with PKCS#1 v1.5, so the
                // output is a signature that a holder of the certificate can verify. The signature
                // is as long as the modulus in bytes, and the count privateKeyLength/8 must not
                // exceed it. For a 1024 bit key, 128 bytes are encoded into 172 base64 characters;
                // a privateKeyLength larger than the key makes Convert.ToBase64String throw.
                signedString = Convert.ToBase64String(rsaPriv.SignData(data2SignArray, md5), 0, privateKeyLength / 8);//original 128
            }
            catch (Exception ex)
            {
                throw;
            }
            return signedString;
        }

        /// <summary>
        /// This method encrypts data with the private key so that it can be
        /// decrypted using the X509Certificate.By default the algorithm is SHA1.
        /// </summary>
        /// <param name="data2Encrypt">The data to be encrypted.</param>
        /// <param name="privateKeyConfigFilePath">The xml string of the private key generated by the exctractprivatekey component</param>
        /// <returns></returns>
        public string EncryptDataSHA1(string data2Encrypt, string privateKeyConfigFilePath)
        {
            PrivateKeyConfigurationEntity pkce;
            string signedString = "";
            try
            {
                pkce = DeserializePrivateKey(privateKeyConfigFilePath);
                var rsaPriv = new RSACryptoServiceProvider();
                rsaPriv.ImportParameters(pkce.RsaParam);
                byte[] data2SignArray;
                data2SignArray = Encoding.UTF8.GetBytes(data2Encrypt);
                var sha1 = new SHA1CryptoServiceProvider();

                // Same as EncryptData except that the digest is SHA-1. A verifier must also use
                // SHA-1, since an MD5 signature over the same text will not match.
                signedString = Convert.ToBase64String(rsaPriv.SignData(data2SignArray, sha1), 0, privateKeyLength / 8);//original 128
            }
            catch (Exception ex)
            {
                throw;
            }
            return signedString;
        }

        /// <summary>
        /// This method encrypts data with the private key so that it can be
        /// decrypted using the X509Certificate.By default the algorithm is SHA256.
        /// </summary>
        /// <param name="data2Encrypt">The data to be encrypted.</param>
        /// <param name="privateKeyConfigFilePath">The xml string of the private key generated by the exctractprivatekey component</param>
        /// <returns></returns>
        public string EncryptDataSHA256(string data2Encrypt, string privateKeyConfigFilePath)
        {
            PrivateKeyConfigurationEntity pkce;
            string signedString = "";
            try
            {
                pkce = DeserializePrivateKey(privateKeyConfigFilePath);
                var rsaPriv = new RSACryptoServiceProvider();
                rsaPriv.ImportParameters(pkce.RsaParam);
                byte[] data2SignArray;
                data2SignArray = Encoding.UTF8.GetBytes(data2Encrypt);
                var sha256 = new SHA256CryptoServiceProvider();

                // Same signing path with a SHA-256 digest. The output length still comes from
                // privateKeyLength/8; for example, 256 bytes for 2048 bits give a 344-character
                // base64 string.
                signedString = Convert.ToBase64String(rsaPriv.SignData(data2SignArray, sha256), 0, privateKeyLength / 8);//original 128
            }
            catch (Exception ex)
            {
                throw;
            }
            return signedString;
        }

        /// <summary>
        /// Decrypts the whole key file just to return the expiry from its eleventh line. That value
        /// is the caller-supplied date or the certificate's NotAfter captured at import. Errors
        /// from reading, decrypting or deserializing propagate to the caller.
        /// </summary>
        public DateTime GetDateOfExpiry(string privateKeyConfigFilePath)
        {
            PrivateKeyConfigurationEntity pkce;
            try
            {
                pkce = DeserializePrivateKey(privateKeyConfigFilePath);
            }
            catch (Exception ex)
            {
                throw;
            }
            return pkce.DateOfExpire;
        }

        /// <summary>
        /// Returns the twelfth line of the key file: the serial-derived string built during import,
        /// decoded as ASCII and trimmed of surrounding whitespace.
        /// </summary>
        public string GetNoCertificate(string privateKeyConfigFilePath)
        {
            PrivateKeyConfigurationEntity pkce;
            try
            {
                pkce = DeserializePrivateKey(privateKeyConfigFilePath);
            }
            catch (Exception ex)
            {
                throw;
            }
            return pkce.NoCertificate;
        }

        #region Private Methods
        /// <summary>
        /// Resets the per-import fields that later steps append to or read. cert, pfxFile and
        /// privateKeyLength are left as they are.
        /// </summary>
        private void CleanupResources()
        {
            // serialNumber starts from this fixed two-byte value on every import, and
            // ExtractCertificateInformation appends serial characters to it.
            serialNumber = UTF8Encoding.ASCII.GetString(new byte[] { 0xA5, 0x00 });
            rsaParam = new RSAParameters();
            localDateOfExpiry = DateTime.MinValue;            
        }

        //This method uses the OpenSSL service to extract the private key from the p12 or pfx file..
        //It copies the given private key to the working directory..
        //Then it creates and save the resulting private key in PEM format..
        private bool ExtractPrivateKey(string privateKeyFilePath, string privateKeyPassword)
        {
            var validPassword = false;
            // Quoting keeps spaces or quotes in the password from splitting the openssl command
            // line. A password without such characters passes through unchanged.
            privateKeyPassword = EscapeArgument(privateKeyPassword);

            // Overwrites any earlier working copy, so a file left from an earlier run does not
            // block the import. A missing source file throws, and the import ends through the
            // caller's finally.
            File.Copy(privateKeyFilePath, constants.PRIVATE_KEY_FILE, true);
            // The pass: prefix stays outside the quotes. A password with a space becomes pass:"my
            // pass", which Windows argument parsing joins into the single argument pass:my pass.
            var arguments = constants.OPENSSL_PFX2PEM_ARGS + EscapeArgument(constants.PRIVATE_KEY_FILE) + " -passin pass:" + privateKeyPassword + " -out " + EscapeArgument(constants.PRIVATE_PEM_FILE);
            var openssl = new ProcessStartInfo(constants.OPENSSL_EXE, arguments) { WindowStyle = ProcessWindowStyle.Hidden };
            var proc = Process.Start(openssl);
            // Polls HasExited until openssl finishes, because ExitCode may only be read after the
            // process has exited.
            do { } while (!proc.HasExited);

            // Any nonzero exit is reported as an invalid password by the callers, whether the
            // cause is a wrong password or a damaged file.
            if (proc.ExitCode == 0)
            {
                validPassword = true;
            }

            return validPassword;
        }
        /// <summary>
        /// Copies the certificate to its working path and has openssl write it as PEM; returns true
        /// only on exit code 0. Unlike ExtractPrivateKey, no password is passed.
        /// </summary>
        private bool ExtractCertificate(string certificateFilePath)
        {
            var isSuccess = false;
            File.Copy(certificateFilePath, constants.CERTIFICATE_FILE, true);
            var arguments = constants.OPENSSL_PFX2PEM_ARGS2 + EscapeArgument(constants.CERTIFICATE_FILE) + " -out " + EscapeArgument(constants.CERTIFICATE_PEM_FILE);
            var openssl = new ProcessStartInfo(constants.OPENSSL_EXE, arguments) { WindowStyle = ProcessWindowStyle.Hidden };
            var proc = Process.Start(openssl);
            do { } while (!proc.HasExited);

            if (proc.ExitCode == 0)
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// Builds the output PFX from the two PEM files written earlier, so ExtractPrivateKey and
        /// ExtractCertificate must both have succeeded. The argument fragments from Constants sit
        /// between the quoted paths and the password in this fixed order.
        /// </summary>
        private bool CreatePfxFile(string password)
        {
            var isSuccess = false;

            var arguments = constants.OPENSSL_PEM2PFX_ARGS + EscapeArgument(constants.CERTIFICATE_PFX_FILE)
                                                           + constants.OPENSSL_PEM2PFX_ARGS2 + EscapeArgument(constants.PRIVATE_PEM_FILE)
                                                           + constants.OPENSSL_PEM2PFX_ARGS3 + EscapeArgument(constants.CERTIFICATE_PEM_FILE)
                                                           + constants.OPENSSL_PEM2PFX_ARGS4 + EscapeArgument(password);

            var openssl = new ProcessStartInfo(constants.OPENSSL_EXE, arguments) { WindowStyle = ProcessWindowStyle.Hidden };
            var proc = Process.Start(openssl);
            do { } while (!proc.HasExited);

            if (proc.ExitCode == 0)
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        //This method quotes a value when needed so that it is passed as a single command line argument..
        private static string EscapeArgument(string value)
        {
            // Null, empty, and values with no space, tab, double quote, backslash or apostrophe
            // are returned as is; for example, a file name without spaces needs no quotes.
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"', '\\', '\'' }) < 0)
            {
                return value;
            }

            // Follows the Windows argument rules: backslashes are literal unless they come before
            // a double quote, so they are doubled only before a quote or before the closing quote.
            // For example, a"b becomes "a\"b", and C:\My Dir\ becomes "C:\My Dir\\".
            var sb = new StringBuilder("\"");
            // Counts a run of backslashes without writing them yet, since how many to emit depends
            // on the character that follows.
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // n backslashes before a quote become 2n+1: 2n for the literal backslashes and
                    // one to escape the quote itself.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not read as an escaped
            // quote; one trailing backslash becomes two.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }


        /// <summary>
        /// Loads the PFX built by CreatePfxFile into pfxFile. It writes nothing anywhere else; the
        /// caller only copies the bytes into the result. Any I/O error, such as a missing file,
        /// returns false.
        /// </summary>
        private bool ReadPfxFileIntoDatabase()
        {
            bool result = false;
            try
            {
                using (FileStream fs = new FileStream(constants.CERTIFICATE_PFX_FILE, FileMode.Open, System.IO.FileAccess.Read))
                {
                    pfxFile = new byte[fs.Length];
                    fs.Read(pfxFile, 0, pfxFile.Length);
                    fs.Close();
                }
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            
            return result;
        }


        /// <summary>
        /// Has openssl turn the private PEM into the text dump that ReadPrivateKey parses. Exit
        /// code 0 means success, and exceptions such as a missing openssl executable become false.
        /// </summary>
        private bool RestorePrivateKey()
        {
            bool isValid;
            try
            {
                isValid = false;
                var arguments = constants.OPENSSL_PEM2TXT_ARGS + EscapeArgument(constants.PRIVATE_PEM_FILE) + constants.OPENSSL_PEM2TXT_ARGS2 + EscapeArgument(constants.PRIVATE_TXT_FILE);
                var openssl = new ProcessStartInfo(constants.OPENSSL_EXE, arguments) { WindowStyle = ProcessWindowStyle.Hidden };
                var proc = Process.Start(openssl);
                // WaitForExit already blocks until the process ends, so the polling loop after it
                // returns at once.
                proc.WaitForExit();
                do { } while (!proc.HasExited);

                if (proc.ExitCode == 0)
                {
                    isValid = true;
                }
            }
            catch (Exception ex)
            {
                isValid = false;
            }
            return isValid;
        }


        /// <summary>
        /// Parses the text dump into the rsaParam field and loads it into an RSA provider.
        /// ImportParameters rejects parameters whose lengths do not fit together, so a bad parse
        /// surfaces here as an exception. Failures reach the caller as rethrown exceptions rather
        /// than as false.
        /// </summary>
        private bool ExtractPrivateKeyToMemory(CertificateInfo certInfo)
        {
            bool result;
            try
            {
                result = true;
                rsaParam = new RSAParameters();
                
                var rsa = new RSACryptoServiceProvider();

                //Read the data..
                TextWriter txt = new StreamWriter(constants.PRIVATE_XML_FILE);                
                // Also updates privateKeyLength, and certInfo.PrivateKeyLength when given, from
                // the dump's first line.
                rsaParam = ReadPrivateKey(certInfo);
                rsa.ImportParameters(rsaParam);
                // ToXmlString(true) includes the private parts. The XML goes to a working file
                // that RemoveExtractedFiles deletes at the end of the import.
                var privateKeyXmlString = rsa.ToXmlString(true);
                txt.Write(privateKeyXmlString);
                txt.Close();

            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }
            return result;
        }

        //We will need to get the certificate in base64 format to store in the EDRMS system..
        public string GetBase64Certificate(string CertificateFileName)
        {
            X509Certificate2 certificate = new X509Certificate2(CertificateFileName);
            // GetRawCertData returns the DER encoding, so the result is the certificate as base64
            // text without PEM header lines. This is the same form SaveEncryptedPrivateKey puts in
            // CertificateInfo.Data.
            byte[] ret = certificate.GetRawCertData();
            return Convert.ToBase64String(ret, 0, ret.Length);
        }


        //Modified to be used when to get the date from the API through the calling assembly..
        private bool ExtractCertificateInformation(string certificateFilePath, DateTime? dateOfExpiry)
        {
            bool result;
            try
            {
                result = true;
                // Loads the certificate from the file path. An unreadable file throws, and the
                // catch turns that into false.
                cert = new X509Certificate2(certificateFilePath);

                // An explicit date takes priority; with null, the certificate's own end of
                // validity is stored.
                if (dateOfExpiry != null)
                {
                    localDateOfExpiry = (DateTime)dateOfExpiry;
                }
                else
                {
                    localDateOfExpiry = cert.NotAfter;
                }
                // Takes every second character of the serial number's hex string, starting at the
                // second, within its first 40 characters. For "0A1B2C" the loop reads indices 1, 3
                // and 5 and appends "ABC". The string has two characters per byte, so i + 1 always
                // stays inside it.
                for (int i = 0; i < 40 && i < cert.SerialNumber.Length; i += 2)
                {
                    serialNumber = serialNumber + cert.SerialNumber.Substring(i + 1, 1);
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;

        }



        //Here the result is written in an encrypted file..
        //the modulus, P and Q, and exponent and D, respectively, and InverseQ are encrypted in separate key..
        //the first half of the modulus is encrypted first..
        //so that each part fits the key of the same length..
        private bool SaveEncryptedPrivateKey(CertificateInfo certInfo)
        {
            StreamWriter txt = null;
            RSACryptoServiceProvider rsa;
            int index;
            RSAParameters rsaParam;
            MemoryStream ms;
            byte[] modulus1Array;
            byte[] modulus2Array;
            byte[] d1Array;
            byte[] d2Array;
            byte[] modulus1EncryptedArray;
            byte[] modulus2EncryptedArray;
            byte[] exponentEncryptedArray;
            byte[] d1EncryptedArray;
            byte[] d2EncryptedArray;
            byte[] pEncryptedArray;
            byte[] qEncryptedArray;
            byte[] dpEncryptedArray;
            byte[] dqEncryptedArray;
            byte[] inverseQEncryptedArray;
            byte[] dateOfExpiryEncryptedArray;
            byte[] noCertificateEncryptedArray;
            string stringModulus1Encrypted;
            string stringModulus2Encrypted;
            string stringExponentEncrypted;
            string stringD1Encrypted;
            string stringD2Encrypted;
            string stringPEncrypted;
            string stringQEncrypted;
            string stringDpEncrypted;
            string stringDqEncrypted;
            string stringInverseQEncrypted;
            string stringDateOfExpiryEncrypted;
            string stringNoCertificateEncrypted;
            byte[] rawCertificate;
            string rawCertificateString;
            bool result;
            try
            {
                result = true;
                // Picks the wrapping key by key size. With 2048 bits each half of the modulus or D
                // is 128 bytes, too large for the 1024 bit wrapping key, which under PKCS#1 v1.5
                // padding takes at most 117 bytes per Encrypt call.
                rsa = privateKeyLength == 2048 ? GetRsaCspKeyEx() : GetRsaCspKey();

                rsaParam = new RSAParameters();
                // BinaryFormatter is used only for the expiry DateTime. DeserializePrivateKey
                // reads it back with a binder that accepts DateTime alone.
                var bin = new BinaryFormatter();
                ms = new MemoryStream();
                // Opening the writer creates or truncates the target file at once, so a failure
                // later in this method leaves a partial or empty file at that path.
                txt = new StreamWriter(constants.PRIVATE_FKEY_FILE);

                // Half the key size in bytes: 1024 bits gives 64-byte halves, and 2048 bits gives
                // 128.
                modulus1Array = new byte[privateKeyLength / 2 / 8];
                modulus2Array = new byte[privateKeyLength / 2 / 8];
                d1Array = new byte[privateKeyLength / 2 / 8];
                d2Array = new byte[privateKeyLength / 2 / 8];

                // Copies the field into the local of the same name; from here on, rsaParam means
                // the key parsed by ExtractPrivateKeyToMemory.
                rsaParam = this.rsaParam;
                var nocertificateArray = Encoding.ASCII.GetBytes(serialNumber);
                //This is to serialize..
                bin.Serialize(ms, localDateOfExpiry);
                var dateOfExpiryArray = ms.ToArray();
                // Splits Modulus and D into first and second halves; for 1024 bits that is bytes
                // 0–63 and 64–127. Both arrays must hold at least privateKeyLength/8 bytes, which
                // TrimExtractRsaString ensures by returning exactly that length.
                for (index = 0; index < privateKeyLength / 2 / 8; index++)
                {

                    modulus1Array[index] = rsaParam.Modulus[index];
                    modulus2Array[index] = rsaParam.Modulus[index + privateKeyLength / 2 / 8];
                    d1Array[index] = rsaParam.D[index];
                    d2Array[index] = rsaParam.D[index + privateKeyLength / 2 / 8];

                }

                // Each value is encrypted separately with PKCS#1 v1.5 padding, because false turns
                // OAEP off. The padding is random, so the file content differs on every run even
                // for the same key. Each piece must be at least 11 bytes shorter than the wrapping
                // key: Exponent is 3 bytes, and P, Q, DP, DQ and InverseQ are half the key size.
                modulus1EncryptedArray = rsa.Encrypt(modulus1Array, false);
                modulus2EncryptedArray = rsa.Encrypt(modulus2Array, false);
                exponentEncryptedArray = rsa.Encrypt(rsaParam.Exponent, false);

                d1EncryptedArray = rsa.Encrypt(d1Array, false);
                d2EncryptedArray = rsa.Encrypt(d2Array, false);
                pEncryptedArray = rsa.Encrypt(rsaParam.P, false);
                qEncryptedArray = rsa.Encrypt(rsaParam.Q, false);
                dpEncryptedArray = rsa.Encrypt(rsaParam.DP, false);
                dqEncryptedArray = rsa.Encrypt(rsaParam.DQ, false);
                inverseQEncryptedArray = rsa.Encrypt(rsaParam.InverseQ, false);

                // The serialized DateTime and the ASCII serial string are encrypted the same way,
                // so each must also fit in one block.
                dateOfExpiryEncryptedArray = rsa.Encrypt(dateOfExpiryArray, false);
                noCertificateEncryptedArray = rsa.Encrypt(nocertificateArray, false);


                stringModulus1Encrypted = Convert.ToBase64String(modulus1EncryptedArray, 0, modulus1EncryptedArray.Length);
                stringModulus2Encrypted = Convert.ToBase64String(modulus2EncryptedArray, 0, modulus2EncryptedArray.Length);
                stringExponentEncrypted = Convert.ToBase64String(exponentEncryptedArray, 0, exponentEncryptedArray.Length);

                stringD1Encrypted = Convert.ToBase64String(d1EncryptedArray, 0, d1EncryptedArray.Length);
                stringD2Encrypted = Convert.ToBase64String(d2EncryptedArray, 0, d2EncryptedArray.Length);
                stringPEncrypted = Convert.ToBase64String(pEncryptedArray, 0, pEncryptedArray.Length);
                stringQEncrypted = Convert.ToBase64String(qEncryptedArray, 0, qEncryptedArray.Length);
                stringDpEncrypted = Convert.ToBase64String(dpEncryptedArray, 0, dpEncryptedArray.Length);
                stringDqEncrypted = Convert.ToBase64String(dqEncryptedArray, 0, dqEncryptedArray.Length);
                stringInverseQEncrypted = Convert.ToBase64String(inverseQEncryptedArray, 0, inverseQEncryptedArray.Length);
                stringDateOfExpiryEncrypted = Convert.ToBase64String(dateOfExpiryEncryptedArray, 0, dateOfExpiryEncryptedArray.Length);
                stringNoCertificateEncrypted = Convert.ToBase64String(noCertificateEncryptedArray, 0, noCertificateEncryptedArray.Length);

                //Added to get the certificateinformation from cert after all else was done. 
                rawCertificate = cert.GetRawCertData();
                rawCertificateString = Convert.ToBase64String(rawCertificate, 0, rawCertificate.Length);
                // certInfo must not be null here; a null reference throws and is rethrown to the
                // import. The parameterless overload serves callers without a result object.
                certInfo.Data = rawCertificateString;

                //This is to write to file..
                txt.WriteLine(stringModulus1Encrypted);
                // The line order is the file format: modulus halves, exponent, D halves, P, Q, DP,
                // DQ, InverseQ, expiry, serial string. DeserializePrivateKey reads the lines back
                // by position, so both methods must change together.
                txt.WriteLine(stringModulus2Encrypted);
                txt.WriteLine(stringExponentEncrypted);

                txt.WriteLine(stringD1Encrypted);
                txt.WriteLine(stringD2Encrypted);
                txt.WriteLine(stringPEncrypted);
                txt.WriteLine(stringQEncrypted);
                txt.WriteLine(stringDpEncrypted);
                txt.WriteLine(stringDqEncrypted);
                txt.WriteLine(stringInverseQEncrypted);
                txt.WriteLine(stringDateOfExpiryEncrypted);
                txt.WriteLine(stringNoCertificateEncrypted);
                // Close flushes the buffered lines; without it the file could be left empty.
                txt.Close();
            }
            catch (Exception ex)
            {
                // Closes the writer so the partial file is released before the exception goes to
                // the caller.
                if (txt != null)
                {
                    txt.Close();
                }
                throw ex;
            }
            return result;
        }

        //Here the result is written in an encrypted file..
        //the modulus, P and Q, and exponent and D, respectively, and InverseQ are encrypted in separate key..
        //the first half of the modulus is encrypted first..
        //so that each part fits the key of the same length..
        private bool SaveEncryptedPrivateKey()
        {
            StreamWriter txt = null;
            RSACryptoServiceProvider rsa;
            int index;
            RSAParameters rsaParam;
            MemoryStream ms;
            byte[] modulus1Array;
            byte[] modulus2Array;
            byte[] d1Array;
            byte[] d2Array;
            byte[] modulus1EncryptedArray;
            byte[] modulus2EncryptedArray;
            byte[] exponentEncryptedArray;
            byte[] d1EncryptedArray;
            byte[] d2EncryptedArray;
            byte[] pEncryptedArray;
            byte[] qEncryptedArray;
            byte[] dpEncryptedArray;
            byte[] dqEncryptedArray;
            byte[] inverseQEncryptedArray;
            byte[] dateOfExpiryEncryptedArray;
            byte[] noCertificateEncryptedArray;
            string stringModulus1Encrypted;
            string stringModulus2Encrypted;
            string stringExponentEncrypted;
            string stringD1Encrypted;
            string stringD2Encrypted;
            string stringPEncrypted;
            string stringQEncrypted;
            string stringDpEncrypted;
            string stringDqEncrypted;
            string stringInverseQEncrypted;
            string stringDateOfExpiryEncrypted;
            string stringNoCertificateEncrypted;
            bool result;
            try
            {
                result = true;
                // Writes the same twelve-line format as the CertificateInfo overload but sets no
                // certificate data and does not use cert.
                rsa = privateKeyLength == 2048 ? GetRsaCspKeyEx() : GetRsaCspKey();

                rsaParam = new RSAParameters();
                var bin = new BinaryFormatter();
                ms = new MemoryStream();
                txt = new StreamWriter(constants.PRIVATE_FKEY_FILE);

                modulus1Array = new byte[privateKeyLength / 2 / 8];
                modulus2Array = new byte[privateKeyLength / 2 / 8];
                d1Array = new byte[privateKeyLength / 2 / 8];
                d2Array = new byte[privateKeyLength / 2 / 8];

                rsaParam = this.rsaParam;
                var noCertificateArray = Encoding.ASCII.GetBytes(serialNumber);
                //This is to serialize..
                bin.Serialize(ms, localDateOfExpiry);
                var dateOfExpiryArray = ms.ToArray();
                for (index = 0; index < privateKeyLength / 2 / 8; index++)
                {

                    modulus1Array[index] = rsaParam.Modulus[index];
                    modulus2Array[index] = rsaParam.Modulus[index + privateKeyLength / 2 / 8];
                    d1Array[index] = rsaParam.D[index];
                    d2Array[index] = rsaParam.D[index + privateKeyLength / 2 / 8];

                }

                modulus1EncryptedArray = rsa.Encrypt(modulus1Array, false);
                modulus2EncryptedArray = rsa.Encrypt(modulus2Array, false);
                exponentEncryptedArray = rsa.Encrypt(rsaParam.Exponent, false);

                d1EncryptedArray = rsa.Encrypt(d1Array, false);
                d2EncryptedArray = rsa.Encrypt(d2Array, false);
                pEncryptedArray = rsa.Encrypt(rsaParam.P, false);
                qEncryptedArray = rsa.Encrypt(rsaParam.Q, false);
                dpEncryptedArray = rsa.Encrypt(rsaParam.DP, false);
                dqEncryptedArray = rsa.Encrypt(rsaParam.DQ, false);
                inverseQEncryptedArray = rsa.Encrypt(rsaParam.InverseQ, false);

                dateOfExpiryEncryptedArray = rsa.Encrypt(dateOfExpiryArray, false);
                noCertificateEncryptedArray = rsa.Encrypt(noCertificateArray, false);


                stringModulus1Encrypted = Convert.ToBase64String(modulus1EncryptedArray, 0, modulus1EncryptedArray.Length);
                stringModulus2Encrypted = Convert.ToBase64String(modulus2EncryptedArray, 0, modulus2EncryptedArray.Length);
                stringExponentEncrypted = Convert.ToBase64String(exponentEncryptedArray, 0, exponentEncryptedArray.Length);

                stringD1Encrypted = Convert.ToBase64String(d1EncryptedArray, 0, d1EncryptedArray.Length);
                stringD2Encrypted = Convert.ToBase64String(d2EncryptedArray, 0, d2EncryptedArray.Length);
                stringPEncrypted = Convert.ToBase64String(pEncryptedArray, 0, pEncryptedArray.Length);
                stringQEncrypted = Convert.ToBase64String(qEncryptedArray, 0, qEncryptedArray.Length);
                stringDpEncrypted = Convert.ToBase64String(dpEncryptedArray, 0, dpEncryptedArray.Length);
                stringDqEncrypted = Convert.ToBase64String(dqEncryptedArray, 0, dqEncryptedArray.Length);
                stringInverseQEncrypted = Convert.ToBase64String(inverseQEncryptedArray, 0, inverseQEncryptedArray.Length);
                stringDateOfExpiryEncrypted = Convert.ToBase64String(dateOfExpiryEncryptedArray, 0, dateOfExpiryEncryptedArray.Length);
                stringNoCertificateEncrypted = Convert.ToBase64String(noCertificateEncryptedArray, 0, noCertificateEncryptedArray.Length);

                //This is to write to file..
                txt.WriteLine(stringModulus1Encrypted);
                txt.WriteLine(stringModulus2Encrypted);
                txt.WriteLine(stringExponentEncrypted);

                txt.WriteLine(stringD1Encrypted);
                txt.WriteLine(stringD2Encrypted);
                txt.WriteLine(stringPEncrypted);
                txt.WriteLine(stringQEncrypted);
                txt.WriteLine(stringDpEncrypted);
                txt.WriteLine(stringDqEncrypted);
                txt.WriteLine(stringInverseQEncrypted);
                txt.WriteLine(stringDateOfExpiryEncrypted);
                txt.WriteLine(stringNoCertificateEncrypted);
                txt.Close();
            }
            catch (Exception ex)
            {
                if (txt != null)
                {
                    txt.Close();
                }
                // Unlike the other overload, the exception is swallowed here, and only false
                // reaches ExtractAndEncryptPrivateKey.
                result = false;
            }
            return result;
        }

        //This method reads the private key from text..
        //returns the read parameters..
        private RSAParameters ReadPrivateKey(CertificateInfo certInfo)
        {
            string value;
            StringBuilder sb;
            TextReader txt;
            string keySize;
            var rsaParameter = new RSAParameters();

            //Read texts from a text type containing the information for the private key..
            //the private key is very important, thereby all testes to see the system's response is done..
            //The assumption here is the privatekey size is the same, but we are still bothered of a
            //privatekey size's changing thereby the system should be ready once this happens..
            //Added to have the length..

            using (TextReader keySizeReader = File.OpenText(constants.PRIVATE_TXT_FILE))
            {
                // Reads only the first line with a separate reader before the main pass.
                keySize = keySizeReader.ReadLine();
            }
            // Takes four characters from offset 14; for a line such as "Private-Key: (2048 bit)"
            // that is "2048". int.Parse accepts trailing whitespace, so "512 " also parses. A line
            // in another layout throws from Substring or int.Parse.
            keySize = keySize.Substring(14, 4);
            // Overwrites the instance's key size, so every later step and later signing calls on
            // this instance follow the parsed key.
            privateKeyLength = int.Parse(keySize);

            if (certInfo != null)
            {
                certInfo.PrivateKeyLength = privateKeyLength;
            }


            // Reopens the dump from the start for the field-by-field pass.
            txt = new StreamReader(constants.PRIVATE_TXT_FILE);

            //Start reading..
            value = txt.ReadLine();
            // Together with the read above, these leave value on the third line, which the loop
            // treats as the first hex line of the modulus.
            value = txt.ReadLine();
            value = txt.ReadLine();
            sb = new StringBuilder();
            // Collects trimmed hex lines until the publicExponent line. The stop labels must
            // appear in this order; otherwise ReadLine eventually returns null and the next
            // StartsWith or comparison fails.
            while (!value.StartsWith("publicExponent:"))
            {
                sb.Append(value.Trim());
                value = txt.ReadLine();
            }

            // The modulus must come out as exactly privateKeyLength/8 bytes, 128 for 1024 bits,
            // whatever sign byte the dump adds.
            rsaParameter.Modulus = TrimExtractRsaString(sb.ToString(), privateKeyLength / 8);
            // The exponent is printed in decimal on its label line. The second space-separated
            // token is parsed, formatted as six hex digits and given colons between byte pairs, so
            // 65537 becomes "010001" and then "01:00:01", the same shape as the hex blocks.
            sb = new StringBuilder(Regex.Replace(int.Parse(value.Split(' ')[1]).ToString("x6"), "(..)(?!$)", "$1:"));
            // The length of 3 matches the six hex digits produced above.
            rsaParameter.Exponent = TrimExtractRsaString(sb.ToString(), 3);
            // Skips the line after the exponent, the label of the next block, and lands on that
            // block's first hex line, which is D.
            value = txt.ReadLine();
            value = txt.ReadLine();
            sb = new StringBuilder();

            // Stop labels here are compared with the whole line, so a label line with extra spaces
            // would not match.
            while (value != "prime1:")
            {
                sb.Append(value.Trim());
                value = txt.ReadLine();
            }
            // D is padded or trimmed to the full key length; P, Q, DP, DQ and InverseQ below use
            // half of it, 64 bytes for 1024 bits.
            rsaParameter.D = TrimExtractRsaString(sb.ToString(), privateKeyLength / 8);
            // After each loop, value holds the label that ended it, so one read moves onto the
            // next block's first hex line.
            value = txt.ReadLine();
            sb = new StringBuilder();
            while (value != "prime2:")
            {
                sb.Append(value.Trim());
                value = txt.ReadLine();
            }
            rsaParameter.P = TrimExtractRsaString(sb.ToString(), privateKeyLength / 16);
            value = txt.ReadLine();
            sb = new StringBuilder();
            while (value != "exponent1:")
            {
                sb.Append(value.Trim());
                value = txt.ReadLine();
            }
            rsaParameter.Q = TrimExtractRsaString(sb.ToString(), privateKeyLength / 16);
            value = txt.ReadLine();
            sb = new StringBuilder();
            while (value != "exponent2:")
            {
                sb.Append(value.Trim());
                value = txt.ReadLine();
            }
            rsaParameter.DP = TrimExtractRsaString(sb.ToString(), privateKeyLength / 16);
            value = txt.ReadLine();
            sb = new StringBuilder();
            while (value != "coefficient:")
            {
                sb.Append(value.Trim());
                value = txt.ReadLine();
            }
            rsaParameter.DQ = TrimExtractRsaString(sb.ToString(), privateKeyLength / 16);
            value = txt.ReadLine();
            sb = new StringBuilder();
            // The last block has no label after it, so it ends at the first line that is not
            // indented or at end of file (null).
            while (value != null && value.StartsWith(" "))
            {
                sb.Append(value.Trim());
                value = txt.ReadLine();
            }
            rsaParameter.InverseQ = TrimExtractRsaString(sb.ToString(), privateKeyLength / 16);

            txt.Close();

            return rsaParameter;

        }
        //This method returns the length, considering the type if the key..
        private int GetPrivateKeyLength(int length, int type)
        {
            int result = 0;
            // Type 1 gives the full key in bytes and type 2 gives half of it: 2048 bits gives 256
            // or 128. Any other type returns 0.
            switch (type)
            {
                case 1:
                    result = length / 8;
                    break;
                case 2:
                    result = length / 16;
                    break;
            }
            return result;
        }

        //This method trims the rsastring and returns a byte array..
        private byte[] TrimExtractRsaString(string value, int length)
        {
            // The result always has exactly length bytes, which keeps field sizes fixed for
            // ImportParameters and for the halving in SaveEncryptedPrivateKey.
            byte[] result = new byte[length];

            string[] elements;
            int position;
            // Input is colon-separated hex byte pairs, and only the last length elements are used.
            elements = value.Split(':');
            //If we have, say 130 but expected 128 then we need
            //to chop off the starting 00 and 20, which are the sign and value of 130
            //respectively..
            position = elements.Length - length;

            // When the dump has fewer bytes than expected, position is negative and the missing
            // leading bytes stay 0. For 63 elements and length 64, position is -1: result[0] stays
            // 0 and result[1..63] take elements 0..62.
            for (int i = 0; i < length; i++)
            {
                // Checks both bounds so a shorter input is left-padded with zeros instead of
                // indexing before the array.
                if ((i + position) >= 0 && (i + position) < elements.Length)
                {
                    // Convert.ToByte with base 16 throws FormatException on anything that is not
                    // hex, including an empty element from a doubled colon.
                    result[i] = Convert.ToByte(elements[i + position], 16);
                }
            }

            return result;
        }


        /// <summary>
        /// Builds the fixed 1024 bit wrapping key used for every key file whose privateKeyLength is
        /// not 2048. SaveEncryptedPrivateKey encrypts with it and DeserializePrivateKey decrypts
        /// with it, so changing any byte below makes every existing key file of that size
        /// unreadable.
        /// </summary>
        private RSACryptoServiceProvider GetRsaCspKey()
        {
            var rsa = new RSACryptoServiceProvider();
            var rsaParam = new RSAParameters();

            //The 1024 bit key material..
            rsaParam.Modulus = new byte[] {
                0xD5, 0x17, 0xC5, 0x5A, 0x5E, 0x20, 0xB2, 0x99, 0x1F, 0x1E, 0x45, 0xB4, 0xCC, 0xB8, 0xC6, 0x94,
                0x85, 0x72, 0x4F, 0x14, 0xD3, 0x80, 0x36, 0x10, 0xA9, 0xAB, 0x70, 0x8C, 0x83, 0x3D, 0xED, 0x88,
                0x60, 0x3D, 0x8D, 0x69, 0xDC, 0x84, 0xCC, 0x2A, 0xE2, 0x48, 0x40, 0x45, 0x6F, 0xF1, 0x5F, 0x64,
                0x05, 0x08, 0x93, 0x4E, 0x5A, 0x24, 0x78, 0x63, 0xD6, 0x06, 0x09, 0x56, 0x9A, 0xFA, 0xD1, 0x7E,
                0x69, 0x64, 0x96, 0x45, 0x3C, 0x09, 0xC0, 0x8C, 0xC0, 0x69, 0x14, 0x53, 0x6B, 0xF1, 0x2A, 0x04,
                0x8A, 0x74, 0x2D, 0xAB, 0xE5, 0x4B, 0x91, 0x5C, 0x83, 0xC6, 0x0F, 0xAF, 0xF0, 0x9A, 0xC1, 0x39,
                0xC9, 0xC7, 0xD2, 0x59, 0xC6, 0x26, 0xDB, 0x2C, 0x57, 0xEA, 0xBD, 0x20, 0x5E, 0x49, 0x93, 0x28,
                0x23, 0x45, 0x8E, 0x23, 0xD8, 0xC5, 0xD5, 0x72, 0x43, 0x85, 0x4B, 0xA7, 0xF3, 0x3F, 0x6A, 0x05
            };

            rsaParam.Exponent = new byte[] { 0x01, 0x00, 0x01 };

            rsaParam.D = new byte[] {
                0xA4, 0x9A, 0x78, 0x18, 0x16, 0x1D, 0xAB, 0xD8, 0x1B, 0xF1, 0x86, 0x66, 0xE2, 0xBC, 0xD8, 0xA8,
                0x61, 0x6C, 0xAB, 0x29, 0xAB, 0x36, 0x9E, 0x8C, 0xC0, 0x83, 0x6D, 0xAD, 0x1C, 0xB3, 0xF9, 0x88,
                0x1E, 0xCF, 0x6D, 0x2D, 0x18, 0xEA, 0x7B, 0xCB, 0xA4, 0x7F, 0xAB, 0x25, 0xF8, 0x12, 0xBB, 0x5C,
                0xC7, 0x86, 0x98, 0x43, 0x2D, 0xDE, 0x7E, 0x20, 0xA0, 0x72, 0x89, 0x44, 0x1C, 0xF3, 0x22, 0x5E,
                0xDA, 0xAB, 0xA7, 0x50, 0xB1, 0x4B, 0x8D, 0x8D, 0x35, 0x6B, 0xF1, 0x8E, 0x88, 0x12, 0xAA, 0x92,
                0x1A, 0xA2, 0xA0, 0xDC, 0x77, 0x4B, 0x92, 0xCA, 0x47, 0x16, 0xE7, 0xDA, 0xE2, 0x6B, 0x99, 0x22,
                0x85, 0xF6, 0xF0, 0x1E, 0xC0, 0x90, 0xCD, 0x0A, 0x4A, 0x6F, 0xC1, 0x8C, 0x75, 0xD3, 0xD1, 0x61,
                0x9F, 0x22, 0x39, 0x83, 0x68, 0xC4, 0xAE, 0x45, 0xFC, 0x6F, 0x10, 0xFF, 0xE1, 0x6F, 0x08, 0x01
            };

            rsaParam.P = new byte[] {
                0xEC, 0xCA, 0x2B, 0x39, 0x90, 0x5E, 0xBF, 0xB2, 0xA9, 0x2A, 0xBF, 0xE5, 0x93, 0x86, 0x7E, 0x0D,
                0x67, 0xD5, 0x54, 0xB4, 0xBC, 0xEA, 0xBF, 0x63, 0x59, 0xC4, 0x54, 0x1A, 0x11, 0xD9, 0xC1, 0x0F,
                0x71, 0xA0, 0xF7, 0xB9, 0xBF, 0x91, 0xFD, 0x72, 0x6D, 0x81, 0xBA, 0x8E, 0x5D, 0x3D, 0xE0, 0x53,
                0xE2, 0xF7, 0x62, 0x1E, 0xBC, 0x9D, 0xAF, 0x1E, 0x4C, 0xBC, 0x1B, 0xC9, 0x00, 0xF4, 0x46, 0x1D
            };

            rsaParam.Q = new byte[] {
                0xE6, 0x61, 0x72, 0x81, 0xFF, 0xAB, 0xFA, 0xE6, 0xB2, 0xA0, 0x32, 0x26, 0xAD, 0x34, 0x5E, 0x1B,
                0x08, 0x76, 0x6A, 0x48, 0xEA, 0xAF, 0x17, 0x1F, 0x39, 0x0C, 0xD2, 0xA2, 0xC3, 0x89, 0x08, 0x82,
                0x37, 0xA8, 0xAF, 0x25, 0xC4, 0x51, 0x7A, 0xE0, 0xF5, 0x1E, 0xD5, 0xED, 0x50, 0x7F, 0x86, 0x8B,
                0x2F, 0xC7, 0xBC, 0x7F, 0x45, 0xDD, 0x98, 0x84, 0xF1, 0x04, 0x05, 0x8F, 0x66, 0x3E, 0x4F, 0x09
            };

            rsaParam.DP = new byte[] {
                0x00, 0x3E, 0xE5, 0x74, 0x95, 0xD5, 0xC3, 0x55, 0x28, 0x1F, 0xC7, 0x3B, 0x31, 0xBF, 0xFD, 0xF9,
                0x7D, 0x96, 0x17, 0x14, 0x68, 0xED, 0xC5, 0x6D, 0x10, 0xF6, 0xC7, 0x2F, 0x8F, 0xBD, 0x2E, 0x1A,
                0x1A, 0x00, 0x14, 0xC1, 0xB8, 0x95, 0x2A, 0x32, 0x28, 0x32, 0xEE, 0x42, 0x9F, 0x8E, 0x24, 0xE1,
                0x71, 0x66, 0xD8, 0x4F, 0x37, 0xDA, 0xE2, 0x07, 0xA2, 0x04, 0xBF, 0xF2, 0xA1, 0x71, 0x9F, 0x71
            };

            rsaParam.DQ = new byte[] {
                0x33, 0x97, 0x16, 0xE1, 0x6D, 0xB3, 0xC1, 0x97, 0xEF, 0xE0, 0x57, 0xDA, 0xB9, 0x66, 0xC4, 0xBC,
                0x21, 0x05, 0x03, 0x80, 0x18, 0xAD, 0xE4, 0xEB, 0xA5, 0x06, 0xEE, 0x14, 0x6C, 0xDD, 0x3E, 0xFE,
                0x8A, 0x20, 0x48, 0x38, 0x98, 0xE1, 0xF6, 0x36, 0x72, 0x2D, 0xD9, 0x92, 0x2F, 0x38, 0x9F, 0x94,
                0x83, 0xBA, 0xA2, 0xC7, 0x8D, 0x89, 0xB6, 0x21, 0xEF, 0x27, 0x0B, 0x67, 0xB5, 0x69, 0xB6, 0xA1
            };

            rsaParam.InverseQ = new byte[] {
                0x8E, 0x8D, 0x73, 0x10, 0x7B, 0x69, 0x9C, 0x2B, 0x21, 0x4C, 0x9B, 0xE2, 0xB9, 0x0E, 0x4E, 0x6A,
                0x12, 0xB7, 0x1D, 0xA4, 0x54, 0xAA, 0x90, 0x0B, 0x94, 0x71, 0xE4, 0x3A, 0xBC, 0x43, 0x2F, 0xD7,
                0x80, 0x98, 0x95, 0x24, 0x08, 0xA4, 0x84, 0x9D, 0xAF, 0xA9, 0xF5, 0x67, 0x9B, 0x41, 0x13, 0x6F,
                0x1F, 0x8C, 0xF7, 0x19, 0xAE, 0x4E, 0x6F, 0xE5, 0xFC, 0x58, 0xBF, 0x28, 0x93, 0xF8, 0xE1, 0x22
            };

            // ImportParameters requires the arrays to be consistent: P, Q, DP, DQ and InverseQ are
            // each half the modulus length, here 64 of 128 bytes.
            rsa.ImportParameters(rsaParam);
            return rsa;

        }

        /// <summary>
        /// This method creates the RSA CSP object using the 2048 bit private key.
        /// </summary>
        /// <returns></returns>
        private RSACryptoServiceProvider GetRsaCspKeyEx()
        {
            // Counterpart of GetRsaCspKey, selected only when privateKeyLength is exactly 2048.
            // The same rule about unchanged bytes applies, and here the half-length arrays are 128
            // of 256 bytes.
            var rsa = new RSACryptoServiceProvider();
            var rsaParam = new RSAParameters();

            //The 2048 bit key material..
            rsaParam.Modulus = new byte[] {
                0x9B, 0x7A, 0x2E, 0x07, 0x36, 0x33, 0x12, 0x55, 0x1E, 0x0D, 0x54, 0x8D, 0xD7, 0x63, 0xCA, 0x70,
                0x14, 0x75, 0x5C, 0x14, 0xE4, 0xFB, 0x69, 0xEC, 0xBF, 0x25, 0xF2, 0x75, 0x7A, 0xB1, 0x87, 0x4A,
                0xB1, 0x3C, 0xBB, 0x56, 0xA0, 0x92, 0xDA, 0x96, 0x39, 0x79, 0x0C, 0x74, 0x56, 0xD9, 0x99, 0x27,
                0x7D, 0x27, 0x8A, 0x64, 0xE0, 0x26, 0xA5, 0xB6, 0xAD, 0xC9, 0x8B, 0xFB, 0x9C, 0x4E, 0x1B, 0x33,
                0x15, 0x41, 0xF4, 0xF4, 0x29, 0x4B, 0x37, 0x64, 0xC3, 0xB4, 0xC6, 0xE7, 0xF0, 0xAF, 0x0E, 0xC7,
                0x44, 0xF8, 0x8C, 0xEC, 0x0E, 0xB8, 0xCF, 0xFD, 0xD5, 0xBE, 0xAF, 0xA1, 0x6C, 0xF0, 0x49, 0x37,
                0xC3, 0xBA, 0x57, 0x4B, 0xF6, 0xE8, 0xB0, 0x5F, 0x95, 0x76, 0xC3, 0xD9, 0xE5, 0x3C, 0x32, 0xFC,
                0x61, 0x4D, 0xF3, 0x1E, 0xEB, 0x56, 0x26, 0x73, 0x91, 0x20, 0x08, 0xA4, 0x9E, 0xE4, 0x94, 0x5E,
                0x17, 0x55, 0xD7, 0xF9, 0x99, 0xDC, 0x1C, 0x32, 0xD2, 0xDC, 0xE8, 0xEF, 0xE1, 0x9E, 0x63, 0x51,
                0x11, 0x51, 0x04, 0xDC, 0x71, 0xAD, 0xC8, 0x57, 0xE3, 0x67, 0x82, 0x23, 0x31, 0x73, 0x33, 0x64,
                0x7B, 0x35, 0x08, 0xF4, 0xAB, 0x1A, 0x64, 0x41, 0xE3, 0x65, 0x74, 0xCC, 0x1D, 0x0E, 0xEC, 0x05,
                0x70, 0x34, 0xBC, 0x6A, 0x27, 0xFD, 0xC1, 0xB8, 0x44, 0x7C, 0x16, 0xA4, 0x6E, 0x75, 0x32, 0xE9,
                0xAF, 0xC4, 0x73, 0xD4, 0x6A, 0x38, 0x5F, 0xA6, 0xEB, 0x19, 0x35, 0xE3, 0x0A, 0x37, 0x04, 0x0B,
                0x10, 0xA6, 0x7D, 0xEA, 0x0D, 0x5B, 0x04, 0x77, 0x67, 0xA4, 0x38, 0x05, 0x6A, 0xDE, 0x9C, 0xB4,
                0x7B, 0xEB, 0x06, 0xE1, 0x56, 0xEF, 0xE0, 0xCB, 0xE7, 0xB4, 0xA2, 0xFB, 0x75, 0x12, 0x0F, 0xD4,
                0xCA, 0x67, 0x26, 0x29, 0xB0, 0x68, 0xA5, 0xF4, 0x30, 0x01, 0x21, 0x16, 0x24, 0x96, 0xE3, 0x75
            };
            rsaParam.Exponent = new byte[] { 0x01, 0x00, 0x01 };
            rsaParam.D = new byte[] {
                0x1C, 0x61, 0x6A, 0x23, 0x80, 0xDE, 0x43, 0xBB, 0x6B, 0xD7, 0xED, 0x16, 0x53, 0x39, 0xF1, 0x0B,
                0x12, 0x80, 0xF5, 0xC5, 0x0E, 0xA3, 0x62, 0x0B, 0x88, 0x3C, 0xEA, 0x0C, 0x4D, 0xD0, 0x38, 0x2D,
                0x07, 0x3B, 0x59, 0xCB, 0x0F, 0x56, 0x9F, 0x36, 0x0A, 0xD9, 0xB0, 0xCF, 0x4F, 0xC7, 0x3A, 0xB0,
                0xBD, 0xA4, 0xC9, 0x1B, 0x6E, 0xDB, 0x3F, 0x26, 0xA0, 0x84, 0x88, 0xDB, 0xEE, 0x05, 0x47, 0xEB,
                0xC4, 0x36, 0x9C, 0xFB, 0x30, 0xCA, 0x7D, 0x1B, 0x14, 0xAA, 0x5C, 0x20, 0x9C, 0x8B, 0xA7, 0xFB,
                0xF1, 0xF8, 0x18, 0xE9, 0x42, 0x2A, 0xB4, 0x34, 0xD6, 0x9E, 0x8F, 0x3A, 0xBD, 0x43, 0x03, 0x6A,
                0x7D, 0x7C, 0xF7, 0x50, 0x73, 0x8A, 0xB8, 0x1F, 0x4A, 0x8E, 0x3A, 0x63, 0xFC, 0xF7, 0x47, 0x2B,
                0x50, 0xAB, 0xC4, 0xF4, 0x60, 0xEB, 0x01, 0xEB, 0xD8, 0x92, 0xEB, 0x60, 0xF9, 0x6C, 0x2A, 0x34,
                0xD5, 0xBD, 0x70, 0xBE, 0x43, 0x09, 0xC0, 0x76, 0xBB, 0xD0, 0x13, 0x23, 0xB6, 0x36, 0x86, 0xA6,
                0x22, 0xB8, 0xBC, 0x83, 0x09, 0xF5, 0x1C, 0xF9, 0x58, 0x79, 0xD4, 0x80, 0xB3, 0xCF, 0x94, 0x9E,
                0x7C, 0x9F, 0x45, 0x73, 0x90, 0x7F, 0x39, 0xE0, 0x0B, 0x53, 0xD4, 0x01, 0x2C, 0xD6, 0x45, 0xFA,
                0x1A, 0xE2, 0x26, 0x61, 0xA3, 0xD5, 0x4F, 0x80, 0x13, 0xE8, 0x48, 0xD9, 0xE9, 0xDF, 0x5D, 0x16,
                0x49, 0xDD, 0x8D, 0x39, 0x9D, 0x3B, 0xFF, 0xBB, 0x0C, 0xD7, 0xA4, 0xDD, 0xA4, 0x71, 0xD4, 0xE9,
                0x28, 0x84, 0xE0, 0x8A, 0xAF, 0x6D, 0x9C, 0x97, 0x33, 0xEB, 0xB9, 0x75, 0x12, 0x51, 0x85, 0x56,
                0xAC, 0x39, 0x44, 0x55, 0x26, 0xC7, 0xE1, 0x8D, 0x20, 0x88, 0x19, 0xEA, 0xF3, 0xFB, 0xB0, 0x69,
                0x37, 0xE4, 0x10, 0x12, 0x46, 0x3F, 0x5A, 0x94, 0xE2, 0x90, 0xA9, 0x8E, 0xA0, 0x91, 0x30, 0xA1
            };

            rsaParam.P = new byte[] {
                0xD4, 0x58, 0x7E, 0x43, 0xEC, 0x14, 0xA0, 0x39, 0x79, 0x4B, 0xDE, 0xE0, 0x98, 0x9E, 0x8A, 0x62,
                0x06, 0xA3, 0x4A, 0xF6, 0x9B, 0xD7, 0xF8, 0x1E, 0x62, 0x4B, 0x6C, 0xF3, 0xD1, 0xB4, 0x5F, 0xDA,
                0xA9, 0xB7, 0xC2, 0xE5, 0xFB, 0xB9, 0xEB, 0x13, 0x67, 0xAB, 0x46, 0x9D, 0x72, 0xF0, 0x50, 0xA7,
                0xC2, 0x93, 0x1E, 0xE7, 0x5B, 0x21, 0x80, 0x2A, 0x17, 0x4B, 0x00, 0x73, 0x1F, 0xF1, 0x94, 0xB5,
                0x36, 0x7C, 0x67, 0x03, 0xC3, 0x08, 0xA8, 0xB2, 0x6B, 0x98, 0xDB, 0xF5, 0x66, 0x60, 0x40, 0x50,
                0x97, 0x89, 0xBE, 0xF6, 0xA6, 0xAB, 0xB6, 0x53, 0x74, 0x6B, 0xE1, 0xEC, 0xEB, 0xBF, 0xFE, 0xA7,
                0x34, 0x63, 0x7A, 0xB5, 0x29, 0x67, 0xFC, 0x17, 0x59, 0x49, 0x20, 0x27, 0xED, 0x38, 0x07, 0x53,
                0x86, 0x53, 0xCF, 0x6A, 0xFA, 0x9D, 0xC4, 0x53, 0x19, 0x6A, 0x19, 0x14, 0x6E, 0xB1, 0x6B, 0xE9
            };

            rsaParam.Q = new byte[] {
                0xBB, 0x70, 0xC4, 0x9B, 0x0A, 0x96, 0x78, 0x17, 0x21, 0xBD, 0x66, 0xAE, 0x35, 0xD7, 0x88, 0xB7,
                0x08, 0x22, 0x84, 0xC4, 0xA2, 0x89, 0xAD, 0x13, 0xBF, 0x0E, 0x94, 0x8A, 0xD9, 0x6F, 0xF0, 0x72,
                0x87, 0xDC, 0x07, 0x3B, 0x84, 0x8A, 0x37, 0x28, 0xAE, 0x04, 0xB5, 0x04, 0xF0, 0x73, 0x12, 0xEF,
                0xEC, 0x95, 0x27, 0xBB, 0xCD, 0xAC, 0xB3, 0x1C, 0xFC, 0xA1, 0x02, 0xA1, 0x1F, 0xC0, 0x2D, 0xCD,
                0x44, 0x10, 0x94, 0xC2, 0xE7, 0xA6, 0x3F, 0x08, 0x42, 0x3D, 0xDE, 0xAE, 0xF9, 0xE5, 0x96, 0x30,
                0xDD, 0xC6, 0x1E, 0xC3, 0xCF, 0x47, 0x3D, 0x6E, 0x79, 0x13, 0x07, 0x7A, 0x9E, 0x01, 0xED, 0xA1,
                0xBC, 0x5E, 0xFB, 0xE3, 0xB2, 0x29, 0xC0, 0x2D, 0x2E, 0xB7, 0xA3, 0xE3, 0x17, 0x10, 0x45, 0xA5,
                0x0F, 0x7D, 0xCD, 0x1E, 0x66, 0xAA, 0x71, 0x93, 0xCB, 0xCF, 0x1D, 0xC3, 0x7A, 0x89, 0xDF, 0xAD
            };

            rsaParam.DP = new byte[] {
                0x12, 0x1F, 0x2F, 0x3F, 0x6A, 0xB1, 0x63, 0xEF, 0x23, 0xBB, 0xE6, 0xDC, 0x72, 0x09, 0xED, 0xB3,
                0x69, 0xEF, 0x9B, 0xA1, 0x2A, 0x31, 0xA7, 0x3A, 0x28, 0x97, 0x59, 0x48, 0x01, 0x98, 0x8C, 0x29,
                0xA4, 0x1C, 0x4B, 0xA4, 0xC6, 0xF3, 0xD9, 0xED, 0x01, 0x06, 0xEB, 0xF2, 0xD9, 0xF1, 0x4A, 0x60,
                0xD6, 0xC9, 0x29, 0x75, 0x03, 0x20, 0xFB, 0xC8, 0x1B, 0xCE, 0xC9, 0xCE, 0x09, 0x66, 0xDB, 0x93,
                0x0F, 0x80, 0x54, 0x66, 0x4C, 0xC9, 0xBB, 0x63, 0xE6, 0xAC, 0xD7, 0xF0, 0xBC, 0x78, 0xF0, 0x64,
                0x30, 0x5A, 0x90, 0x12, 0x8A, 0xAC, 0xD2, 0xD5, 0x92, 0x74, 0xF6, 0x85, 0xFA, 0xA4, 0x9A, 0xFD,
                0xF8, 0x09, 0x99, 0x5A, 0x46, 0x9B, 0x5A, 0x37, 0x3F, 0xE6, 0x6E, 0xB9, 0x19, 0x94, 0x93, 0x83,
                0x7C, 0x4E, 0x40, 0xC0, 0x57, 0x7D, 0x09, 0x59, 0x32, 0x2D, 0x0C, 0xD0, 0xE2, 0x95, 0x7F, 0xA9
            };

            rsaParam.DQ = new byte[] {
                0x1E, 0xF5, 0xD4, 0x73, 0xAB, 0x7F, 0x09, 0x1D, 0x01, 0x04, 0xB0, 0xD6, 0x2B, 0xAC, 0x8B, 0x37,
                0x78, 0x4F, 0x83, 0x50, 0x9B, 0x6C, 0x54, 0x3B, 0x43, 0xBE, 0x9B, 0xC8, 0x87, 0x7B, 0xD6, 0xE2,
                0x84, 0x10, 0x52, 0xDD, 0x80, 0xD9, 0xF7, 0x9C, 0x6F, 0x89, 0xF5, 0x80, 0x78, 0x5A, 0xF9, 0x90,
                0xC9, 0xAA, 0x25, 0x62, 0xFE, 0xE8, 0xFC, 0xB8, 0xD7, 0xFD, 0x9C, 0x5A, 0x92, 0xCD, 0x02, 0x83,
                0xBA, 0x2F, 0x66, 0xF2, 0xFE, 0xA2, 0x56, 0x1C, 0xFE, 0x1C, 0x0C, 0x11, 0x28, 0xD3, 0xC4, 0x48,
                0x14, 0x09, 0xAA, 0x81, 0x3B, 0x56, 0x90, 0x0E, 0x14, 0x4F, 0x91, 0x57, 0xAE, 0x8B, 0xB0, 0xFD,
                0x9B, 0x08, 0xB1, 0x60, 0x7D, 0xC8, 0x29, 0xA7, 0x0C, 0xE5, 0x66, 0x5B, 0x97, 0x2E, 0xA7, 0xE2,
                0x48, 0xB9, 0xC5, 0xCC, 0xB4, 0xB6, 0x88, 0x86, 0x1A, 0x0E, 0xFE, 0xE2, 0x8F, 0xF6, 0x00, 0x0D
            };

            rsaParam.InverseQ = new byte[] {
                0x8F, 0xCA, 0x03, 0x21, 0xAF, 0x13, 0x5F, 0x22, 0x3D, 0xCC, 0x7F, 0xF7, 0xC5, 0xDC, 0x98, 0x51,
                0x98, 0xB0, 0xDB, 0x0C, 0x42, 0xE0, 0xEB, 0x1C, 0x56, 0x21, 0xD2, 0x54, 0x59, 0xAD, 0x60, 0xF2,
                0x06, 0x86, 0x12, 0x0D, 0x56, 0xB3, 0xA8, 0x86, 0x97, 0xEB, 0x49, 0x3C, 0x75, 0x62, 0xE3, 0x4C,
                0x4D, 0x09, 0x8E, 0x99, 0x06, 0x34, 0x28, 0xDA, 0xC8, 0x64, 0xE8, 0xA7, 0x6D, 0xF8, 0xF1, 0x9A,
                0x9A, 0x6A, 0x65, 0xA5, 0x9B, 0xC5, 0x60, 0x63, 0x68, 0x68, 0x8C, 0x1B, 0x19, 0x4E, 0x40, 0x46,
                0x00, 0xDB, 0xCA, 0x46, 0x59, 0x69, 0x5C, 0x67, 0xC3, 0x1F, 0xF2, 0x49, 0x93, 0x5A, 0xD3, 0x94,
                0x1D, 0x90, 0x3C, 0x5E, 0xE9, 0x54, 0xC9, 0xF7, 0x96, 0x96, 0x97, 0x8B, 0x67, 0x81, 0x2B, 0xA7,
                0xAC, 0x0F, 0xCE, 0x1D, 0xD1, 0x42, 0x90, 0xF9, 0xC5, 0x33, 0x8D, 0x90, 0xDB, 0x7D, 0x74, 0x4B
            };

            rsa.ImportParameters(rsaParam);
            return rsa;
        }


        /// <summary>
        /// Reads the private key from a pre-extracted private key file.
        /// </summary>
        /// <param name="privateKeyFilePath">The path of the privatekey.</param>
        /// <returns></returns>
        private PrivateKeyConfigurationEntity DeserializePrivateKey(string privateKeyFilePath)
        {
            RSACryptoServiceProvider rsa;
            int index;
            RSAParameters rsaParam;
            var bin = new BinaryFormatter();
            rsaParam = new RSAParameters();
            var pkce = new PrivateKeyConfigurationEntity();
            bin = new BinaryFormatter();
            // The binder limits deserialization of the expiry line to DateTime; any other type
            // name in the decrypted stream throws SerializationException.
            bin.Binder = new DateTimeOnlyBinder();
            TextReader txt = new StreamReader(privateKeyFilePath);
            //Changed to call the corresponding key..
            rsa = privateKeyLength == 2048 ? GetRsaCspKeyEx() : GetRsaCspKey();
            //Change on length based on privatekey
            var modulus1Array = new byte[GetPrivateKeyLength(privateKeyLength, 2)];
            var modulus2Array = new byte[GetPrivateKeyLength(privateKeyLength, 2)];
            var d1Array = new byte[GetPrivateKeyLength(privateKeyLength, 2)];
            var d2Array = new byte[GetPrivateKeyLength(privateKeyLength, 2)];

            byte[] modulus1DecryptedArray;
            byte[] modulus2DecryptedArray;
            byte[] d1DecryptedArray;
            byte[] d2DecryptedArray;
            byte[] dateOfExpiryDecryptedArray;
            byte[] noCertificateDecryptedArray;
            MemoryStream ms;


            // Lines are read by position in the order SaveEncryptedPrivateKey wrote them. A
            // shorter file yields null lines, and Convert.FromBase64String throws on them.
            string l1 = txt.ReadLine();
            string l2 = txt.ReadLine();
            string l3 = txt.ReadLine();
            string l4 = txt.ReadLine();
            string l5 = txt.ReadLine();
            string l6 = txt.ReadLine();
            string l7 = txt.ReadLine();
            string l8 = txt.ReadLine();
            string l9 = txt.ReadLine();
            string l10 = txt.ReadLine();
            string l11 = txt.ReadLine();
            string l12 = txt.ReadLine();

            // The reader is closed before decoding starts, so the file is released before any
            // decrypt error.
            txt.Close();

            //First read..
            byte[] l1Array = Convert.FromBase64String(l1);
            byte[] l2Array = Convert.FromBase64String(l2);
            byte[] l3Array = Convert.FromBase64String(l3);

            byte[] l4Array = Convert.FromBase64String(l4);
            byte[] l5Array = Convert.FromBase64String(l5);
            byte[] l6Array = Convert.FromBase64String(l6);
            byte[] l7Array = Convert.FromBase64String(l7);
            byte[] l8Array = Convert.FromBase64String(l8);
            byte[] l9Array = Convert.FromBase64String(l9);
            byte[] l10Array = Convert.FromBase64String(l10);
            byte[] l11Array = Convert.FromBase64String(l11);
            byte[] l12Array = Convert.FromBase64String(l12);


            // Decrypt fails with a CryptographicException when a line was encrypted under the
            // other wrapping key or has been altered.
            modulus1DecryptedArray = rsa.Decrypt(l1Array, false);
            modulus2DecryptedArray = rsa.Decrypt(l2Array, false);
            rsaParam.Exponent = rsa.Decrypt(l3Array, false);
            d1DecryptedArray = rsa.Decrypt(l4Array, false);
            d2DecryptedArray = rsa.Decrypt(l5Array, false);

            rsaParam.P = rsa.Decrypt(l6Array, false);
            rsaParam.Q = rsa.Decrypt(l7Array, false);
            rsaParam.DP = rsa.Decrypt(l8Array, false);
            rsaParam.DQ = rsa.Decrypt(l9Array, false);
            rsaParam.InverseQ = rsa.Decrypt(l10Array, false);

            dateOfExpiryDecryptedArray = rsa.Decrypt(l11Array, false);
            noCertificateDecryptedArray = rsa.Decrypt(l12Array, false);


            // Rebuilds Modulus and D at full length from the two halves. Each decrypted half must
            // have at least privateKeyLength/16 bytes, or the copy below throws
            // IndexOutOfRangeException.
            rsaParam.Modulus = new byte[privateKeyLength / 8];
            rsaParam.D = new byte[privateKeyLength / 8];

            for (index = 0; index < (privateKeyLength / 16); index++)//choice of 2 because it is contained so will divide, keep divisor 2
            {
                rsaParam.Modulus[index] = modulus1DecryptedArray[index];
                rsaParam.Modulus[index + (privateKeyLength / 16)] = modulus2DecryptedArray[index];
                rsaParam.D[index] = d1DecryptedArray[index];
                rsaParam.D[index + (privateKeyLength / 16)] = d2DecryptedArray[index];
            }

            //This is to make it into a date format..
            ms = new MemoryStream(dateOfExpiryDecryptedArray);
            // The cast expects the decrypted bytes to be exactly the BinaryFormatter stream
            // written at import.
            pkce.DateOfExpire = (DateTime)bin.Deserialize(ms);
            pkce.RsaParam = rsaParam;
            // Trim removes surrounding whitespace from the decoded serial string.
            pkce.NoCertificate = System.Text.Encoding.ASCII.GetString(noCertificateDecryptedArray).Trim();
            return pkce;
        }

        //Only allows the date of expiry to be read back from the private key file..
        private sealed class DateTimeOnlyBinder : SerializationBinder
        {
            /// <summary>
            /// Called for each type named in the stream. It returns typeof(DateTime) only for the
            /// DateTime full name and throws for everything else, so only a DateTime can come out
            /// of Deserialize. The assembly name is not checked.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(DateTime).FullName)
                {
                    return typeof(DateTime);
                }
                throw new SerializationException("Unexpected type in the private key file.");
            }
        }

        /// <summary>
        /// This method removes the uploaded and extraceted certificate.
        /// </summary>
        private void RemoveExtractedFiles()
        {
            // Deletes the seven working files an import creates; the encrypted key file at
            // PRIVATE_FKEY_FILE is not touched. A failed delete skips the remaining ones and its
            // exception is discarded, so a cleanup error never replaces the import's own result or
            // exception.
            try
            {
                if (File.Exists(constants.PRIVATE_KEY_FILE))
                {
                    File.Delete(constants.PRIVATE_KEY_FILE);
                }
                if (File.Exists(constants.PRIVATE_PEM_FILE))
                {
                    File.Delete(constants.PRIVATE_PEM_FILE);
                }
                if (File.Exists(constants.PRIVATE_TXT_FILE))
                {
                    File.Delete(constants.PRIVATE_TXT_FILE);
                }
                if (File.Exists(constants.PRIVATE_XML_FILE))
                {
                    File.Delete(constants.PRIVATE_XML_FILE);
                }
                if (File.Exists(constants.CERTIFICATE_FILE))
                {
                    File.Delete(constants.CERTIFICATE_FILE);
                }
                if (File.Exists(constants.CERTIFICATE_PEM_FILE))
                {
                    File.Delete(constants.CERTIFICATE_PEM_FILE);
                }
                if (File.Exists(constants.CERTIFICATE_PFX_FILE))
                {
                    File.Delete(constants.CERTIFICATE_PFX_FILE);
                }
            }
            catch
            {
                //Do nothing..
            }
        }


        /// <summary>
        /// Checks the plain parsed key rather than the encrypted file. It signs a fixed short text
        /// with the key from the text dump and verifies the signature with the certificate's public
        /// key, so true means the key and the certificate belong together.
        /// </summary>
        private bool ValidateEncryptedPrivateKey()
        {
            bool result;
            try
            {
                result = true;
                RSACryptoServiceProvider privateRsa = new RSACryptoServiceProvider();
                byte[] testData;
                RSACryptoServiceProvider publicRsa;
                try
                {
                    // cert.PublicKey.Key must be an RSACryptoServiceProvider. A non-RSA
                    // certificate or a null cert ends here with a generic exception that reaches
                    // the import's caller.
                    publicRsa = (RSACryptoServiceProvider)cert.PublicKey.Key;
                }
                catch (Exception ex)
                {                    
                    throw new Exception("Cannot validate the private key with the public key");
                }
                testData = Encoding.ASCII.GetBytes("Cert");
                // Re-parses the text dump, which must still exist, so this has to run before
                // RemoveExtractedFiles. Passing null leaves any CertificateInfo untouched, though
                // privateKeyLength is set again.
                RSAParameters parameter = ReadPrivateKey(null);
                privateRsa.ImportParameters(parameter);
                byte[] signed = privateRsa.SignData(testData, new MD5CryptoServiceProvider());

                // Sign and verify both use MD5; the digests must match for VerifyData to return
                // true.
                result = publicRsa.VerifyData(testData, new MD5CryptoServiceProvider(), signed);

            }
            catch (Exception ex)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Gets public key from X509Certificate given
        /// </summary>
        /// <param name="x509">The X509Certificate</param>
        /// <returns>The public key</returns>
        public RSACryptoServiceProvider GetPublicKeyFromX509Certificate(X509Certificate x509)
        {
            // Windows CryptoAPI values: the full RSA provider type, flags to create a new key set
            // or use the machine key set, and the public key blob type for CryptExportKey.
            const uint PROV_RSA_FULL = 1;
            const uint CRYPT_NEWKEYSET = 0x8;
            const uint CRYPT_MACHINE_KEYSET = 0x20;
            const uint PUBLICKEYBLOB = 6;
            IntPtr ptrPubKey;
            IntPtr pCertContext;
            string containerName;
            RSACryptoServiceProvider rsa = null;
            IntPtr hProv = IntPtr.Zero;

            ptrPubKey = IntPtr.Zero;
            pCertContext = IntPtr.Zero;

            //Get the certificate context from the certificate
            pCertContext = Crypt32.CertCreateCertificateContext(
                Crypt32.PKCS_7_OR_X509, x509.GetRawCertData(), x509.GetRawCertData().Length);
            // The context is built from the certificate's DER bytes; a zero handle means failure,
            // and the Win32 error code is reported.
            if (pCertContext == IntPtr.Zero)
                throw new Exception(string.Format("CertCreateCertificateContext returned null. LastError={0}", Marshal.GetLastWin32Error()));

            // hKey is declared before the try so the finally block can destroy it whichever step
            // fails.
            IntPtr hKey = IntPtr.Zero;
            try
            {
                // A null container name asks CryptAcquireContext for the default key container.
                containerName = null;

                //Acquire the provider context, creating the key set or using the machine key set when needed
                if (!Crypt32.CryptAcquireContext(ref hProv, containerName, null, PROV_RSA_FULL, 0) &&
                    !Crypt32.CryptAcquireContext(ref hProv, containerName, null, PROV_RSA_FULL, CRYPT_NEWKEYSET) &&
                    !Crypt32.CryptAcquireContext(ref hProv, containerName, null, PROV_RSA_FULL, CRYPT_MACHINE_KEYSET) &&
                    !Crypt32.CryptAcquireContext(ref hProv, containerName, null, PROV_RSA_FULL, CRYPT_MACHINE_KEYSET | CRYPT_NEWKEYSET))
                {
                    // The && chain stops at the first call that succeeds, so the four flag
                    // combinations are tried in order, and only when all four fail is this raised.
                    throw new Exception(string.Format("CryptAcquireContext returned the following error: {0}",
                            new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message));
                }

                // pCertInfo is the fourth member of CERT_CONTEXT, after the encoding type, the
                // encoded-bytes pointer and its length. Each of the first three takes one
                // pointer-sized slot with padding, so the offset is 12 bytes in a 32-bit process
                // and 24 in a 64-bit one.
                IntPtr pCertInfo = Marshal.ReadIntPtr(pCertContext, 3 * IntPtr.Size); //This deals with the CERT_CONTEXT pointer.
                //SubjectPublicKeyInfo of CERT_INFO is at 0x38 in a 32-bit process and at 0x60 in a 64-bit one
                IntPtr pSubjectPublicKeyInfo = IntPtr.Add(pCertInfo, IntPtr.Size == 8 ? 0x60 : 0x38);

                // Imports the certificate's public key into the acquired provider, giving a key
                // handle that can be exported.
                if (!Crypt32.CryptImportPublicKeyInfo(hProv, Crypt32.PKCS_7_OR_X509, pSubjectPublicKeyInfo, ref hKey))
                {
                    var lastError = Marshal.GetLastWin32Error();
                    throw new Exception("CryptImportPublicKeyInfo returned the following error: " + lastError.ToString());
                }

                uint cbSize = 0;
                // The first call passes a null buffer and only reports the needed size in cbSize;
                // the second call fills the buffer allocated for that size.
                if (!Crypt32.CryptExportKey(hKey, IntPtr.Zero, PUBLICKEYBLOB, 0, IntPtr.Zero, ref cbSize))
                {
                    var lastError = Marshal.GetLastWin32Error();
                    throw new Exception("CryptExportKey returned the following error: " + lastError.ToString());
                }

                //This is to get the pointer to the structure
                ptrPubKey = Marshal.AllocHGlobal((int)cbSize);

                if (!Crypt32.CryptExportKey(hKey, IntPtr.Zero, PUBLICKEYBLOB, 0, ptrPubKey, ref cbSize))
                {
                    var lastError = Marshal.GetLastWin32Error();
                    throw new Exception("CryptExportKey returned the following error: " + lastError.ToString());
                }

                //Put the return byte array to a new byte arry to get a hard copy
                byte[] exponent = new byte[4];
                // A PUBLICKEYBLOB starts with an 8-byte BLOBHEADER followed by RSAPUBKEY (magic,
                // bit length, public exponent). So the bit length is at offset 12, the exponent at
                // 16, and the modulus starts at 20.
                Marshal.Copy(IntPtr.Add(ptrPubKey, 16), exponent, 0, 4);
                //Windows is littl-endian, convert big endian to littl endian
                Array.Reverse(exponent);
                //Read byte array as int
                int bitLen = Marshal.ReadInt32(ptrPubKey, 12);

                // The blob stores the modulus little-endian while RSAParameters expects
                // big-endian, hence the reversal. A 2048 bit key gives bitLen 2048 and 256 modulus
                // bytes.
                byte[] modulus = new byte[bitLen / 8];
                Marshal.Copy(IntPtr.Add(ptrPubKey, 20), modulus, 0, bitLen / 8);
                Array.Reverse(modulus);

                RSAParameters rsaParameters = new RSAParameters();

                rsaParameters.Exponent = exponent;
                rsaParameters.Modulus = modulus;

                // Only public parameters are set, so the returned provider can verify and encrypt
                // but cannot sign or decrypt.
                rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(rsaParameters);
            }
            finally
            {
                // Native handles and memory are freed here even when an earlier step throws. Each
                // is checked for zero because a failure may happen before it is set.
                if (hKey != IntPtr.Zero)
                    Crypt32.CryptDestroyKey(hKey);

                if (pCertContext != IntPtr.Zero)
                    Crypt32.CertFreeCertificateContext(pCertContext);

                if (hProv != IntPtr.Zero)
                    Crypt32.CryptReleaseContext(hProv, 0);

                if (ptrPubKey != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrPubKey);
            }

            // rsa is not null here, since every failure path above throws before reaching this
            // return.
            return rsa;
        }
        #endregion
    }
}
