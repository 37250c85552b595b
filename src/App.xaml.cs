/*
 * Starts the orb and lets only one copy run for each environment, using a named mutex. If an orb
 * from another environment is already running, this one either ends it (when it has higher
 * priority) or exits. Otherwise it shows the window and starts an IPC server whose events are
 * passed to the window on the UI thread. On exit it disposes the server and releases the mutex
 * only if it owns it.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using WelvaZa.Models;

namespace WelvaZa;

public partial class App : Application
{
    /// <summary>
    /// Held in a field so the garbage collector does not reclaim the delegate while native code
    /// still has it registered.
    /// </summary>
    private ConsoleCtrlDelegate? _handler;
    private OrbWindow? _orbWindow;
    private IpcServer? _ipc;
    private Mutex? _instanceMutex;
    private bool _ownsMutex;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate? handler, bool add);

    private delegate bool ConsoleCtrlDelegate(uint ctrlType);

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var env = OrbEnvironment.Current;
        Console.WriteLine($"[App] Starting Orb application ({env.Name})");

        _handler = ctrlType =>
        {
            Dispatcher.Invoke(() => Shutdown());
            return true;
        };
        SetConsoleCtrlHandler(_handler, true);

        // The name includes the environment, so instances of different environments get past this
        // check and are sorted out by the priority test below.
        _instanceMutex = new Mutex(true, $"WelvaZa.{env.Name}", out bool createdNew);
        _ownsMutex = createdNew;

        if (!createdNew)
        {
            Console.WriteLine($"[App] Another {env.Name} instance is already running. Exiting.");
            // Shutdown does not end this method, so the return is needed to skip creating the
            // window and server.
            Shutdown();
            return;
        }

        var runningOrb = OrbEnvironment.FindRunningOrb();
        if (runningOrb is not null)
        {
            Console.WriteLine($"[App] Found running orb ({runningOrb.Name}), we are {env.Name}");

            if (env.CanTerminate(runningOrb))
            {
                Console.WriteLine($"[App] Higher priority — terminating {runningOrb.Name} orb");
                OrbEnvironment.TerminateLowerPriorityOrbs();
            }
            else
            {
                Console.WriteLine($"[App] Equal or lower priority ({env.Name} <= {runningOrb.Name}). Exiting.");
                Shutdown();
                return;
            }
        }

        _orbWindow = new OrbWindow();
        _orbWindow.Show();

        _ipc = new IpcServer();
        _orbWindow.SetIpcServer(_ipc);

        // BeginInvoke moves each event onto the dispatcher thread, because WPF window members may
        // only be used from that thread.
        _ipc.OnStateUpdate += update =>
        {
            Dispatcher.BeginInvoke(() => _orbWindow.DeliverStateUpdate(update));
        };

        _ipc.OnError += error =>
        {
            Dispatcher.BeginInvoke(() => _orbWindow.DeliverError(error));
        };

        _ipc.OnTerminate += () =>
        {
            Dispatcher.BeginInvoke(() => _orbWindow.RequestClose());
        };

        // Called after all handlers are attached, so no event is raised before it has a handler.
        _ipc.Start();

        Console.WriteLine($"[App] Orb started ({env.Name})");
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _ipc?.Dispose();
        // ReleaseMutex throws if the mutex is not owned, as happens when this process exited as a
        // duplicate.
        if (_ownsMutex)
            _instanceMutex?.ReleaseMutex();
        _instanceMutex?.Dispose();
        base.OnExit(e);
    }
}
