/*
 * Exercises the FirebirdCryptography component against real openssl runs. The Input fixture
 * creates a 2048-bit and a 1024-bit key, wraps each in a self-signed certificate and a PFX, runs
 * the component once per key, and keeps copies of the key files it writes. The tests read those
 * results and files. They sign text with the saved keys and verify the signatures against the
 * certificates' public keys, and they cover wrong passwords, a certificate of another key,
 * passwords that need quoting, and keys whose CRT values are one byte short. Later successful
 * calls rewrite the component's fixed key file, so tests read the fixture's copies instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Cryptography.Components;
using Cryptography.Configuration;
using Cryptography.Entities;
using Xunit;

namespace Cryptography.Tests
{
    // Makes the input with openssl (stubs/ first on PATH) and runs job 1 (2048 bits) and job 2 (1024 bits) once.
    public class Input : IDisposable
    {
        /// <summary>
        /// Passed to the 1024-bit run only; KeyFile_HoldsExpiryAndCertificateNumber expects to read
        /// this exact date back from the key file.
        /// </summary>
        public static readonly DateTime Expiry = new DateTime(2031, 1, 2, 3, 4, 5);
        /// <summary>
        /// Each run gets its own folder under the temp path, named by a new Guid, and Dispose
        /// deletes it recursively.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "crypto-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string Dir;
        public readonly CertificateInfo Result2048;
        public readonly int Result1024;
        public readonly string KeyFile2048, KeyFile1024;

        public Input()
        {
            string up = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one folder at a time from the test binaries until a folder holding
            // stubs/openssl.exe is found. If no ancestor has one, GetDirectoryName finally returns
            // null and Path.Combine throws.
            while (!File.Exists(Path.Combine(up, "stubs", "openssl.exe")))
                up = Path.GetDirectoryName(up.TrimEnd('/'));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(up, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Dir = Path.Combine(root, "in");
            Directory.CreateDirectory(Dir);
            // The component writes its files beside the working directory (its paths end in @"\name").
            Environment.CurrentDirectory = Dir;
            Openssl("genrsa -out " + P("k2048.key") + " 2048");
            Openssl("genrsa -out " + P("k1024.key") + " 1024");
            Make("k2048", "pw");
            Make("k1024", "pw");
            // The 2048-bit run uses the Ex variant with no expiry. Its ResultKeyFile is copied
            // right away because Dispose deletes the original.
            Result2048 = new FirebirdCryptography().ExtractAndEncryptPrivateKeyEx(P("k2048.pfx"), "pw", P("k2048.cer"), null);
            KeyFile2048 = P("2048.key");
            File.Copy(Result2048.ResultKeyFile, KeyFile2048);
            // The 1024-bit run writes the component's fixed PRIVATE_FKEY_FILE. The copy must be
            // made here, because ExtractAndEncryptPrivateKey_WritesKeyFile and the other
            // successful runs write different keys into that same file.
            Result1024 = new FirebirdCryptography().ExtractAndEncryptPrivateKey(P("k1024.pfx"), "pw", P("k1024.cer"), Expiry);
            KeyFile1024 = P("1024.key");
            File.Copy(new Constants().PRIVATE_FKEY_FILE, KeyFile1024);
        }

        public string P(string name) { return Path.Combine(Dir, name); }

        /// <summary>
        /// Runs openssl and returns its standard output. The password travels in the PW environment
        /// variable so commands can read it with env:PW, keeping quotes and spaces off the command
        /// line. Output is read to the end before WaitForExit so a full pipe cannot stall the child
        /// process. A nonzero exit fails the test with the error output as the message.
        /// </summary>
        public string Openssl(string args, string password = "")
        {
            var psi = new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["PW"] = password;
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, args + ": " + p.StandardError.ReadToEnd());
                return output;
            }
        }

        // A certificate (20-byte serial, DER .cer) and a PFX for the key in name.key.
        public void Make(string name, string password)
        {
            // 1 + 32 + 7 = 40 hex digits, which makes a 20-byte serial. The leading 5 is nonzero
            // with the top bit clear, so the DER integer stays positive and keeps all 20 bytes.
            string serial = "5" + Guid.NewGuid().ToString("N") + "1234567";
            Openssl("req -x509 -key " + P(name + ".key") + " -out " + P(name + ".pem") + " -subj /CN=" + name + " -days 30 -set_serial 0x" + serial);
            Openssl("x509 -in " + P(name + ".pem") + " -outform DER -out " + P(name + ".cer"));
            // The PFX bundles the key and the PEM certificate, encrypted with the password taken
            // from PW.
            Openssl("pkcs12 -export -inkey " + P(name + ".key") + " -in " + P(name + ".pem") + " -passout env:PW -out " + P(name + ".pfx"), password);
        }

        // The component writes its key files beside Application.StartupPath (the test host's folder).
        public void Dispose()
        {
            File.Delete(Result2048.ResultKeyFile);
            File.Delete(new Constants().PRIVATE_FKEY_FILE);
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(root, true);
        }
    }

    public class FirebirdCryptographyTests : IClassFixture<Input>
    {
        readonly Input input;

        public FirebirdCryptographyTests(Input input) { this.input = input; }

        X509Certificate2 Cert(int bits) { return new X509Certificate2(input.P("k" + bits + ".cer")); }

        static string FromSerial(X509Certificate2 cert)
        {
            // SerialNumber is a 40-character hex string, and this takes the characters at odd
            // indexes 1, 3 … 39, the second digit of each byte. For a serial ending in 1234567,
            // the result ends in 1357. Tests only require the component's serial number to end
            // with these 20 characters.
            return new string(Enumerable.Range(0, 20).Select(i => cert.SerialNumber[2 * i + 1]).ToArray());
        }

        [Fact]
        public void ExtractAndEncryptPrivateKeyEx_GivesCertificateInfoPfxAndKeyFile()
        {
            var res = input.Result2048;
            var cert = Cert(2048);
            Assert.Equal(FailCodes.Success, res.State);
            Assert.EndsWith(FromSerial(cert), res.SerialNumber);
            Assert.Equal(cert.NotBefore, res.ValidFrom);
            Assert.Equal(cert.NotAfter, res.ValidTo);
            Assert.Equal(Convert.ToBase64String(cert.RawData), res.Data);
            Assert.Equal(2048, res.PrivateKeyLength);
            Assert.True(File.Exists(res.ResultKeyFile));
            File.WriteAllBytes(input.P("new.pfx"), res.PfxFile);
            // The returned PFX must hold the original private key. openssl's printout of k2048.key
            // has to appear inside the unencrypted dump of the new PFX, opened with password pw.
            Assert.Contains(input.Openssl("pkey -in " + input.P("k2048.key")),
                input.Openssl("pkcs12 -in " + input.P("new.pfx") + " -passin pass:pw -nocerts -nodes"));
            var c = new Constants();
            // After a successful Ex run, none of the component's intermediate key and certificate
            // files may remain.
            Assert.All(new[] { c.PRIVATE_KEY_FILE, c.PRIVATE_PEM_FILE, c.PRIVATE_TXT_FILE, c.PRIVATE_XML_FILE, c.CERTIFICATE_FILE, c.CERTIFICATE_PEM_FILE, c.CERTIFICATE_PFX_FILE },
                f => Assert.False(File.Exists(f), f));
        }

        [Fact]
        public void ExtractAndEncryptPrivateKey_WritesKeyFile()
        {
            Assert.Equal(0, input.Result1024);
            Assert.True(File.Exists(new Constants().PRIVATE_FKEY_FILE));
            // A 2048-bit key is saved whole, with the 2048-bit key of the key file.
            Assert.Equal(0, new FirebirdCryptography().ExtractAndEncryptPrivateKey(input.P("k2048.pfx"), "pw", input.P("k2048.cer"), null));
            // PrivateKeySize must match the key stored in the file;
            // KeyFile_ReadWithOtherKeySize_Throws shows the mismatch case.
            string signature = new FirebirdCryptography { PrivateKeySize = 2048 }.EncryptDataSHA256("some text", new Constants().PRIVATE_FKEY_FILE);
            Assert.True(((RSACryptoServiceProvider)Cert(2048).PublicKey.Key).VerifyData(Encoding.UTF8.GetBytes("some text"), "SHA256", Convert.FromBase64String(signature)));
        }

        [Theory]
        [InlineData(1024)]
        [InlineData(2048)]
        public void EncryptData_SignaturesVerifyWithCertificate(int bits)
        {
            string keyFile = bits == 2048 ? input.KeyFile2048 : input.KeyFile1024;
            var fc = new FirebirdCryptography { PrivateKeySize = bits };
            var pub = (RSACryptoServiceProvider)Cert(bits).PublicKey.Key;
            byte[] text = Encoding.UTF8.GetBytes("some text");
            // The three EncryptData methods return Base64 signatures, not ciphertext. Each must
            // verify with the certificate's public key under PKCS#1 v1.5, using MD5, SHA-1 and
            // SHA-256 in turn.
            Assert.True(pub.VerifyData(text, "MD5", Convert.FromBase64String(fc.EncryptData("some text", keyFile))));
            Assert.True(pub.VerifyData(text, "SHA1", Convert.FromBase64String(fc.EncryptDataSHA1("some text", keyFile))));
            Assert.True(pub.VerifyData(text, "SHA256", Convert.FromBase64String(fc.EncryptDataSHA256("some text", keyFile))));
        }

        [Fact]
        public void KeyFile_HoldsExpiryAndCertificateNumber()
        {
            // With an explicit expiry, the key file gives that date back. With null, as in the
            // 2048-bit run, it gives the certificate's NotAfter.
            Assert.Equal(Input.Expiry, new FirebirdCryptography().GetDateOfExpiry(input.KeyFile1024));
            Assert.EndsWith(FromSerial(Cert(1024)), new FirebirdCryptography().GetNoCertificate(input.KeyFile1024));
            Assert.Equal(Cert(2048).NotAfter, new FirebirdCryptography { PrivateKeySize = 2048 }.GetDateOfExpiry(input.KeyFile2048));
        }

        [Fact]
        public void KeyFile_ReadWithOtherKeySize_Throws()
        {
            // At its default size the component cannot read a 2048-bit key file. ThrowsAny also
            // accepts subclasses of CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => new FirebirdCryptography().EncryptDataSHA1("some text", input.KeyFile2048));
        }

        [Fact]
        public void GetBase64Certificate_IsDer()
        {
            string cer = input.P("k1024.cer");
            // The .cer written by Make is DER, so the expected value is simply the file's bytes in
            // Base64.
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(cer)), new FirebirdCryptography().GetBase64Certificate(cer));
        }

        [Fact]
        public void WrongPassword_IsReported()
        {
            // The Ex variant reports a wrong password as PrivateKeyInvalidPassword and the integer
            // variant as 1. The O'Brien case checks that a quote inside the password still gives
            // the wrong-password result rather than another failure.
            Assert.Equal(FailCodes.PrivateKeyInvalidPassword,
                new FirebirdCryptography().ExtractAndEncryptPrivateKeyEx(input.P("k1024.pfx"), "bad", input.P("k1024.cer"), null).State);
            Assert.Equal(1, new FirebirdCryptography().ExtractAndEncryptPrivateKey(input.P("k1024.pfx"), "bad", input.P("k1024.cer"), null));
            Assert.Equal(1, new FirebirdCryptography().ExtractAndEncryptPrivateKey(input.P("k1024.pfx"), "O'Brien", input.P("k1024.cer"), null));
        }

        [Fact]
        public void CertificateOfAnotherKey_FailsValidation()
        {
            // A valid PFX paired with the certificate of a different key is expected to give 4,
            // not the wrong-password 1.
            Assert.Equal(4, new FirebirdCryptography().ExtractAndEncryptPrivateKey(input.P("k1024.pfx"), "pw", input.P("k2048.cer"), null));
        }

        [Theory]
        [InlineData("p w")]
        [InlineData("a\\b\"c\\")]
        [InlineData("O'Brien-2048")]
        public void PasswordNeedingQuotes_IsPassedToOpenssl(string password)
        {
            // Each theory row overwrites q.key with the 1024-bit key and builds a new PFX under
            // that row's password. Make passes the password through PW, so only the component's
            // own handing of it to openssl is tested.
            File.Copy(input.P("k1024.key"), input.P("q.key"), true);
            input.Make("q", password);
            Assert.Equal(0, new FirebirdCryptography().ExtractAndEncryptPrivateKey(input.P("q.pfx"), password, input.P("q.cer"), null));
        }

        /// <summary>
        /// Extended Euclid: returns x in [0, m) with a·x ≡ 1 mod m, given gcd(a, m) = 1. For
        /// example, Inverse(3, 7) steps to (1, −2, 3, 1), then (−2, 7, 1, 0); it ends with t = −2,
        /// which plus 7 gives 5, and 3·5 = 15 = 2·7 + 1.
        /// </summary>
        static BigInteger Inverse(BigInteger a, BigInteger m)
        {
            BigInteger t = 0, nt = 1, r = m, nr = a % m, x;
            while (nr != 0) { x = r / nr; (t, nt, r, nr) = (nt, t - x * nt, nr, r - x * nr); }
            return t < 0 ? t + m : t;
        }

        static byte[] Der(byte tag, byte[] body)
        {
            int n = body.Length;
            // Short length form below 128. Below 256 it is 0x81 plus one byte, so a 200-byte body
            // gets 0x81 0xC8. Otherwise it is 0x82 plus two bytes, which the whole 1024-bit key
            // sequence needs.
            byte[] len = n < 128 ? new[] { (byte)n } : n < 256 ? new byte[] { 0x81, (byte)n } : new byte[] { 0x82, (byte)(n >> 8), (byte)n };
            return new[] { tag }.Concat(len).Concat(body).ToArray();
        }

        // openssl prints a value without its leading zero bytes; the parsed parameter must keep its full length.
        // Pairs primes of openssl keys until dp, dq or qinv (the values signing uses) has a leading zero byte.
        [Fact]
        public void KeyWithShortValue_IsReadRight()
        {
            var primes = new List<BigInteger>();
            // Sixteen 1024-bit keys give 32 primes of about 512 bits each.
            for (int i = 0; i < 16; i++)
            {
                input.Openssl("genrsa -out " + input.P("s.key") + " 1024");
                string text = input.Openssl("rsa -in " + input.P("s.key") + " -text -noout");
                foreach (string n in new[] { "prime1", "prime2" })
                    primes.Add(BigInteger.Parse("0" + Regex.Replace(Regex.Match(text, n + @":\n((\s+[0-9a-f:]+\n)+)").Groups[1].Value, @"[\s:]", ""), NumberStyles.HexNumber));
            }
            BigInteger e = 65537;
            // For every ordered pair of distinct primes, builds the PKCS#1 RSAPrivateKey fields in
            // order: version 0, n, e, d, p, q, dp, dq, qinv. l is lcm(p−1, q−1), and pairs where e
            // shares a factor with l are skipped because no d exists for them.
            var key = (from p in primes from q in primes where p != q
                       let l = (p - 1) * (q - 1) / BigInteger.GreatestCommonDivisor(p - 1, q - 1)
                       where BigInteger.GreatestCommonDivisor(e, l).IsOne
                       let d = Inverse(e, l)
                       select new BigInteger[] { 0, p * q, e, d, p, q, d % (p - 1), d % (q - 1), Inverse(q, p) })
                .First(k => k.Skip(6).Any(v => v < BigInteger.Pow(2, 504)));
            // ToByteArray is little-endian two's complement. Reversed, it is big-endian, with a
            // zero sign byte whenever the top bit is set, which is what a DER INTEGER (tag 2)
            // needs. The nine integers are wrapped in a SEQUENCE (0x30).
            File.WriteAllBytes(input.P("s.der"), Der(0x30, key.SelectMany(v => Der(2, v.ToByteArray().Reverse().ToArray())).ToArray()));
            // Converts the hand-built DER key into the PEM s.key that Make then wraps in a
            // certificate and PFX.
            input.Openssl("rsa -inform DER -in " + input.P("s.der") + " -out " + input.P("s.key"));
            input.Make("s", "pw");
            Assert.Equal(0, new FirebirdCryptography().ExtractAndEncryptPrivateKey(input.P("s.pfx"), "pw", input.P("s.cer"), null));
        }
    }
}
