using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
    // NetTime synced once before any test, so no GameData.Init starts a background sync that
    // could land in the middle of a later test.
    [ModuleInitializer]
    internal static void SyncNetTime()
    {
        NetTime.Url = TimeServer.Start();
        NetTime.Sync();
    }

    /// <summary>NetTime's synced time, which it keeps for the whole process; default: not synced.</summary>
    public static void SetNetTime(DateTime time) =>
        typeof(NetTime).GetField("_SyncTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, time);

    /// <summary>Steps frames until done, for at most this many seconds of game time.</summary>
    public static void Until(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += 0.02f) UnityStandIn.Step();
    }
}
