// Does the host's part: one REB500 IED whose device stand-in serves the event-log text file given as
// the argument. Prints the events, then those that each two-minute poll finds, until Enter.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.PCM.Data.DataManager;
using DRAVEVIO.PCM.Data.DataManager.StructureObjectSet;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using PCMHost;

class Program
{
    /// <summary>
    /// Bumped by the dispatcher's event handler, which may run off the main thread, so it is
    /// changed only through Interlocked; the loop swaps it back to zero, so several notifications
    /// between two turns cause a single fetch.
    /// </summary>
    static int notifications;
    /// <summary>
    /// Volatile so that the main loop sees the write made by the input thread.
    /// </summary>
    static volatile bool stop;

    static void Main(string[] args)
    {
        string dataFolder = Path.Combine(Path.GetTempPath(), "EventMonitor");
        NavigatorObject nso = new NavigatorObject("REB500 IED", "REB500", new DataStructureObject(DataStructureObjectType.IED_OBJECT),
            null, new Kernel(dataFolder), new Ied("REB500", Path.GetFullPath(args[0])));
        DRAVEVIO.FI.EventDispatcher.EventDispatcher dispatcher = new DRAVEVIO.FI.EventDispatcher.EventDispatcher();
        IPCMEventListDispatcher host = dispatcher;
        host.OnNewIEDEventsAvailable += delegate (NewIEDEventsAvailableEventArgs e)
        {
            Console.WriteLine("New events available at " + e.Time);
            Interlocked.Increment(ref notifications);
        };

        int capabilities;
        Console.WriteLine("InitEventListHandling: " + host.InitEventListHandling(nso, out capabilities) + ", capabilities " + capabilities);
        PCMEventListEntry[] events;
        bool more;
        if (host.GetAllEventsFromIED(nso, out events, out more))
            Print(events);

        // ReadLine blocks until Enter; as a background thread it does not keep the process alive
        // if Main returns first.
        Thread input = new Thread(delegate () { Console.ReadLine(); stop = true; });
        input.IsBackground = true;
        input.Start();
        while (!stop)
        {
            // Pumps this thread's window messages; the dispatcher polls with a Windows Forms
            // timer, which cannot tick while this loop never pumps.
            Application.DoEvents();
            // The exchange reads and clears the counter in one step, so a notification arriving
            // just after it is kept for the next turn; the fetch runs only when at least one came
            // in.
            if (Interlocked.Exchange(ref notifications, 0) > 0 && host.GetEventsAfterStartTimeFromIED(nso, DateTime.Now, out events, out more))
                Print(events);
            // Keeps the loop from spinning; the timer's ticks are handled at most this long after
            // they fall due.
            Thread.Sleep(100);
        }
        host.StopEventListHandling(nso);
        dispatcher.Dispose();
    }

    static void Print(PCMEventListEntry[] events)
    {
        Console.WriteLine(events.Length + " event(s)");
        foreach (PCMEventListEntry ev in events)
            Console.WriteLine(ev.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + ev.SignalName + "  " + ev.StatusText + "  " + ev.CustomInfoText);
    }
}
