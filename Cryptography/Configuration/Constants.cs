using System;
using System.Windows.Forms;

namespace Cryptography.Configuration
{
    /// <summary>
    /// Holds file locations for the key-conversion utility, private keys and certificate chain
    /// outputs; paths are built by plain string concatenation with a backslash separator.
    /// </summary>
    public class Constants
    {
        string _openssl_exe;
        string _privateKeyFile;
        string _privatePemFile;
        string _privateTxtFile;
        string _privateXmlFile;
        string _privateFkeyFile;

        /// <summary>
        /// The fields set here are only read back through PRIVATE_FKEY_FILE; every other property
        /// recomputes its value on each call.
        /// </summary>
        public Constants()
        {
            _openssl_exe = "openssl.exe";
            _privateKeyFile = System.Environment.CurrentDirectory + @"\serverPrivate.key";
            _privatePemFile = System.Environment.CurrentDirectory + @"\serverPrivate.pem";
            _privateTxtFile = System.Environment.CurrentDirectory + @"\PrivateKey.txt";
            _privateXmlFile = System.Environment.CurrentDirectory + @"\PrivateKey.xml";
            _privateFkeyFile = String.Format(@"{0}\PrivateKey.key", Application.StartupPath);
        }

        /// <summary>
        /// Openssl.exe dosyasının bulunduğu path bilgisi
        /// </summary>
        public string OPENSSL_EXE
        {
            // A bare file name, so the process start resolves it from the working directory or the
            // PATH search.
            get { return "openssl.exe"; }
        }

        /// <summary>
        /// Private Key'in serverPrivate.key formatında kayıtlı olduğu dosya
        /// </summary>
        public string PRIVATE_KEY_FILE
        {
            // Reads CurrentDirectory on every call, so the result follows any later change of the
            // working directory rather than the value at construction.
            get { return System.Environment.CurrentDirectory + @"\serverPrivate.key"; }
        }

        /// <summary>
        /// Private Key'in serverPrivate.pem formatında kayıtlı olduğu dosya
        /// </summary>
        public string PRIVATE_PEM_FILE
        {
            get { return System.Environment.CurrentDirectory + @"\serverPrivate.pem"; }
        }

        /// <summary>
        /// Private Key'in PrivateKey.txt formatında kayıtlı olduğu dosya
        /// </summary>
        public string PRIVATE_TXT_FILE
        {
            get { return System.Environment.CurrentDirectory + @"\PrivateKey.txt"; }
        }

        /// <summary>
        /// Private Key'in PrivateKey.xml formatında kayıtlı olduğu dosya
        /// </summary>
        public string PRIVATE_XML_FILE
        {
            get { return System.Environment.CurrentDirectory + @"\PrivateKey.xml"; }
        }

        /// <summary>
        /// Private Key'in PrivateKey.key formatında kayıtlı olduğu dosya
        /// </summary>
        public string PRIVATE_FKEY_FILE
        {
            // Unlike the other paths, this one is based on the executable folder, which stays
            // fixed when the working directory changes, and it can be overridden.
            get { return _privateFkeyFile; }
            set { _privateFkeyFile = value; }
        }

        /// <summary>
        /// Çıktı olarak chain.crt dosyasının oluşturulacağı yerin bilgisini verir
        /// </summary>
        public string CERTIFICATE_FILE
        {
            // Like the other chain outputs, this is recomputed from the current working directory
            // on each read.
            get { return String.Format(@"{0}\chain.crt", System.Environment.CurrentDirectory); }
        }

        /// <summary>
        /// Çıktı olarak chain.pem dosyasının oluşturulacağı yerin bilgisini verir
        /// </summary>
        public string CERTIFICATE_PEM_FILE
        {
            get { return String.Format(@"{0}\chain.pem", System.Environment.CurrentDirectory); }
        }

        /// <summary>
        /// Çıktı olarak chain.pfx dosyasının oluşturulacağı yerin bilgisini verir
        /// </summary>
        public string CERTIFICATE_PFX_FILE
        {
            get { return String.Format(@"{0}\chain.pfx", System.Environment.CurrentDirectory); }
        }

        /// <summary>
        /// Arguments of openssl: the pfx file to the private key in PEM, and the certificate file to PEM
        /// </summary>
        public string OPENSSL_PFX2PEM_ARGS
        {
            get { return "pkcs12 -nocerts -nodes -in "; }
        }

        public string OPENSSL_PFX2PEM_ARGS2
        {
            get { return "x509 -in "; }
        }

        /// <summary>
        /// Arguments of openssl: the private key PEM to text
        /// </summary>
        public string OPENSSL_PEM2TXT_ARGS
        {
            get { return "rsa -in "; }
        }

        public string OPENSSL_PEM2TXT_ARGS2
        {
            get { return " -text -noout -out "; }
        }

        /// <summary>
        /// Arguments of openssl: the private key and certificate PEM to a pfx file with a password
        /// </summary>
        public string OPENSSL_PEM2PFX_ARGS
        {
            get { return "pkcs12 -export -out "; }
        }

        public string OPENSSL_PEM2PFX_ARGS2
        {
            get { return " -inkey "; }
        }

        public string OPENSSL_PEM2PFX_ARGS3
        {
            get { return " -in "; }
        }

        public string OPENSSL_PEM2PFX_ARGS4
        {
            get { return " -passout pass:"; }
        }
    }
}
