// Part of the phone stand-in: counts the HTTP requests of the process that are under way.
using System.Diagnostics;

namespace Phone;

public static class HttpRequests
{
    private static int inFlight;
    private static readonly ActivityListener Listener = Start();

    public static int InFlight => Volatile.Read(ref inFlight);

    private static ActivityListener Start()
    {
        var listener = new ActivityListener
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
            ActivityStarted = _ => Interlocked.Increment(ref inFlight),
            ActivityStopped = _ => Interlocked.Decrement(ref inFlight)
        };
        ActivitySource.AddActivityListener(listener);
        return listener;
    }
}
