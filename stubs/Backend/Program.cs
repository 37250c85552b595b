// Stand-in for the desktop backend that drives the orb; the real backend is another program and
// is not part of this repository. It connects to the orb's pipe, prints every line the orb sends,
// registers its own pid once the orb is ready, then sends each non-empty line typed on standard
// input as one message. It ends at the end of input; the orb, watching this pid, then closes.
using System.IO.Pipes;
using System.Text;

using var pipe = new NamedPipeClientStream(".", "mellalin-orb", PipeDirection.InOut, PipeOptions.Asynchronous);
Console.Error.WriteLine("[Backend] Connecting to pipe mellalin-orb...");
await pipe.ConnectAsync();

var reader = new StreamReader(pipe, Encoding.UTF8);
var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
var ready = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

_ = Task.Run(async () =>
{
    while (await reader.ReadLineAsync() is { } line)
    {
        Console.WriteLine(line);
        if (line.Contains("\"type\":\"ready\"")) ready.TrySetResult();
    }
    Console.Error.WriteLine("[Backend] The orb closed the pipe.");
    ready.TrySetResult();
});

await ready.Task;
await writer.WriteLineAsync($"{{\"type\":\"pid\",\"pid\":{Environment.ProcessId}}}");

while (await Console.In.ReadLineAsync() is { } input)
{
    if (string.IsNullOrWhiteSpace(input)) continue;
    if (!pipe.IsConnected) break;
    await writer.WriteLineAsync(input.Trim());
}
