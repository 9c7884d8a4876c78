// Host example: sets up the stand-in host's restaurant and the plug-in's settings, constructs CompasPlugin,
// then acts as the Compas client over TLS and presses the plug-in's button.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Resto.Front.Api.CompasPlugin;
using Resto.Front.Api.CompasPlugin.Properties;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Cheques;
using Resto.Front.Api.V5.InMemory;
using Resto.Front.Api.V5.UI;

namespace CompasHostExample
{
    public static class Program
    {
        public const string Pin = "1234", Password = "secret";

        public static void Main()
        {
            var dir = Path.Combine(Path.GetTempPath(), "compas-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var ops = Restaurant();
            var integration = new Integration();
            var log = new StreamWriter(Path.Combine(dir, "plugin.log")) { AutoFlush = true };
            using (var plugin = Start(dir, ops, integration, log))
            {
                var client = new CompasClient(dir, "client");
                var order1 = ops.Orders[0];
                var order2 = ops.Orders[1];
                foreach (var request in new Func<object>[]
                {
                    () => new { action = "getTables" },
                    () => new { action = "getOrders", tableId = order1.Tables[0].Id },
                    () => new { action = "discountOrder", orderId = order1.Id, discountCard = "777" },
                    () => new { action = "closeOrder", orderId = order2.Id },
                    () => new { action = "payOrder", orderId = order1.Id, amount = order1.ResultSum },
                    () => new { action = "getOrders", tableId = order1.Tables[0].Id },
                })
                {
                    var json = JsonConvert.SerializeObject(request());
                    Console.WriteLine("> " + json);
                    Console.WriteLine("< " + client.Post(json));
                }
                Console.WriteLine("Notifications: " + string.Join("; ", ops.Notifications));
                integration.Press(integration.Buttons.Single(), new Chooser(2), new Printer(), null);
            }
            Console.WriteLine("Plug-in log: " + Path.Combine(dir, "plugin.log"));
        }

        // The host's part: its context, the plug-in's settings (keys made in dir, a free port) and the plug-in.
        public static CompasPlugin Start(string dir, Operations ops, Integration integration, TextWriter log)
        {
            MakeKeys(dir, "server");
            MakeKeys(dir, "client");
            PluginContext.Initialize(new Log(log), ops, integration);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var settings = Settings.Default;
            settings.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            settings.ServerCert = Path.Combine(dir, "server.pfx");
            settings.ServerCertPassword = Password;
            settings.PinCode = Pin;
            settings.PaymentType = "Compas";
            settings.PublicKey = new StringCollection { Path.Combine(dir, "client.pem") };
            return new CompasPlugin();
        }

        public static Operations Restaurant()
        {
            var ops = new Operations();
            ops.UsersByPin.Add(Pin, new User { Name = "Анна" });
            ops.PaymentTypes.Add(new PaymentType { Name = "Наличные" });
            ops.PaymentTypes.Add(new PaymentType { Name = "Compas" });
            ops.DiscountCards.Add(new DiscountCard { CardNumber = "777", Percent = 10 });
            foreach (var name in new[] { "Зал", "Терраса" })
            {
                var section = new Section { Name = name };
                for (int i = 1; i <= 2; i++)
                    section.Tables.Add(new Table { Number = ops.Sections.Count * 10 + i });
                ops.Sections.Add(section);
            }
            var soup = new Product { Name = "Борщ", CashRegister = 1 };
            var cream = new Product { Name = "Сметана", CashRegister = 1 };
            var tea = new Product { Name = "Чай", CashRegister = 1 };
            var wine = new Product { Name = "Вино", CashRegister = 2 };
            var table1 = ops.Sections[0].Tables[0];
            var soupItem = Item(soup, 350);
            soupItem.Modifiers.Add(Item(cream, 30));
            soupItem.Comment = new ItemComment { Comment = "без лука" };
            AddOrder(ops, table1, "Иван", soupItem, Item(tea, 100, 2));
            AddOrder(ops, ops.Sections[0].Tables[1], "Пётр", Item(soup, 350), Item(wine, 500));
            var banquet = AddOrder(ops, table1, "Банкет", Item(wine, 500, 10));
            banquet.IsBanquetOrder = true;
            ops.Reserves.Add(new Reserve { Order = banquet, EstimatedStartTime = DateTime.Now.AddHours(2) });
            return ops;
        }

        public static ProductItem Item(Product product, decimal price, decimal amount = 1)
        {
            return new ProductItem { Product = product, Price = price, Amount = amount };
        }

        public static Order AddOrder(Operations ops, Table table, string guest, params ProductItem[] items)
        {
            var order = new Order { Number = ops.Orders.Count + 1, Waiter = ops.UsersByPin[Pin] };
            order.Tables.Add(table);
            order.Guests.Add(new Guest { Name = guest });
            order.Items.AddRange(items);
            ops.Orders.Add(order);
            return order;
        }

        // Writes dir/name.pfx (a self-signed certificate with its RSA key) and dir/name.pem (its public key).
        public static void MakeKeys(string dir, string name)
        {
            var random = new SecureRandom();
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(random, 2048));
            var pair = keys.GenerateKeyPair();
            var subject = new X509Name("CN=" + name);
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ProbablePrime(64, random));
            generator.SetIssuerDN(subject);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(pair.Public);
            var cert = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(name, new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(cert) });
            using (var file = File.Create(Path.Combine(dir, name + ".pfx")))
                store.Save(file, Password.ToCharArray(), random);
            using (var writer = new StreamWriter(Path.Combine(dir, name + ".pem")))
                new PemWriter(writer).WriteObject(pair.Public);
        }
    }

    // The Compas client: one HTTP POST with a JSON body per TLS connection, made with its client certificate.
    public class CompasClient
    {
        private readonly X509Certificate2 certificate, server;
        private readonly int port = Settings.Default.Port;

        public CompasClient(string dir, string name)
        {
            certificate = new X509Certificate2(Path.Combine(dir, name + ".pfx"), Program.Password);
            server = new X509Certificate2(Path.Combine(dir, "server.pfx"), Program.Password);
        }

        public string Post(string json)
        {
            using (var tcp = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 10000 })
            using (var ssl = new SslStream(tcp.GetStream(), false, (s, c, chain, e) => c.GetCertHashString() == server.GetCertHashString()))
            {
                ssl.AuthenticateAsClient("localhost", new X509CertificateCollection { certificate }, SslProtocols.Tls12, false);
                var body = Encoding.UTF8.GetBytes(json);
                var head = Encoding.ASCII.GetBytes("POST / HTTP/1.0\r\nHost: localhost\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\n\r\n");
                ssl.Write(head.Concat(body).ToArray());
                tcp.Client.Shutdown(SocketShutdown.Send);
                var reply = new StreamReader(ssl, Encoding.UTF8).ReadToEnd();
                return reply.Substring(reply.IndexOf('{'));
            }
        }
    }

    // The host's table chooser as the user answers it: picks the item at index, or -1 to cancel.
    public class Chooser : IViewManager
    {
        private readonly int index;

        public Chooser(int index) { this.index = index; }

        public int ShowChooserPopup(string title, IReadOnlyList<string> items)
        {
            Console.WriteLine(title + ": " + string.Join(" | ", items) + " -> " + (index < 0 ? "cancel" : items[index]));
            return index;
        }
    }

    public class Printer : IReceiptPrinter
    {
        public List<ReceiptSlip> Printed { get; } = new List<ReceiptSlip>();

        public void Print(ReceiptSlip slip)
        {
            Printed.Add(slip);
            Console.WriteLine("Printed: " + slip.Doc);
        }
    }
}
