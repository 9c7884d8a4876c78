/*
 * Entry point that requires exactly one argument, the pipe name. It wires up the services and runs
 * the pipe server until Ctrl+C. Most services are singletons shared by every connection, while the
 * pipe context and the controllers are scoped per connection. ControllerTypes feeds both the
 * scoped registrations and the dispatcher's routing table, so an entry added there becomes both
 * resolvable and routable.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Unity.Licensing.Client.Communication.Controllers;
using Unity.Licensing.Client.Services;
using Unity.Licensing.Client.Services.LicenseActivation;
using Unity.Licensing.Client.Services.Licensing;
using Unity.Licensing.EntitlementContext;
using Unity.Licensing.EntitlementResolver;
using Unity.Licensing.EntitlementResolver.License;
using Unity.Licensing.Ipc;
using Unity.Licensing.Platform;
using Unity.Licensing.Platform.FileSystem;
using Unity.Licensing.Platform.Permissions;

namespace Unity.Licensing.Client.Communication;

/// <summary>
/// The licensing client: serves the controllers on a named pipe given as the first argument.
/// </summary>
public static class Program
{
    /// <summary>
    /// The dispatcher keys each entry by its base class's generic argument name. Two controllers
    /// for request types with the same name would therefore make building the dispatcher fail.
    /// </summary>
    internal static readonly Type[] ControllerTypes =
    {
        typeof(HandshakeController), typeof(FeatureStatusController), typeof(GetSeatsController),
        typeof(LicenseImportController), typeof(ManualLicenseActivationController), typeof(ReturnBorrowController),
    };

    public static ServiceProvider BuildServices()
    {
        var services = new ServiceCollection()
            .AddLogging(builder => builder.AddSimpleConsole(options => options.SingleLine = true))
            .AddSingleton(LicensingClientConfig.Load())
            .AddSingleton(PlatformHelper.RuntimeInfo)
            .AddSingleton<IFileSystem, PhysicalFileSystem>()
            .AddSingleton<IPermissionService, PermissionService>()
            .AddSingleton<IContextProvider, ContextProvider>()
            .AddSingleton<IContextValidator, ContextValidator>()
            .AddSingleton<ILicensePublicKeyCertificateStore, LicensePublicKeyCertificateStore>()
            .AddSingleton<IEntitlementResolverProvider, EntitlementResolverProvider>()
            .AddSingleton<IManualLicenseActivationService, ManualLicenseActivationService>()
            .AddSingleton<IFloatingLicensingService, FloatingLicensingService>()
            .AddSingleton<IGenesisLicensingService, GenesisLicensingService>()
            .AddSingleton<ILicensingOrchestrator, LicensingOrchestrator>()
            .AddScoped<PipeContext>()
            .AddScoped<IPipeContext>(sp => sp.GetRequiredService<PipeContext>())
            .AddScoped<IMutablePipeContext>(sp => sp.GetRequiredService<PipeContext>());
        foreach (var controllerType in ControllerTypes)
        {
            // Controllers are scoped, so a controller resolved by the dispatcher sees its own
            // connection's pipe context.
            services.AddScoped(controllerType);
        }
        return services.BuildServiceProvider();
    }

    public static async Task<int> Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("Usage: Unity.Licensing.Client.Communication <pipe name>");
            // Exit code 1 signals wrong usage; a normal shutdown returns 0.
            return 1;
        }

        using var cts = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) =>
        {
            // Setting Cancel keeps the process alive. The token can then stop the accept loop, and
            // Main can dispose the services and return 0.
            e.Cancel = true;
            cts.Cancel();
        };
        // The provider is disposed once the server loop returns, and it disposes the disposable
        // services it created.
        await using var services = BuildServices();
        await new PipeServer(args[0], services, new MessageDispatcher(ControllerTypes)).RunAsync(cts.Token);
        return 0;
    }
}
