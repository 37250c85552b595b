using System.Reflection;
using System.Runtime.CompilerServices;

namespace WelvaZa.Models;

/// <summary>
/// OrbEnvironment — Environment types with priority for conflict resolution.
///
/// Each environment has a unique mutex name, so different environments can
/// coexist. A higher-priority environment terminates lower-priority ones
/// it finds running.
/// </summary>
sealed class OrbEnvironment : IComparable<OrbEnvironment>
{
    /// <summary>
    /// Priorities must stay unique: equality, hashing and comparison use Priority alone. Each
    /// environment's mutex is named "WelvaZa." plus Name.
    /// </summary>
    public static readonly OrbEnvironment Local      = new(name: "local",      priority: 1);
    public static readonly OrbEnvironment Dev        = new(name: "dev",        priority: 2);
    public static readonly OrbEnvironment Staging    = new(name: "staging",    priority: 3);
    public static readonly OrbEnvironment Beta       = new(name: "beta",       priority: 4);
    public static readonly OrbEnvironment Production = new(name: "production", priority: 5);

    /// <summary>
    /// Keep ascending priority order; FindRunningOrb reverses this array to check the highest
    /// priority first.
    /// </summary>
    public static readonly OrbEnvironment[] AllCases =
        [Local, Dev, Staging, Beta, Production];

    public string Name { get; }
    public int Priority { get; }

    OrbEnvironment(string name, int priority)
    {
        Name = name;
        Priority = priority;
    }

    /// <summary>
    /// Current environment — read from the assembly's "OrbEnvironment" metadata.
    /// Defaults to production.
    /// </summary>
    public static OrbEnvironment Current
    {
        get
        {
            var asm = Assembly.GetExecutingAssembly();
            var attr = asm.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "OrbEnvironment");
            // A missing or unknown metadata value falls back to Production, the highest priority,
            // so such a build may terminate every other channel.
            return attr?.Value switch
            {
                "local"      => Local,
                "dev"        => Dev,
                "staging"    => Staging,
                "beta"       => Beta,
                "production" => Production,
                _            => Production,
            };
        }
    }

    /// <summary>Whether this environment has a higher priority than the other and may terminate it</summary>
    public bool CanTerminate(OrbEnvironment other) => Priority > other.Priority;

    /// <summary>Environments with lower priority than self</summary>
    public OrbEnvironment[] TerminableEnvironments =>
        AllCases.Where(e => CanTerminate(e)).ToArray();

    /// <summary>
    /// Find the highest-priority running Orb by checking named mutexes.
    /// Returns the running environment with the highest priority.
    /// </summary>
    public static OrbEnvironment? FindRunningOrb()
    {
        // Check from highest to lowest priority
        foreach (var env in Enumerable.Reverse(AllCases))
        {
            // Skip our own environment so that our own mutex is not reported as another running
            // orb.
            if (env == Current) continue;

            var mutexName = "WelvaZa." + env.Name;
            // The mutex is only probed for existence and the handle is disposed at once. The first
            // hit is the highest-priority running orb.
            if (System.Threading.Mutex.TryOpenExisting(mutexName, out var existing))
            {
                existing.Dispose();
                return env;
            }
        }
        return null;
    }

    /// <summary>
    /// Terminate lower-priority Orb instances by killing their processes.
    /// Called when this instance is running at a higher priority than a lower one.
    /// </summary>
    public static void TerminateLowerPriorityOrbs()
    {
        foreach (var env in Current.TerminableEnvironments)
        {
            var mutexName = "WelvaZa." + env.Name;
            if (System.Threading.Mutex.TryOpenExisting(mutexName, out var mutex))
            {
                mutex.Dispose();
                Console.WriteLine($"[App] Terminating lower-priority orb: {env.Name}");
                // Find and kill processes with matching name
                foreach (var proc in System.Diagnostics.Process.GetProcessesByName("WelvaZa"))
                using (proc)
                {
                    // Skip the current process in case it has the same process name.
                    if (proc.Id == Environment.ProcessId) continue;
                    // Waits up to 2 seconds per process. A failure is logged and the loop moves on
                    // to the next process.
                    try { proc.Kill(); proc.WaitForExit(2000); }
                    catch (Exception ex) { Console.WriteLine($"[App] Failed to terminate process {proc.Id}: {ex.Message}"); }
                }
            }
        }
    }

    public int CompareTo(OrbEnvironment? other)
    {
        // Null sorts below every environment.
        if (other is null) return 1;
        return Priority.CompareTo(other.Priority);
    }

    public override string ToString() => Name;
    public override bool Equals(object? obj) => obj is OrbEnvironment e && Priority == e.Priority;
    public override int GetHashCode() => Priority;

    public static bool operator >(OrbEnvironment a, OrbEnvironment b) => a.Priority > b.Priority;
    public static bool operator <(OrbEnvironment a, OrbEnvironment b) => a.Priority < b.Priority;
    public static bool operator ==(OrbEnvironment? a, OrbEnvironment? b) =>
        ReferenceEquals(a, b) || (a is not null && b is not null && a.Priority == b.Priority);
    public static bool operator !=(OrbEnvironment? a, OrbEnvironment? b) => !(a == b);
}
