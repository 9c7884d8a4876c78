using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Cryptography.Components;

// Makes a PFX (password "pw") and its .cer for a 2048- and a 1024-bit key with openssl, then runs the jobs.
class Program
{
    static string dir = Path.Combine(Path.GetTempPath(), "crypto-example");

    static string Openssl(string args)
    {
        var psi = new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (var p = Process.Start(psi))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new Exception("openssl " + args + ": " + p.StandardError.ReadToEnd());
            return output;
        }
    }

    static void MakeInput(int bits)
    {
        string serial = "7" + Guid.NewGuid().ToString("N").Substring(0, 31) + "01020304";
        Openssl(string.Format("req -x509 -newkey rsa:{1} -nodes -keyout {0}/k{1}.pem -out {0}/c{1}.pem -subj /CN=Example{1} -days 365 -set_serial 0x{2}", dir, bits, serial));
        Openssl(string.Format("x509 -in {0}/c{1}.pem -outform DER -out {0}/c{1}.cer", dir, bits));
        Openssl(string.Format("pkcs12 -export -inkey {0}/k{1}.pem -in {0}/c{1}.pem -passout pass:pw -out {0}/p{1}.pfx", dir, bits));
    }

    static void Sign(string keyFile, int bits, X509Certificate2 cert)
    {
        var fc = new FirebirdCryptography { PrivateKeySize = bits };
        var pub = (RSACryptoServiceProvider)cert.PublicKey.Key;
        byte[] text = Encoding.UTF8.GetBytes("some text");
        Console.WriteLine("  MD5 signature verifies: " + pub.VerifyData(text, "MD5", Convert.FromBase64String(fc.EncryptData("some text", keyFile))));
        Console.WriteLine("  SHA-1 signature verifies: " + pub.VerifyData(text, "SHA1", Convert.FromBase64String(fc.EncryptDataSHA1("some text", keyFile))));
        Console.WriteLine("  SHA-256 signature verifies: " + pub.VerifyData(text, "SHA256", Convert.FromBase64String(fc.EncryptDataSHA256("some text", keyFile))));
        Console.WriteLine("  date of expiry: " + fc.GetDateOfExpiry(keyFile).ToString("u") + ", certificate no: " + fc.GetNoCertificate(keyFile).Substring(2));
    }

    static void Main()
    {
        Directory.CreateDirectory(dir);
        MakeInput(2048);
        MakeInput(1024);
        var cert2048 = new X509Certificate2(dir + "/c2048.cer");
        var cert1024 = new X509Certificate2(dir + "/c1024.cer");
        Environment.CurrentDirectory = dir;

        Console.WriteLine("Job 1: ExtractAndEncryptPrivateKeyEx (2048-bit PFX)");
        var res = new FirebirdCryptography().ExtractAndEncryptPrivateKeyEx(dir + "/p2048.pfx", "pw", dir + "/c2048.cer", null);
        Console.WriteLine("  State " + res.State + ", serial " + res.SerialNumber.Substring(2) + " (certificate " + cert2048.SerialNumber + ")");
        Console.WriteLine("  valid " + res.ValidFrom.ToString("u") + " .. " + res.ValidTo.ToString("u") + ", key length " + res.PrivateKeyLength);
        Console.WriteLine("  Data is the certificate: " + (res.Data == Convert.ToBase64String(cert2048.RawData)));
        File.WriteAllBytes(dir + "/new.pfx", res.PfxFile);
        bool sameKey = Openssl("pkcs12 -in " + dir + "/new.pfx -passin pass:pw -nocerts -nodes").Contains(Openssl("pkey -in " + dir + "/k2048.pem").Trim());
        Console.WriteLine("  new PFX opens with pw and holds the same key: " + sameKey);
        Console.WriteLine("  key file " + res.ResultKeyFile + " exists: " + File.Exists(res.ResultKeyFile));
        Console.WriteLine("  wrong password gives State " + new FirebirdCryptography().ExtractAndEncryptPrivateKeyEx(dir + "/p2048.pfx", "bad", dir + "/c2048.cer", null).State);

        Console.WriteLine("Job 2: ExtractAndEncryptPrivateKey (1024-bit PFX, expiry 2030-06-30)");
        Console.WriteLine("  returns " + new FirebirdCryptography().ExtractAndEncryptPrivateKey(dir + "/p1024.pfx", "pw", dir + "/c1024.cer", new DateTime(2030, 6, 30)));
        string keyFile1024 = System.Windows.Forms.Application.StartupPath + @"\PrivateKey.key";
        Console.WriteLine("  key file " + keyFile1024 + " exists: " + File.Exists(keyFile1024));
        Console.WriteLine("  wrong password returns " + new FirebirdCryptography().ExtractAndEncryptPrivateKey(dir + "/p1024.pfx", "bad", dir + "/c1024.cer", null));

        Console.WriteLine("Jobs 3, 4 with the 2048-bit key file");
        Sign(res.ResultKeyFile, 2048, cert2048);
        Console.WriteLine("Jobs 3, 4 with the 1024-bit key file");
        Sign(keyFile1024, 1024, cert1024);

        Console.WriteLine("Job 5: GetBase64Certificate is the certificate's DER: "
            + (new FirebirdCryptography().GetBase64Certificate(dir + "/c1024.cer") == Convert.ToBase64String(File.ReadAllBytes(dir + "/c1024.cer"))));
    }
}
