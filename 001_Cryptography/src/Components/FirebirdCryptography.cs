using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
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
    public class FirebirdCryptography
    {
        private RSAParameters rsaParam;
        private DateTime localDateOfExpiry;
        private string serialNumber;
        private X509Certificate2 cert;
        private Constants constants;
        private byte[] pfxFile;
        private int privateKeyLength = 1024;




        public FirebirdCryptography()
        {
            constants = new Constants();
            PrivateKeySize = 1024;
        }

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
                CleanupResources();
                var res = new CertificateInfo();
                
                constants.PRIVATE_FKEY_FILE = res.ResultKeyFile;

                if (ExtractPrivateKey(privateKeyFilePath, privateKeyPassword))
                {
                    if (RestorePrivateKey())
                    {
                        if (ExtractPrivateKeyToMemory(res))
                        {
                            ExtractCertificateInformation(certificateFilePath, dateOfExpiry);
                            if (ValidateEncryptedPrivateKey())
                            {
                                if (SaveEncryptedPrivateKey(res))
                                {
                                    if (ExtractCertificate(certificateFilePath))
                                    {                                        
                                        if (CreatePfxFile(privateKeyPassword))
                                        {
                                            //Now that the pfx file has been created, read it into the database.
                                            if (ReadPfxFileIntoDatabase())
                                            {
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
                RemoveExtractedFiles();
            }
        }
        public int ExtractAndEncryptPrivateKey(string privateKeyFilePath, string privateKeyPassword, string certificateFilePath,DateTime? dateOfExpiry)
        {
            try
            {
                int result = 0;
                CleanupResources();
                if (ExtractPrivateKey(privateKeyFilePath, privateKeyPassword))
                {
                    if (RestorePrivateKey())
                    {
                        if (ExtractPrivateKeyToMemory(null))
                        {
                            ExtractCertificateInformation(certificateFilePath, dateOfExpiry);
                            if (ValidateEncryptedPrivateKey())
                            {
                                if (!SaveEncryptedPrivateKey())
                                {
                                    result = 5;
                                }
                            }

                            else
                            {
                                result = 4;
                            }

                        }
                        else
                        {
                            result = 3;
                        }
                    }
                    else
                    {
                        result = 2;
                    }
                }
                else
                {
                    result = 1;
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
                pkce = DeserializePrivateKey(privateKeyConfigFilePath);
                var rsaPriv = new RSACryptoServiceProvider();
                rsaPriv.ImportParameters(pkce.RsaParam);
                byte[] data2SignArray;
                data2SignArray = Encoding.UTF8.GetBytes(data2Encrypt);
                var md5 = new MD5CryptoServiceProvider();

                signedString = Convert.ToBase64String(rsaPriv.SignData(data2SignArray, md5), 0,128);//original 128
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

                signedString = Convert.ToBase64String(rsaPriv.SignData(data2SignArray, sha256), 0, privateKeyLength / 8);//original 128
            }
            catch (Exception ex)
            {
                throw;
            }
            return signedString;
        }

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
        private void CleanupResources()
        {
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
            privateKeyPassword = EscapeArgument(privateKeyPassword);

            File.Copy(privateKeyFilePath, constants.PRIVATE_KEY_FILE, true);
            var arguments = constants.OPENSSL_PFX2PEM_ARGS + constants.PRIVATE_KEY_FILE + " -passin pass:" + privateKeyPassword + " -out " + constants.PRIVATE_PEM_FILE;
            var openssl = new ProcessStartInfo(constants.OPENSSL_EXE, arguments) { WindowStyle = ProcessWindowStyle.Hidden };
            var proc = Process.Start(openssl);
            do { } while (!proc.HasExited);

            if (proc.ExitCode == 0)
            {
                validPassword = true;
            }

            return validPassword;
        }
        private bool ExtractCertificate(string certificateFilePath)
        {
            var isSuccess = false;
            File.Copy(certificateFilePath, constants.CERTIFICATE_FILE, true);
            var arguments = constants.OPENSSL_PFX2PEM_ARGS2 + constants.CERTIFICATE_FILE + " -out " + constants.CERTIFICATE_PEM_FILE;
            var openssl = new ProcessStartInfo(constants.OPENSSL_EXE, arguments) { WindowStyle = ProcessWindowStyle.Hidden };
            var proc = Process.Start(openssl);
            do { } while (!proc.HasExited);

            if (proc.ExitCode == 0)
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        private bool CreatePfxFile(string password)
        {
            var isSuccess = false;

            var arguments = constants.OPENSSL_PEM2PFX_ARGS + constants.CERTIFICATE_PFX_FILE
                                                           + constants.OPENSSL_PEM2PFX_ARGS2 + constants.PRIVATE_PEM_FILE
                                                           + constants.OPENSSL_PEM2PFX_ARGS3 + constants.CERTIFICATE_PEM_FILE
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
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return value;
            }

            var sb = new StringBuilder("\"");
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
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }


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


        private bool RestorePrivateKey()
        {
            bool isValid;
            try
            {
                isValid = false;
                var arguments = constants.OPENSSL_PEM2TXT_ARGS + constants.PRIVATE_PEM_FILE + constants.OPENSSL_PEM2TXT_ARGS2 + constants.PRIVATE_TXT_FILE;
                var openssl = new ProcessStartInfo(constants.OPENSSL_EXE, arguments) { WindowStyle = ProcessWindowStyle.Hidden };
                var proc = Process.Start(openssl);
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
                rsaParam = ReadPrivateKey(certInfo);
                rsa.ImportParameters(rsaParam);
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
                cert = new X509Certificate2(certificateFilePath);

                if (dateOfExpiry != null)
                {
                    localDateOfExpiry = (DateTime)dateOfExpiry;
                }
                else
                {
                    localDateOfExpiry = cert.NotAfter;
                }
                for (int i = 0; i < 40; i += 2)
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
        //the first 64 bytes of the modulus are encrypted first..
        //so that the length will be 1024 bits..
        private bool SaveEncryptedPrivateKey(CertificateInfo certInfo)
        {
            StreamWriter txt;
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
                var nocertificateArray = Encoding.ASCII.GetBytes(serialNumber);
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
                certInfo.Data = rawCertificateString;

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
                throw ex;
            }
            return result;
        }

        //Here the result is written in an encrypted file..
        //the modulus, P and Q, and exponent and D, respectively, and InverseQ are encrypted in separate key..
        //the first 64 bytes of the modulus are encrypted first..
        //so that the length will be 1024 bits..
        private bool SaveEncryptedPrivateKey()
        {
            StreamWriter txt;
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
                rsa = GetRsaCspKey();

                rsaParam = new RSAParameters();
                var bin = new BinaryFormatter();
                ms = new MemoryStream();
                txt = new StreamWriter(constants.PRIVATE_FKEY_FILE);

                modulus1Array = new byte[64];
                modulus2Array = new byte[64];
                d1Array = new byte[64];
                d2Array = new byte[64];

                rsaParam = this.rsaParam;
                var noCertificateArray = Encoding.ASCII.GetBytes(serialNumber);
                //This is to serialize..
                bin.Serialize(ms, localDateOfExpiry);
                var dateOfExpiryArray = ms.ToArray();
                for (index = 0; index < 64; index++)
                {

                    modulus1Array[index] = rsaParam.Modulus[index];
                    modulus2Array[index] = rsaParam.Modulus[index + 64];
                    d1Array[index] = rsaParam.D[index];
                    d2Array[index] = rsaParam.D[index + 64];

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

            keySize = File.OpenText(constants.PRIVATE_TXT_FILE).ReadLine();
            keySize = keySize.Substring(14, 4);
            privateKeyLength = int.Parse(keySize);

            if (certInfo != null)
            {
                certInfo.PrivateKeyLength = privateKeyLength;
            }


            txt = new StreamReader(constants.PRIVATE_TXT_FILE);

            //Start reading..
            value = txt.ReadLine();
            value = txt.ReadLine();
            value = txt.ReadLine();
            sb = new StringBuilder();
            while (value != "privateExponent:")
            {
                sb.Append(value.Trim());
                value = txt.ReadLine();
            }

            rsaParameter.Modulus = TrimExtractRsaString(sb.ToString(), privateKeyLength / 8);
            sb = new StringBuilder("privateExponent:");
            rsaParameter.Exponent = TrimExtractRsaString(sb.ToString(), 3);
            value = txt.ReadLine();
            value = txt.ReadLine();
            sb = new StringBuilder();

            while (value != "prime1:")
            {
                sb.Append(value.Trim());
                value = txt.ReadLine();
            }
            rsaParameter.D = TrimExtractRsaString(sb.ToString(), privateKeyLength / 8);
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
            while (value != "teststring:")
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
            byte[] result = null;
            result = new byte[length];

            string[] elements;
            int position;
            elements = value.Split(':');
            //If we have, say 130 but expected 128 then we need
            //to chop off the starting 00 and 20, which are the sign and value of 130
            //respectively..
            position = elements.Length - length;

            position = position < 0 ? 0 : position;
            for (int i = 0; i < length; i++)
            {
                if ((i + position) < elements.Length)
                {
                    result[i] = Convert.ToByte(elements[i + position], 16);
                }
            }

            return result;
        }


        private RSACryptoServiceProvider GetRsaCspKey()
        {
            var rsa = new RSACryptoServiceProvider();
            var rsaParam = new RSAParameters();

            //The 1024 bit key material is a placeholder..
            rsaParam.Modulus = new byte[128];

            rsaParam.Exponent = new byte[] { 0x01, 0x00, 0x01 };

            rsaParam.D = new byte[128];

            rsaParam.P = new byte[64];

            rsaParam.Q = new byte[64];

            rsaParam.DP = new byte[64];

            rsaParam.DQ = new byte[64];

            rsaParam.InverseQ = new byte[64];

            rsa.ImportParameters(rsaParam);
            return rsa;

        }

        /// <summary>
        /// This method creates the RSA CSP object using the 2048 bit private key.
        /// </summary>
        /// <returns></returns>
        private RSACryptoServiceProvider GetRsaCspKeyEx()
        {
            var rsa = new RSACryptoServiceProvider();
            var rsaParam = new RSAParameters();

            //The 2048 bit key material is a placeholder..
            rsaParam.Modulus = new byte[256];
            rsaParam.Exponent = new byte[] { 0x01, 0x00, 0x01 };
            rsaParam.D = new byte[256];

            rsaParam.P = new byte[128];

            rsaParam.Q = new byte[128];

            rsaParam.DP = new byte[128];

            rsaParam.DQ = new byte[128];

            rsaParam.InverseQ = new byte[128];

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
            pkce.DateOfExpire = (DateTime)bin.Deserialize(ms);
            pkce.RsaParam = rsaParam;
            pkce.NoCertificate = System.Text.Encoding.ASCII.GetString(noCertificateDecryptedArray).Trim();
            return pkce;
        }

        //Only allows the date of expiry to be read back from the private key file..
        private sealed class DateTimeOnlyBinder : SerializationBinder
        {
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


        private bool ValidateEncryptedPrivateKey()
        {
            bool result;
            try
            {
                result = true;
                RSACryptoServiceProvider encryptedRsa = new RSACryptoServiceProvider();
                byte[] s2;
                RSACryptoServiceProvider publicRsa;
                try
                {
                    publicRsa = (RSACryptoServiceProvider)cert.PublicKey.Key;
                }
                catch (Exception ex)
                {                    
                    throw new Exception("Cannot validate the private key with the public key");
                }
                s2 = Encoding.ASCII.GetBytes("Cert");
                RSAParameters parameter = ReadPrivateKey(null);
                encryptedRsa.ImportParameters(parameter);
                byte[] signed = encryptedRsa.SignData(s2, new MD5CryptoServiceProvider());

                result = publicRsa.VerifyData(s2, new MD5CryptoServiceProvider(), signed);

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
            const uint PROV_RSA_FULL = 1;
            const uint CRYPT_NEWKEYSET = 0x8;
            const uint CRYPT_MACHINE_KEYSET = 0x20;
            const uint PUBLICKEYBLOB = 6;
            IntPtr ptrPubKey;
            IntPtr pCertContext;
            string keyspecOID;
            RSACryptoServiceProvider rsa = null;
            uint dwKeySpec = 0;

            ptrPubKey = IntPtr.Zero;
            pCertContext = IntPtr.Zero;

            //Get the certificate context from the certificate
            pCertContext = (IntPtr)Crypt32.CertCreateCertificateContext(
                Crypt32.PKCS_7_OR_X509, x509.GetRawCertData(), x509.GetRawCertData().Length);
            if (pCertContext == IntPtr.Zero)
                throw new Exception(string.Format("CertCreateCertificateContext returned null. LastError={0}", Marshal.GetLastWin32Error()));

            keyspecOID = null;

            //Acquire the provider context, creating the key set or using the machine key set when needed
            if (!Crypt32.CryptAcquireContext(ref dwKeySpec, keyspecOID, null, PROV_RSA_FULL, 0) &&
                !Crypt32.CryptAcquireContext(ref dwKeySpec, keyspecOID, null, PROV_RSA_FULL, CRYPT_NEWKEYSET) &&
                !Crypt32.CryptAcquireContext(ref dwKeySpec, keyspecOID, null, PROV_RSA_FULL, CRYPT_MACHINE_KEYSET) &&
                !Crypt32.CryptAcquireContext(ref dwKeySpec, keyspecOID, null, PROV_RSA_FULL, CRYPT_MACHINE_KEYSET | CRYPT_NEWKEYSET))
            {
                throw new Exception(string.Format("CryptAcquireContext returned the following error: {0}",
                        new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message));
            }

            IntPtr ptr1 = (IntPtr)Marshal.ReadInt32(pCertContext, 12); //This deals with the CERT_CONTEXT pointer.
            IntPtr puPubKeyStruct = (IntPtr)(ptr1.ToInt32() + 0x38);

            uint hKey = 0;

            if (!Crypt32.CryptImportPublicKeyInfo(dwKeySpec, Crypt32.PKCS_7_OR_X509, puPubKeyStruct, ref hKey))
            {
                var lastError = Marshal.GetLastWin32Error();
                throw new Exception("CryptImportPublicKeyInfo returned the following error: " + lastError.ToString());
            }

            uint cbSize = 0;
            if (!Crypt32.CryptExportKey(hKey, 0, PUBLICKEYBLOB, 0, 0, ref cbSize))
            {
                var lastError = Marshal.GetLastWin32Error();
                throw new Exception("CryptExportKey returned the following error: " + lastError.ToString());
            }

            //This is to get the pointer to the structure
            ptrPubKey = Marshal.AllocHGlobal((int)cbSize);

            if (!Crypt32.CryptExportKey(hKey, 0, PUBLICKEYBLOB, 0, (uint)ptrPubKey.ToInt32(), ref cbSize))
            {
                var lastError = Marshal.GetLastWin32Error();
                throw new Exception("CryptExportKey returned the following error: " + lastError.ToString());
            }

            //Put the return byte array to a new byte arry to get a hard copy
            byte[] pubKeyLength = new byte[4];
            Marshal.Copy(new IntPtr(ptrPubKey.ToInt32() + 16), pubKeyLength, 0, 4);
            //Windows is littl-endian, convert big endian to littl endian
            Array.Reverse(pubKeyLength);
            //Read byte array as int
            int bitLen = Marshal.ReadInt32(ptrPubKey, 12);

            byte[] publicKey = new byte[bitLen / 8];
            Marshal.Copy(new IntPtr(ptrPubKey.ToInt32() + 20), publicKey, 0, bitLen / 8);
            Array.Reverse(publicKey);

            RSAParameters rsaParameters = new RSAParameters();

            rsaParameters.Exponent = pubKeyLength;
            rsaParameters.Modulus = publicKey;

            rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(rsaParameters);


            if (pCertContext != IntPtr.Zero)
                Crypt32.CertFreeCertificateContext(pCertContext.ToInt32());

            if (dwKeySpec != 0)
                Crypt32.CryptReleaseContext(dwKeySpec, 0);

            if (ptrPubKey != IntPtr.Zero)
                Marshal.FreeHGlobal(ptrPubKey);

            return rsa;
        }
        #endregion
    }
}
