using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Data.DataManager;
using DRAVEVIO.PCM.Data.DataManager.StructureObjectSet;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility.Logging;
using PCMHost;
using Xunit;
using Dispatcher = DRAVEVIO.FI.EventDispatcher.EventDispatcher;
using Timer = System.Windows.Forms.Timer;

public class EventDispatcherTests : IDisposable
{
    /// <summary>
    /// Tab-separated device records; Line3 is appended during tests to give the device one new
    /// event.
    /// </summary>
    const string Line1 = "172\t3\t1999-04-10\t01:43:05.385\t0.1\tFFFF00F1\t1\t3\t0\t0\n";
    const string Line2 = "101\t1\t1999-04-10\t01:44:00.020\t0.1\tFFFF00F1\t1\t3\t0\t0\n";
    const string Line3 = "172\t4\t1999-04-10\t01:45:00.000\t0.1\tFFFF00F1\t1\t3\t0\t0\n";

    /// <summary>
    /// A unique folder per instance keeps tests from sharing logs; it is also the kernel's data
    /// location, where the dispatcher writes its copy of the log.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly string log;
    readonly Ied ied;
    readonly NavigatorObject nso;
    readonly Dispatcher dispatcher = new Dispatcher();
    readonly IPCMEventListDispatcher host;
    /// <summary>
    /// Read only after Poll has joined the reader thread, so the count includes every notification
    /// of that poll.
    /// </summary>
    int notified;

    public EventDispatcherTests()
    {
        Directory.CreateDirectory(dir);
        log = Path.Combine(dir, "events.log");
        // The test below expects two events from this text, so the header line yields no event.
        File.WriteAllText(log, "# event log\n" + Line1 + Line2);
        ied = new Ied("REB500", log);
        nso = new NavigatorObject("Bay 1", "REB500", new DataStructureObject(DataStructureObjectType.IED_OBJECT), null, new Kernel(dir), ied);
        host = dispatcher;
        host.OnNewIEDEventsAvailable += delegate { notified++; };
        // Reported is static and outlives each test, so it is emptied here to let checks see only
        // this test's messages.
        PCMToolMessage.Reported.Clear();
    }

    public void Dispose()
    {
        dispatcher.Dispose();
        Directory.Delete(dir, true);
    }

    PCMEventListEntry[] AllEvents()
    {
        PCMEventListEntry[] events;
        bool more;
        Assert.True(host.GetAllEventsFromIED(nso, out events, out more));
        return events;
    }

    PCMEventListEntry[] EventsAfter()
    {
        PCMEventListEntry[] events;
        bool more;
        // DateTime.MinValue puts no lower limit on the start time, so the result depends only on
        // which events the dispatcher still has to hand out.
        Assert.True(host.GetEventsAfterStartTimeFromIED(nso, DateTime.MinValue, out events, out more));
        return events;
    }

    bool Start()
    {
        int capabilities;
        bool started = host.InitEventListHandling(nso, out capabilities);
        Assert.Equal(5, capabilities);
        return started;
    }

    Timer PollTimer()
    {
        // Reads a private field by name, so renaming the field breaks every test that polls.
        return (Timer)typeof(Dispatcher).GetField("timerPollInterval", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dispatcher);
    }

