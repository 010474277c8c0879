// Stand-in for the host framework: the event-list monitoring interface and its event types.
using System;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces
{
    public enum PCMEventType
    {
        POWER_ON_EVENT
    }

    public enum PCMEventStatus
    {
        CHANGE_TO_OFF_LOW_STATE,
        CHANGE_TO_OFF_HIGH_STATE
    }

    public struct PCMEventListEntry
    {
        public Guid SignalGuid;
        public DateTime Timestamp;
        public string SignalName;
        public string StatusText;
        public string CustomInfoText;

        public PCMEventListEntry(PCMEventType eventType, PCMEventStatus eventStatus, DateTime timestamp, Guid eventSource,
            Guid signalGuid, string signalName, string value, string state, string info)
        {
            SignalGuid = signalGuid;
            Timestamp = timestamp;
            SignalName = signalName;
            StatusText = state;
            CustomInfoText = info;
        }

        public PCMEventListEntry(PCMEventType eventType, PCMEventStatus eventStatus, DateTime timestamp, Guid eventSource,
            Guid signalGuid, string signalName, int iedEventCode, string statusText, string info)
            : this(eventType, eventStatus, timestamp, eventSource, signalGuid, signalName, "", statusText, info)
        {
        }
    }

    public class NewIEDEventsAvailableEventArgs : EventArgs
    {
        public readonly DateTime Time;

        public NewIEDEventsAvailableEventArgs(IPCMNavigatorStructureObject nso, DateTime time)
        {
            Time = time;
        }
    }

    public delegate void NewIEDEventsAvailableHandler(NewIEDEventsAvailableEventArgs e);

    public interface IPCMEventListDispatcher
    {
        event NewIEDEventsAvailableHandler OnNewIEDEventsAvailable;
        bool InitEventListHandling(IPCMNavigatorStructureObject nso, out int eventHandlingCapabilities);
        bool GetAllEventsFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry[] events, out bool moreEventsAvailable);
        bool GetEventsAfterStartTimeFromIED(IPCMNavigatorStructureObject nso, DateTime afterTime, out PCMEventListEntry[] events, out bool moreEventsAvailable);
        bool GetSingleEventFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry eventEntry, out bool moreEventsAvailable);
        bool ClearIEDEventBuffers(IPCMNavigatorStructureObject nso);
        bool StopEventListHandling(IPCMNavigatorStructureObject nso);
    }
}
