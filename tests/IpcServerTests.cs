/*
 * Runs IpcServer end to end through a real named-pipe client. xunit builds a new instance of the
 * class for each test, so each test gets its own server, started and connected to in
 * InitializeAsync. Lines the server writes are parsed one at a time by ReadAsync, and messages the
 * server handles are observed through its events, captured in TaskCompletionSource objects whose
 * wait Within bounds with a timeout. Event handlers are attached before the greeting is skipped
 * and before any line is written, so the server cannot raise an event before the test is
 * listening.
 */
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using WelvaZa;
using Xunit;

namespace WelvaZa.Tests;

/// <summary>
/// Drives IpcServer over the real pipe it declares, as the backend does. The pipe name is fixed,
/// so these tests stay in this one class, whose tests xunit never runs in parallel.
/// </summary>
public sealed class IpcServerTests : IAsyncLifetime
{
    /// <summary>
    /// One bound shared by the connect, each read and awaited events, so a server that stops
    /// answering fails the test after ten seconds instead of blocking the run.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    private readonly IpcServer _server = new();
    /// <summary>
    /// Assigned by ConnectAsync before any test body runs; the null-forgiving initialisers only
    /// silence the nullable warnings.
    /// </summary>
    private NamedPipeClientStream _client = null!;
    private StreamReader _reader = null!;
    private StreamWriter _writer = null!;

    /// <summary>
    /// The server is started first; the client's ConnectAsync then waits up to Wait for the pipe to
    /// appear.
    /// </summary>
    public Task InitializeAsync()
    {
        _server.Start();
        return ConnectAsync();
    }

    public Task DisposeAsync()
    {
        // In AfterDisconnect_AnotherClientConnects, _client is the reconnected client by the time
        // this runs.
        _client.Dispose();
        _server.Dispose();
        return Task.CompletedTask;
    }

    private async Task ConnectAsync()
    {
        // Same pipe name and options as the backend client uses, so the test reaches the server
        // the way the backend does.
        _client = new NamedPipeClientStream(".", "mellalin-orb", PipeDirection.InOut, PipeOptions.Asynchronous);
        await _client.ConnectAsync((int)Wait.TotalMilliseconds);
        _reader = new StreamReader(_client, Encoding.UTF8);
        // UTF8Encoding(false) writes no byte-order mark ahead of the first JSON line, and
        // AutoFlush sends each WriteLineAsync at once, so the server sees every line without an
        // explicit flush.
        _writer = new StreamWriter(_client, new UTF8Encoding(false)) { AutoFlush = true };
    }

    /// <summary>
    /// Reads a single line under a token that cancels after Wait; a null line, meaning the server
    /// closed the pipe, fails the assertion, and a non-JSON line throws from JsonDocument.Parse.
    /// </summary>
    private async Task<JsonElement> ReadAsync()
    {
        using var cts = new CancellationTokenSource(Wait);
        var line = await _reader.ReadLineAsync(cts.Token);
        Assert.NotNull(line);
        return JsonDocument.Parse(line).RootElement;
    }

    /// <summary>Reads the ready message and the two info logs that open every connection.</summary>
    private async Task SkipGreetingAsync()
    {
        // The three lines are ready, orb.ipc.connected and orb.ipc.ready_sent, in the order
        // Connection_SendsReadyThenTwoInfoLogs checks.
        for (var i = 0; i < 3; i++) await ReadAsync();
    }

    /// <summary>
    /// WhenAny returns whichever task finishes first; if the delay wins, Assert.Same fails, so a
    /// missing event fails the test after the timeout instead of hanging, and the second await then
    /// yields the result.
    /// </summary>
    private static async Task<T> Within<T>(TaskCompletionSource<T> tcs, TimeSpan timeout)
    {
        Assert.Same(tcs.Task, await Task.WhenAny(tcs.Task, Task.Delay(timeout)));
        return await tcs.Task;
    }

    [Fact]
    public async Task Connection_SendsReadyThenTwoInfoLogs()
    {
        Assert.Equal("ready", (await ReadAsync()).GetProperty("type").GetString());

        var connected = await ReadAsync();
        Assert.Equal("log", connected.GetProperty("type").GetString());
        Assert.Equal("info", connected.GetProperty("level").GetString());
        Assert.Equal("orb.ipc.connected", connected.GetProperty("message").GetString());
        // The connected log reports the pipe name in its context, the same name the client
        // connected to.
        Assert.Equal("mellalin-orb", connected.GetProperty("context").GetProperty("pipe").GetString());

        var readySent = await ReadAsync();
        Assert.Equal("info", readySent.GetProperty("level").GetString());
        Assert.Equal("orb.ipc.ready_sent", readySent.GetProperty("message").GetString());
    }

    [Fact]
    public async Task StateUpdate_RaisesOnStateUpdateWithItsFields()
    {
        // RunContinuationsAsynchronously keeps the test's continuation from running inline on the
        // thread that raises the event inside the server.
        var received = new TaskCompletionSource<StateUpdateMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        // SetResult would throw if a second state_update arrived; this test sends only one.
        _server.OnStateUpdate += received.SetResult;
        await SkipGreetingAsync();

        // The message is spread over several lines for reading; ReplaceLineEndings("") joins it
        // into one line, because the server takes one message per line.
        await _writer.WriteLineAsync("""
            {"type":"state_update","state":"panelDetectedMatchedEngagement","title":"Design review",
             "meetingId":"m-1","calendarEventId":"e-1","captureMode":"capturing",
             "attendees":[{"name":"Ada Lovelace","email":"ada@example.com","profileImageUrl":"https://example.com/a.png"}]}
            """.ReplaceLineEndings(""));

        var update = await Within(received, Wait);
        Assert.Equal("panelDetectedMatchedEngagement", update.State);
        Assert.Equal("Design review", update.Title);
        Assert.Equal("m-1", update.MeetingId);
        Assert.Equal("e-1", update.CalendarEventId);
        Assert.Equal("capturing", update.CaptureMode);
        // Assert.Single fails unless exactly one attendee came through, and ToModel turns the wire
        // form into the model whose fields are checked.
        var attendee = Assert.Single(update.Attendees!).ToModel();
        Assert.Equal("Ada Lovelace", attendee.Name);
        Assert.Equal("ada@example.com", attendee.Email);
        Assert.Equal("https://example.com/a.png", attendee.ProfileImageUrl);
    }

