/*
 * Checks the channel the build reports and how the orb weighs other channels, holding named
 * mutexes, one per channel, as if those channels' orbs were running.
 */
using WelvaZa.Models;
using Xunit;

namespace WelvaZa.Tests;

public sealed class OrbEnvironmentTests
{
    [Fact]
    public void Current_IsReadFromTheAssemblyMetadata()
    {
        // The test project is built as the staging channel.
        Assert.Same(OrbEnvironment.Staging, OrbEnvironment.Current);
    }

    [Fact]
    public void FindRunningOrb_ReportsTheHighestOtherHeldChannel_AndSkipsItsOwn()
    {
        // The mutex of the orb's own channel is ignored, so with only that one held nothing is
        // found.
        using var own = new Mutex(true, "WelvaZa.staging");
        Assert.Null(OrbEnvironment.FindRunningOrb());

        using var dev = new Mutex(true, "WelvaZa.dev");
        using var local = new Mutex(true, "WelvaZa.local");
        // With dev and local both held, dev is reported as the higher of the two.
        Assert.Same(OrbEnvironment.Dev, OrbEnvironment.FindRunningOrb());

        using var production = new Mutex(true, "WelvaZa.production");
        Assert.Same(OrbEnvironment.Production, OrbEnvironment.FindRunningOrb());
    }

    [Fact]
    public void CanTerminate_OnlyLowerPriorityChannels()
    {
        Assert.True(OrbEnvironment.Staging.CanTerminate(OrbEnvironment.Dev));
        Assert.False(OrbEnvironment.Staging.CanTerminate(OrbEnvironment.Staging));
        Assert.False(OrbEnvironment.Staging.CanTerminate(OrbEnvironment.Beta));
        // Only the channels below staging are listed, lowest first: Local, then Dev.
        Assert.Equal([OrbEnvironment.Local, OrbEnvironment.Dev], OrbEnvironment.Staging.TerminableEnvironments);
    }
}
