/*
 * Runs a named-pipe server on a background task that serves one client at a time, speaks
 * newline-delimited JSON both ways, and listens again after each disconnect or error. Each
 * incoming line is dispatched on its "type" field: most types raise the public events, and "pid"
 * stores a process id and starts a timer that polls that process every 3 s, raising OnTerminate
 * once it is gone. Outgoing messages go through SendAsync, which writes only while a client is
 * connected and lets one writer through at a time. Start begins listening, and Dispose cancels the
 * loop, stops the timer and closes the pipe. Events fire on background threads.
 */
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;

namespace WelvaZa;

/// <summary>
/// IPC server using Windows named pipes (\\.\pipe\mellalin-orb)
/// Protocol: newline-delimited JSON.
/// Orb monitors Tauri process health - if Tauri dies, orb terminates.
/// </summary>
internal sealed class IpcServer : IDisposable
{
    private const string PipeName = "mellalin-orb";
    /// <summary>
    /// Cancelled by Dispose; it ends the accept wait, the read wait and the retry delay in
    /// ListenLoop.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Lets one writer through at a time, so lines from the listen loop and from outside callers of
    /// the Send methods never interleave on the pipe.
    /// </summary>
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private Task? _listenTask;
    private NamedPipeServerStream? _pipe;
    /// <summary>
    /// Non-null only while a client is connected. SendAsync drops messages while it is null, and
    /// replacing it makes sends already waiting on the lock give up.
    /// </summary>
    private StreamWriter? _writer;
    /// <summary>
    /// Set by a "pid" message. Finally does not clear it, so it survives reconnects, and a later
    /// "pid" message replaces it.
    /// </summary>
    private int? _tauriPid;
    private System.Threading.Timer? _healthTimer;
    private const int HealthCheckIntervalMs = 3000;

    public event Action<StateUpdateMessage>? OnStateUpdate;
    public event Action<ErrorMessage>? OnError;
    public event Action? OnTerminate;

    public void Start()
    {
        _listenTask = Task.Run(() => ListenLoop(_cts.Token));
    }

    private async Task ListenLoop(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // With one allowed instance, only one client is served at a time. If the name is
                // already held, construction throws; the outer catch logs it and the loop retries
                // after 500 ms.
                _pipe = new NamedPipeServerStream(
                    PipeName,
                    PipeDirection.InOut,
                    maxNumberOfServerInstances: 1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);

                Console.WriteLine($"[IPC] Listening on \\\\.\\pipe\\{PipeName}");

                await _pipe.WaitForConnectionAsync(ct);
                Console.WriteLine("[IPC] Client connected");
                // Writing without a BOM means the client's first line starts with the JSON itself.
                // AutoFlush sends each line out as soon as it is written.
                _writer = new StreamWriter(_pipe, new UTF8Encoding(false)) { AutoFlush = true };

                // Handshake order: ready first, then two log lines, all before any incoming line
                // is read.
                await SendAsync(new ReadyMessage());
                await SendLogAsync("info", "orb.ipc.connected", new Dictionary<string, string?> { ["pipe"] = PipeName });
                await SendLogAsync("info", "orb.ipc.ready_sent");

                using var reader = new StreamReader(_pipe, Encoding.UTF8);
                while (!ct.IsCancellationRequested)
                {
                    var line = await reader.ReadLineAsync(ct);
                    // Null means the client closed its end. Leaving the inner loop disposes the
                    // pipe in finally, and the outer loop listens again.
                    if (line == null) break;

                    try
                    {
                        using var json = JsonDocument.Parse(line);
                        // A line without a "type" property throws KeyNotFoundException, which the
                        // JsonException handler below does not catch. It reaches the outer
                        // handler, so the connection is dropped and the server listens again.
                        var type = json.RootElement.GetProperty("type").GetString();

                        switch (type)
                        {
                            case "state_update":
                                var stateMsg = JsonSerializer.Deserialize<StateUpdateMessage>(line);
                                if (stateMsg != null)
                                {
                                    Console.WriteLine($"[IPC] state_update -> {stateMsg.State}");
                                    OnStateUpdate?.Invoke(stateMsg);
                                }
                                else
                                {
                                    Console.WriteLine("[IPC] Failed to parse state_update");
                                    await SendLogAsync("warn", "orb.ipc.state_update_parse_failed");
                                }
                                break;

                            case "terminate":
                                Console.WriteLine("[IPC] Received terminate");
                                await SendLogAsync("info", "orb.ipc.terminate_received");
                                OnTerminate?.Invoke();
                                // Returning ends ListenLoop entirely, so no new connection is
                                // accepted after terminate; finally still disposes the pipe.
                                return;

                            case "pid":
                                if (json.RootElement.TryGetProperty("pid", out var pidProp))
                                {
                                    // GetInt32 throws if the value is not a 32-bit integer, which
                                    // ends the connection through the outer handler.
                                    _tauriPid = pidProp.GetInt32();
                                    Console.WriteLine($"[IPC] Tauri PID: {_tauriPid}");
                                    await SendLogAsync("info", "orb.ipc.tauri_pid_registered", new Dictionary<string, string?>
                                    {
                                        ["pid"] = _tauriPid.ToString() ?? ""
                                    });
                                    // Restarting the timer here means each "pid" message resets
                                    // the 3 s polling schedule.
                                    StartHealthMonitor();
                                }
                                break;

                            case "error":
                                var errorMsg = JsonSerializer.Deserialize<ErrorMessage>(line);
                                if (errorMsg != null)
                                {
                                    Console.WriteLine($"[IPC] Error (shake={errorMsg.Shake})");
                                    OnError?.Invoke(errorMsg);
                                }
                                else
                                {
                                    Console.WriteLine("[IPC] Failed to parse error");
                                    await SendLogAsync("warn", "orb.ipc.error_parse_failed");
                                }
                                break;

                            default:
                                Console.WriteLine($"[IPC] Unknown message type: {type}");
                                await SendLogAsync("warn", "orb.ipc.message_unknown", new Dictionary<string, string?> { ["type"] = type ?? "" });
                                break;
                        }
                    }
                    catch (JsonException ex)
                    {
                        Console.WriteLine($"[IPC] JSON parse error: {ex.Message}");
                        await SendLogAsync("warn", "orb.ipc.error_parse_failed", new Dictionary<string, string?> { ["error"] = ex.Message });
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from Dispose surfaces here from the accept or read wait and stops
                // the loop without a retry.
                break;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a broken pipe, is only logged; the loop then rebuilds
                // the pipe after the delay.
                Console.WriteLine($"[IPC] Error: {ex.Message}");
            }
            finally
            {
                // Clearing _writer before disposing the pipe makes concurrent SendAsync calls drop
                // their message instead of writing to a closed pipe.
                _writer = null;
                _pipe?.Dispose();
                _pipe = null;
            }

            // Brief delay before retry
            if (!ct.IsCancellationRequested)
            {
                await Task.Delay(500, ct).ConfigureAwait(false);
            }
        }
    }

