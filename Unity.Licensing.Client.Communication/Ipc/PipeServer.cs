/*
 * Accepts pipe connections in a loop and hands each one to a background task, so the loop goes
 * straight back to accepting. Requests on a connection are handled strictly in turn. Each reply is
 * written and flushed before the next line is read. Cancelling the token stops the accept loop and
 * the reads in progress.
 */
using System.IO.Pipes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Unity.Licensing.Ipc;

/// <summary>
/// Listens on a named pipe (a Unix socket off Windows). Each connection gets its own service scope,
/// and so its own pipe context, and is served one JSON line per request.
/// </summary>
public class PipeServer
{
    private readonly string m_PipeName;
    private readonly IServiceProvider m_Services;
    private readonly MessageDispatcher m_Dispatcher;
    private readonly ILogger<PipeServer> m_Logger;

    public PipeServer(string pipeName, IServiceProvider services, MessageDispatcher dispatcher)
    {
        m_PipeName = pipeName;
        m_Services = services;
        m_Dispatcher = dispatcher;
        m_Logger = services.GetRequiredService<ILogger<PipeServer>>();
    }

    public async Task RunAsync(CancellationToken ct)
    {
        m_Logger.LogInformation("Listening on pipe '{PipeName}'", m_PipeName);
        while (!ct.IsCancellationRequested)
        {
            // A new server instance is created on every pass, up to the system maximum. This lets
            // another client connect while earlier ones are still being served.
            var pipe = new NamedPipeServerStream(m_PipeName, PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try
            {
                await pipe.WaitForConnectionAsync(ct);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the wait ends the loop. The unconnected pipe is disposed
                // here because no serving task owns it.
                await pipe.DisposeAsync();
                break;
            }

            // The task is not awaited. The pipe is handed over to ServeAsync, which disposes it.
            _ = Task.Run(() => ServeAsync(pipe, ct));
        }
    }

    private async Task ServeAsync(NamedPipeServerStream pipe, CancellationToken ct)
    {
        // The scope lasts for the whole connection, so every request on it shares the same scoped
        // instances.
        using var scope = m_Services.CreateScope();
        await using (pipe)
        {
            try
            {
                using var reader = new StreamReader(pipe);
                // AutoFlush sends each reply line as soon as it is written. A client that waits
                // for a response line needs this.
                await using var writer = new StreamWriter(pipe) { AutoFlush = true };
                string line;
                // Null means the client closed its end, which ends the connection normally.
                while ((line = await reader.ReadLineAsync(ct)) != null)
                {
                    // Blank lines are skipped and get no reply.
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        await writer.WriteLineAsync(m_Dispatcher.Dispatch(line, scope.ServiceProvider, ct));
                    }
                }
            }
            catch (Exception ex) when (ex is IOException or OperationCanceledException)
            {
                // A broken pipe or a shutdown is expected here, so it is logged only at debug
                // level.
                m_Logger.LogDebug("Connection closed: {Message}", ex.Message);
            }
        }
    }
}
