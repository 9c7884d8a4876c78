// Stand-in for the licensing and seats servers: starts the refusing server on 127.0.0.1 and the
// port given (default 0: any free port) until Ctrl+C or SIGTERM.
using LicensingServer;

using var server = new RefusingLicensingServer(args.Length > 0 ? int.Parse(args[0]) : 0);
Console.WriteLine($"Refusing licensing server stand-in on {server.BaseUrl}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;