    public async Task SendActionAsync(string action, string? meetingId = null, string? calendarEventId = null)
    {
        await SendAsync(new ActionMessage
        {
            Action = action,
            MeetingId = meetingId,
            CalendarEventId = calendarEventId
        });
    }

    public async Task SendLogAsync(string level, string message)
    {
        await SendAsync(new LogMessage { Level = level, Message = message });
    }

    public async Task SendLogAsync(string level, string message, Dictionary<string, string?> context)
    {
        await SendAsync(new LogMessage { Level = level, Message = message, Context = context });
    }

    private async Task SendAsync<T>(T message)
    {
        // The field is copied once so the null check, the identity check and the write all use the
        // same writer, even if the listen loop swaps or clears the field meanwhile.
        var writer = _writer;
        if (writer == null) return;

        var json = JsonSerializer.Serialize(message);

        await _writeLock.WaitAsync().ConfigureAwait(false);
        try
        {
            // If the connection changed while this call waited for the lock, the message belonged
            // to the old client and is dropped.
            if (!ReferenceEquals(_writer, writer)) return;
            await writer.WriteLineAsync(json);
        }
        catch (Exception ex)
        {
            // Write failures are logged and swallowed, so callers never see them.
            Console.WriteLine($"[IPC] Send error: {ex.Message}");
        }
        finally
        {
            _writeLock.Release();
        }
    }

    private void StartHealthMonitor()
    {
        StopHealthMonitor();
        // The first check runs 3000 ms after start and then every 3000 ms on a thread-pool thread.
        _healthTimer = new System.Threading.Timer(CheckTauriHealth, null, HealthCheckIntervalMs, HealthCheckIntervalMs);
    }

    private void StopHealthMonitor()
    {
        _healthTimer?.Dispose();
        _healthTimer = null;
    }

    private void CheckTauriHealth(object? state)
    {
        if (_tauriPid == null) return;

        try
        {
            // GetProcessById throws ArgumentException when no process has that id; the handler
            // below treats that the same as an exited process.
            using var proc = System.Diagnostics.Process.GetProcessById(_tauriPid.Value);
            if (proc.HasExited)
            {
                Console.WriteLine("[IPC] Tauri process has exited, terminating orb");
                OnTerminate?.Invoke();
            }
        }
        catch (ArgumentException)
        {
            // Process doesn't exist
            Console.WriteLine("[IPC] Tauri process not found, terminating orb");
            OnTerminate?.Invoke();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[IPC] Health check error: {ex.Message}");
        }
    }

    public void Dispose()
    {
        StopHealthMonitor();
        // Cancelling wakes any accept or read waiting on the token, and the pipe is then closed
        // directly.
        _cts.Cancel();
        _pipe?.Dispose();
        _cts.Dispose();
        _writeLock.Dispose();
    }
}