    [Fact]
    public async Task Error_RaisesOnErrorWithShakeFlag()
    {
        var received = new TaskCompletionSource<ErrorMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        _server.OnError += received.SetResult;
        await SkipGreetingAsync();

        await _writer.WriteLineAsync("""{"type":"error","shake":true,"message":"sync failed"}""");

        var error = await Within(received, Wait);
        Assert.True(error.Shake);
        Assert.Equal("sync failed", error.Message);
    }

    [Fact]
    public async Task UnknownTypeAndInvalidJson_AnswerWithWarnLogs()
    {
        await SkipGreetingAsync();

        // An unknown type is answered with a warn log that echoes the type in its context.
        await _writer.WriteLineAsync("""{"type":"bogus"}""");
        var unknown = await ReadAsync();
        Assert.Equal("warn", unknown.GetProperty("level").GetString());
        Assert.Equal("orb.ipc.message_unknown", unknown.GetProperty("message").GetString());
        Assert.Equal("bogus", unknown.GetProperty("context").GetProperty("type").GetString());

        // The server keeps reading after the unknown type, so this non-JSON line still gets its
        // own warn reply; only the presence of the error entry is checked, not its text.
        await _writer.WriteLineAsync("this is not json");
        var invalid = await ReadAsync();
        Assert.Equal("warn", invalid.GetProperty("level").GetString());
        Assert.Equal("orb.ipc.error_parse_failed", invalid.GetProperty("message").GetString());
        Assert.True(invalid.GetProperty("context").TryGetProperty("error", out _));
    }

    [Fact]
    public async Task SendActionAsync_WritesActionLine()
    {
        await SkipGreetingAsync();

        // IPCAction.OpenMeeting goes out as the wire string open_meeting, with both ids copied
        // into the line.
        await _server.SendActionAsync(IPCAction.OpenMeeting, "m-1", "e-1");

        var action = await ReadAsync();
        Assert.Equal("action", action.GetProperty("type").GetString());
        Assert.Equal("open_meeting", action.GetProperty("action").GetString());
        Assert.Equal("m-1", action.GetProperty("meetingId").GetString());
        Assert.Equal("e-1", action.GetProperty("calendarEventId").GetString());
    }

    [Fact]
    public async Task Terminate_RaisesOnTerminateAndClosesThePipe()
    {
        var terminated = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _server.OnTerminate += () => terminated.TrySetResult(true);
        await SkipGreetingAsync();

        await _writer.WriteLineAsync("""{"type":"terminate"}""");

        // The log line arrives first, then the event fires, then the server closes the pipe.
        Assert.Equal("orb.ipc.terminate_received", (await ReadAsync()).GetProperty("message").GetString());
        await Within(terminated, Wait);
        using var cts = new CancellationTokenSource(Wait);
        // A null from ReadLineAsync means the server's end of the pipe was closed.
        Assert.Null(await _reader.ReadLineAsync(cts.Token));
    }

    [Fact]
    public async Task PidOfMissingProcess_RaisesOnTerminateWithinHealthCheck()
    {
        var terminated = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _server.OnTerminate += () => terminated.TrySetResult(true);
        await SkipGreetingAsync();

        // No process has this id: Linux pids stay far below it and Windows pids are multiples of 4.
        await _writer.WriteLineAsync($$"""{"type":"pid","pid":{{int.MaxValue}}}""");

        var registered = await ReadAsync();
        Assert.Equal("orb.ipc.tauri_pid_registered", registered.GetProperty("message").GetString());
        // The pid comes back in the context as a string, so it is compared with the text of
        // int.MaxValue.
        Assert.Equal(int.MaxValue.ToString(), registered.GetProperty("context").GetProperty("pid").GetString());
        // Six seconds instead of Wait: the server must notice on its own that the process is gone
        // within that time.
        await Within(terminated, TimeSpan.FromSeconds(6));
    }

    [Fact]
    public async Task AfterDisconnect_AnotherClientConnects()
    {
        await SkipGreetingAsync();
        // Dropping the client ends the connection; the server is expected to accept a new one.
        _client.Dispose();

        // On Linux the pipe is a Unix socket: a client that connects before the server has
        // recycled the old pipe is reset, so it connects again.
        JsonElement first;
        // Attempts 1 to 4 swallow an IOException, dispose the client and connect again; on attempt
        // 5 the exception propagates and fails the test.
        for (var attempt = 1; ; attempt++)
        {
            await ConnectAsync();
            try
            {
                first = await ReadAsync();
                break;
            }
            catch (IOException) when (attempt < 5)
            {
                _client.Dispose();
            }
        }

        // A new connection gets the full greeting again, starting with ready.
        Assert.Equal("ready", first.GetProperty("type").GetString());
    }
}
