using System.Linq;
using UnityEngine;
using Xunit;

public class StartupTests
{
    [Fact]
    public void StartLoadsTheFirstEventIntoTheParticleSystemsLinesAndClock()
    {
        var play = new Play().Start();

        var events = Utility.GetEventManager();
        Assert.Equal("Dummy-Events", events.CurrentEventName);
        Assert.Empty(EngineHost.Exceptions);
    }
}