    void Tick()
    {
        // OnTick is protected on the Timer; invoking it raises Tick on this thread at once,
        // without waiting for the interval or a message loop.
        typeof(Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(PollTimer(), new object[] { EventArgs.Empty });
    }

    void Poll()
    {
        Tick();
        // Waits for the dispatcher's ReaderThread, which the tick set going.
        dispatcher.ReaderThread.Join();
    }

    /// <summary>
    /// Substring match against the logged lines, which have the form "[category] caption: text".
    /// </summary>
    bool Reported(string text)
    {
        foreach (string line in PCMToolMessage.Reported)
            if (line.Contains(text))
                return true;
        return false;
    }

    [Fact]
    public void StartsOnlyWhenDeviceOnline()
    {
        Assert.True(Start());
        Assert.False(Reported("DEVICE OFFLINE"));
        ied.Online = false;
        // With the device offline the start fails and the offline message is reported.
        Assert.False(Start());
        Assert.True(Reported("DEVICE OFFLINE"));
    }

    [Fact]
    public void AllEventsAreReadMappedAndSentOnce()
    {
        Start();
        PCMEventListEntry[] events = AllEvents();
        Assert.Equal(2, events.Length);
        Assert.Equal(new DateTime(1999, 4, 10, 1, 43, 5, 385), events[0].Timestamp);
        // The expected GUID is "1723" padded with ones to 32 hex digits.
        Assert.Equal(new Guid("1723".PadRight(32, '1')), events[0].SignalGuid);
        Assert.Equal("Breaker failure trip", events[0].SignalName);
        Assert.Equal("On", events[0].StatusText);
        Assert.Equal("Bay unit", events[0].CustomInfoText);
        Assert.Equal(new DateTime(1999, 4, 10, 1, 44, 0, 20), events[1].Timestamp);
        Assert.Equal("Busbar protection trip", events[1].SignalName);
        // The dispatcher copies the device's log text unchanged into
        // FIConPackImportedCID/tempEvent.log under the kernel's data location.
        Assert.Equal(File.ReadAllText(log), File.ReadAllText(Path.Combine(dir, "FIConPackImportedCID", "tempEvent.log")));

        // A second full read returns nothing, because both events were already handed out.
        Assert.Empty(AllEvents());

        // A line that cannot be parsed still yields one event, with the fixed fallback timestamp
        // asserted below, and exactly one "not in valid format" report.
        File.AppendAllText(log, "garbage\n");
        events = AllEvents();
        Assert.Single(events);
        Assert.Equal(new DateTime(1969, 1, 1, 1, 1, 1, 1), events[0].Timestamp);
        Assert.Single(PCMToolMessage.Reported.ToArray(), line => ((string)line).Contains("not in valid format"));
    }

    [Fact]
    public void PollNotifiesOnlyOfNewEvents()
    {
        Start();
        AllEvents();
        // After the full read the first poll finds nothing new and raises no notification; once
        // Line3 is appended, the next poll raises exactly one.
        Poll();
        Assert.Equal(0, notified);
        File.AppendAllText(log, Line3);
        Poll();
        Assert.Equal(1, notified);
    }

    [Fact]
    public void EventsAfterStartTimeUseThePolledListTwice()
    {
        Start();
        // Before any poll, the call returns both events from the device.
        Assert.Equal(2, EventsAfter().Length);
        File.AppendAllText(log, Line3);
        Poll();
        // Appended after the poll, so this record is not in the list the poll read.
        File.AppendAllText(log, Line1.Replace("172\t3", "9\t1"));
        // The first two calls answer from the polled list, whose first entry has status Off.
        Assert.Equal("Off", EventsAfter()[0].StatusText);
        Assert.Equal("Off", EventsAfter()[0].StatusText);
        // The third call reads the device again and gets the record appended after the poll as its
        // first entry.
        Assert.Equal("Device started", EventsAfter()[0].SignalName);
    }

    // The poll's listener keeps the reader inside its lock for a moment, asleep or running; the running
    // case also removes the log, so that the foreground read fails. The two cached calls are used up
    // first, so the third one reads the device. It must wait until the listener is done.
    void ForegroundReadDuringPoll(bool running)
    {
        ManualResetEvent listening = new ManualResetEvent(false);
        bool listenerDone = false;
        // In the sleeping case the loop runs once and sleeps 500 ms; in the running case it spins
        // for 500 ms, keeping the reader thread busy.
        NewIEDEventsAvailableHandler hold = delegate
        {
            listening.Set();
            Stopwatch held = Stopwatch.StartNew();
            while (held.ElapsedMilliseconds < 500)
                if (!running)
                    Thread.Sleep(500);
            listenerDone = true;
        };
        host.OnNewIEDEventsAvailable += hold;
        Tick();
        // Returns once the reader is inside the listener, and so inside its lock.
        listening.WaitOne();
        // Later notifications no longer block, while the listener already running goes on holding
        // the lock.
        host.OnNewIEDEventsAvailable -= hold;
        // With the log gone, the device can no longer build it, so the third call's device read
        // fails and returns false; in the sleeping case it succeeds.
        if (running)
            File.Delete(log);
        PCMEventListEntry[] events;
        bool more;
        for (int i = 0; i < 2; i++)
            dispatcher.GetEventsAfterStartTimeFromIED(nso, PCMEventType.POWER_ON_EVENT, DateTime.MinValue, out events, out more);
        Assert.Equal(!running, dispatcher.GetEventsAfterStartTimeFromIED(nso, PCMEventType.POWER_ON_EVENT, DateTime.MinValue, out events, out more));
        // Proves the third call waited for the listener instead of reading alongside it.
        Assert.True(listenerDone);
        // The reader must also finish within five seconds.
        Assert.True(dispatcher.ReaderThread.Join(5000));
    }

    [Fact]
    public void ForegroundReadWaitsForThePollingReader()
    {
        Start();
        ForegroundReadDuringPoll(false);
        // Without a new record the second poll would find nothing new, raise no notification, and
        // WaitOne would block for good.
        File.AppendAllText(log, Line3);
        ForegroundReadDuringPoll(true);
        // A failed foreground read leaves polling switched on.
        Assert.True(PollTimer().Enabled);
    }

    [Fact]
    public void StopEndsTheSession()
    {
        Start();
        // Takes the private wrapper so that its session can be tested after the stop.
        PCMCommunicationWrapper wrapper = (PCMCommunicationWrapper)typeof(Dispatcher).GetField("communicationWrapper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dispatcher);
        Assert.True(host.StopEventListHandling(nso));
        ParameterJobStatus status = ParameterJobStatus.COMPLETED_OK;
        wrapper.PCMParameterJobStatusEventHandler = delegate (ParameterJobStatus s, PCMParameterDescription[] d, int count, int total) { status = s; };
        // After the stop the session has ended, so the stub's job fails at the first description
        // and reports FAILED through the status handler.
        wrapper.StartParameterReadJob(new[] { new PCMParameterDescription("F") }, ParameterJobControl.IMMEDIATE);
        Assert.Equal(ParameterJobStatus.FAILED, status);
    }

    [Fact]
    public void SingleEventAndClearingBuffersAreNotSupported()
    {
        Start();
        PCMEventListEntry entry;
        bool more;
        // Single-event reads and buffer clearing are unsupported and return false.
        Assert.False(host.GetSingleEventFromIED(nso, out entry, out more));
        Assert.False(host.ClearIEDEventBuffers(nso));
    }

    [Fact]
    public void UnbuildableLogIsReported()
    {
        // With the log missing, the device cannot build its event log; the first read reports
        // "Error in log generation" and the second reports "Read error in Log file", both
        // returning false.
        File.Delete(log);
        Start();
        PCMEventListEntry[] events;
        bool more;
        Assert.False(host.GetAllEventsFromIED(nso, out events, out more));
        Assert.True(Reported("Error in log generation"));
        Assert.False(host.GetAllEventsFromIED(nso, out events, out more));
        Assert.True(Reported("Read error in Log file"));
    }
}
