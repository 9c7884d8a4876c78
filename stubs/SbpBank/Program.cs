// Stand-in for the bank's fast-payment service, run by hand: SbpBank.exe [port]; stops on Enter (or when killed).
using System;
using System.Threading;

namespace SbpBank
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new SbpBankServer(args.Length > 0 ? int.Parse(args[0]) : 8085))
            {
                server.Start();
                Console.WriteLine("SBP bank stand-in on " + server.Url + " (every QR stays unpaid); Enter stops it");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
