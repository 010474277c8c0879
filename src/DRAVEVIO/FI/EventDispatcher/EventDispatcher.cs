/*
 * Reads an IED's event log through PCMCommunicationWrapper jobs and turns it into
 * PCMEventListEntry objects. A control parameter is read, written and polled until a status bit
 * shows the log is ready; the log is then fetched as a file, split into tab-separated lines,
 * filtered against entries already handed out, and given texts from an XML description file and a
 * language resource file. InitEventListHandling must run first, because it creates the wrapper,
 * the wait handles that the job callbacks signal and the description file paths, and its online
 * check starts the poll timer. Foreground GetEvents calls and the background Reader thread started
 * on each timer tick run this same sequence under lock(this). Reader caches its result in
 * latestEvents and raises OnNewIEDEventsAvailable, and the next two after-time requests are then
 * answered from that cache.
 */
namespace DRAVEVIO.FI.EventDispatcher
{
	using System;
    using System.Resources;
	using DRAVEVIO.PCM.Communication;
	using DRAVEVIO.PCM.Data.DataManager;
	using DRAVEVIO.PCM.Data.DataManager.StructureObjectSet;
	using DRAVEVIO.PCM.Data.EnumTypes;
	using DRAVEVIO.PCM.PCMInterfaces;
	using DRAVEVIO.PCM.PCMInterfaces.Communication;
	using DRAVEVIO.PCM.PCMInterfaces.Kernel;
	using DRAVEVIO.PCM.PCMInterfaces.Tools;
	using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
	using DRAVEVIO.PCM.Projectdata;
	using DRAVEVIO.PCM.Utility.Exceptions;
	using DRAVEVIO.PCM.Utility.Logging;
	using System.Collections;
    using System.Text;
    using System.Threading;
    using System.IO;
    using System.Xml;
	/// <summary>
	/// Summary description for EventDispatcher.
	/// </summary>
	/// 
	
	public class EventDispatcher : IPCMEventListDispatcher, IDisposable
	{
        /// <summary>
        /// Supplies the localized message texts ("timeout", "deviceOffline", "errorInLogParsing"
        /// and others) from this assembly's embedded resources.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("EventDispatcher.Dyn_EventDispatcher", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Name of the file that SaveBinaryEventLogFile writes the raw log text to, inside the
        /// FIConPackImportedCID folder under the kernel's data location.
        /// </summary>
        private const string FILE_NAME = "tempEvent.log";
        /// <summary>
        /// Loaded once in the constructor and used as the message text when a parameter job times
        /// out or fails.
        /// </summary>
        private string timeOut = "";
        private string communicationFailed = "";
        /// <summary>
        /// Session flag. Below 1 means no session is open, and the next read, write or file job
        /// calls BeginSession first and sets it to 1. InitEventListHandling and
        /// StopEventListHandling reset it to 0, so the next job opens a new session.
        /// </summary>
        private int iCommStatus = 0;

        /// <summary>
        /// Created in InitEventListHandling and set to null by StopEventListHandling, so any job
        /// method called after a stop or before an init has no wrapper to use.
        /// </summary>
        private PCMCommunicationWrapper communicationWrapper;
        /// <summary>
        /// Results of the last parameter job. The job callbacks write them and the job method reads
        /// them after its wait on mre ends. Because the fields are volatile, the waiting thread
        /// reads the values the callback wrote.
        /// </summary>
        private volatile PCMParameterDescription[] jobDesc;
        private volatile ParameterJobStatus jobStatus;
        /// <summary>
        /// Results of the last file job. FileJobReadyEvent and FileStatusEvent write them, and
        /// ReadFileFromIED reads them after its wait on fileEvent ends.
        /// </summary>
        private volatile FileJobStatus fileJobStatus;
        private volatile PCMFileDescription fileJobDesc;

        /// <summary>
        /// Device stored by InitEventListHandling. Every log read, path lookup and message caption
        /// uses it, not the nso passed to later calls.
        /// </summary>
        private IPCMNavigatorStructureObject refNso;

        /// <summary>
        /// Both handles are created non-signalled in InitEventListHandling. A job method resets its
        /// handle before it starts a job, so a signal left over from the previous job cannot end
        /// the new wait early.
        /// </summary>
        private ManualResetEvent mre;            // Used for parameter job control
        private ManualResetEvent fileEvent;      //Used for file job control

        /// <summary>
        /// Keys are SignalGuid.ToString() followed by Timestamp.Ticks, and each value is true. The
        /// table is only ever added to, so an event with the same signal and tick count is handed
        /// out once for the lifetime of the instance, whichever path reads it.
        /// </summary>
        System.Collections.Hashtable alreadySentEvents = new Hashtable();
        /// <summary>
        /// Number of coming after-time requests to answer from latestEvents. Reader sets it to 2
        /// when it finds new events, and each after-time call decrements it, so it can drop below
        /// zero. An exception in an after-time call resets it to 0.
        /// </summary>
        int periodicUpdate = 0;
        /// <summary>
        /// A WinForms timer, so Tick is raised through the message loop of the thread that owns it.
        /// It is created disabled; IsDeviceOnline turns it on when the device answers, and the
        /// after-time calls pause it while they read.
        /// </summary>
        System.Windows.Forms.Timer timerPollInterval;
        
        /// <summary>
        /// Most recent mapped result. It holds only the entries that were new at that read, so it
        /// may be an empty array.
        /// </summary>
        PCMEventListEntry[] latestEvents;
        /// <summary>
        /// Resolved by InitEventListHandling and passed to XMLHandling on every
        /// MapEventCodesToDescriptions call.
        /// </summary>
        string XMLPath = "";
        string ResPath = "";

        /// <summary>
        /// Folder and file name parts of the description paths. The two file names are prefixed
        /// with the first three characters of the device's object type name.
        /// </summary>
        private static string EVENT_DESC_PATH = "Events";
        private static string LANGUAGE_FILES_PATH = "Language support";
        private static string EVENT_FILE_NAME = "EventMonitoring.xml";
        private static string RESOURCE_FILE_NAME = "EventMonitoring.resources";
        /// <summary>
        /// Raised only by Reader, and only when a read yields at least one new entry. Timer ticks
        /// start a read only while this event has a subscriber.
        /// </summary>
        public event NewIEDEventsAvailableHandler OnNewIEDEventsAvailable;

		public delegate void ReadingDoneHandler(bool newEvents);
		public System.Threading.Thread ReaderThread;

		/// <summary>
		/// Sets up the poll timer at 120000 ms, which is two minutes. It stays disabled until
		/// IsDeviceOnline succeeds, so no background reads happen before InitEventListHandling.
		/// </summary>
		public EventDispatcher()
		{
            timerPollInterval = new System.Windows.Forms.Timer();
            timerPollInterval.Interval = 120000;
            timerPollInterval.Tick += new EventHandler(timerPollInterval_Tick);
            timerPollInterval.Enabled = false;
            timeOut = resourceManager.GetString("timeout");
            communicationFailed = resourceManager.GetString("communicationFailed");
		}
		/// <summary>
		/// The log is read from the device stored by InitEventListHandling. It returns false with
		/// events set to null when ReadEventLog fails or yields no entries. Otherwise it returns
		/// true with only the entries not yet in alreadySentEvents, with their texts mapped. Unlike
		/// the interface overload, it leaves latestEvents unchanged.
		/// </summary>
		public bool GetAllEventsFromIED(
			IPCMNavigatorStructureObject nso, 
			PCMEventType eventType, 
			out PCMEventListEntry[] events, 
			out bool moreEventsAvailable)
		{
			//get all events from the IED 
            // for now these events are binary event log

            //read the event log from the IED
            PCMEventListEntry[] rawEvents;
            // Collects the entries from this read whose key is new. An entry repeated in the same
            // log is added once, because its key is registered the moment it is first seen.
            ArrayList eventsToSend = new ArrayList();
            // The read, the check against events already sent and the mapping take the background
            // reader's lock, so a foreground read and a poll never run jobs at the same time.
            lock (this)
            {
                bool bRead=false;
                // Runs the full sequence: handshake on the control parameter, file transfer and
                // line parsing. It can take tens of seconds, because each job waits up to 10, 60
                // or 90 seconds.
                bRead = ReadEventLog(out rawEvents);

                if (rawEvents == null || bRead ==false)
                {
                    events = null;
                    moreEventsAvailable = false;
                    return false;
                }
            
                foreach (PCMEventListEntry currEvent in rawEvents)
                {
                    // The key joins the Guid text and the tick count. For example, a signal
                    // 17231111-... at tick 630591961853850000 gives
                    // "17231111-...630591961853850000", so the same signal at a different
                    // timestamp counts as a new event.
                    if (alreadySentEvents.Contains(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString()) == false)
                    {
                        eventsToSend.Add(currEvent);
                        alreadySentEvents.Add(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString(), true);
                    }
                }

                // save the Binary events to a file
                // and pass a substitution text for this file
                // for now copy entries for Binary Events.
                PCMEventListEntry[] eventsToPass = new PCMEventListEntry[eventsToSend.Count];
                // Copies the ArrayList into a typed array, because MapEventCodesToDescriptions
                // takes PCMEventListEntry[].
                for (int i = 0; i < eventsToPass.Length; i++)
                {
                    eventsToPass[i] = (PCMEventListEntry)eventsToSend[i];
                }

                // Maps inside the lock, so the description files are read by one thread at a time.
                MapEventCodesToDescriptions(eventsToPass, out events);
            }
            
			// The whole log arrives in one file transfer, so there is never a further batch to
			// report.
			moreEventsAvailable = false;
			return true;
		}

        /// <summary>
        /// Same sequence as the public overload, but the mapped result is also kept in
        /// latestEvents, which the after-time calls can serve while periodicUpdate is above zero.
        /// </summary>
        bool IPCMEventListDispatcher.GetAllEventsFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry[] events, out bool moreEventsAvailable)
        {
            //get all events from the IED 
            // for now these events are binary event log

            //read the event log from the IED
            PCMEventListEntry[] rawEvents;
            ArrayList eventsToSend = new ArrayList();
            // The read, the check against events already sent and the mapping take the background
            // reader's lock, so a foreground read and a poll never run jobs at the same time.
            lock (this)
            {
                bool bRead = false;
                // Reads from refNso, the device stored at init, not from the nso argument.
                bRead = ReadEventLog(out rawEvents);

                if (rawEvents == null || bRead == false)
                {
                    events = null;
                    moreEventsAvailable = false;
                    return false;
                }

                foreach (PCMEventListEntry currEvent in rawEvents)
                {
                    if (alreadySentEvents.Contains(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString()) == false)
                    {
                        eventsToSend.Add(currEvent);
                        alreadySentEvents.Add(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString(), true);
                    }
                }

                // save the Binary events to a file
                // and pass a substitution text for this file
                // for now copy entries for Binary Events.
                PCMEventListEntry[] eventsToPass = new PCMEventListEntry[eventsToSend.Count];
                for (int i = 0; i < eventsToPass.Length; i++)
                {
                    eventsToPass[i] = (PCMEventListEntry)eventsToSend[i];
                }

                // An empty array of new entries still produces an empty mapped array, not null, so
                // callers get true with zero events.
                MapEventCodesToDescriptions(eventsToPass, out events);

                // Replaces the cache with this read's new entries only. If nothing was new, the
                // cache becomes empty until the next read that finds something.
                latestEvents = events;
            }

            moreEventsAvailable = false;
            return true;
        }

		/// <summary>
		/// Prepares a fresh wrapper, wait handles and description file paths for nso. It then reads
		/// one parameter to test whether the device answers. On success it returns true and the
		/// poll timer runs; otherwise it posts an offline message and returns false. Path errors
		/// are rethrown as PCMToolException.
		/// </summary>
		public bool InitEventListHandling(IPCMNavigatorStructureObject nso, out int eventHandlingCapabilities)
		{
			//set the communications here
            communicationWrapper = new PCMCommunicationWrapper();
            // The ready handlers signal only for results that are not failures or stops, and the
            // status handlers signal only for failures and stops. Between them, a job's end always
            // releases the waiting job method.
            communicationWrapper.PCMParameterJobReadyEventHandler =
                        new PCMParameterJobReadyEvent(ParameterJobReadyEvent);
            communicationWrapper.PCMParameterJobStatusEventHandler =
                        new PCMParameterJobStatusEvent(ParameterStatusEvent);
            communicationWrapper.PCMFileJobReadyEventHandler =
                        new PCMFileJobReadyEvent(FileJobReadyEvent);
            communicationWrapper.PCMFileJobStatusEventHandler =
                        new PCMFileJobStatusEvent(FileStatusEvent);
            // A new wrapper has no session, so the flag is cleared and the first job calls
            // BeginSession on it.
            iCommStatus = 0;
            mre = new ManualResetEvent(false);
            fileEvent = new ManualResetEvent(false);
            refNso = nso;
            string IEDType = "";
            try
            {
                // If the type name is shorter than three characters or any part is null, the
                // exception is swallowed and the prefix stays empty. The files are then looked up
                // as plain EventMonitoring.xml and EventMonitoring.resources.
                IEDType = nso.PCMObjectType.Name.Substring(0, 3);
            }
            catch { }
            try
            {
                if (nso != null)
                {
                    // For a type name starting "REF", this gives
                    // <root>\Events\REFEventMonitoring.xml, where <root> comes from
                    // GetConPackRootDirectory.
                    XMLPath = System.IO.Path.Combine(System.IO.Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), IEDType + EVENT_FILE_NAME);
                    // Resource file lookup order: <root>\Events\Language
                    // support\<language>\<standard>, then the same language under IEC, then EN
                    // under the standard, then EN under IEC. The last candidate is kept even if it
                    // does not exist.
                    ResPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), LANGUAGE_FILES_PATH), GetLanguage()), GetStandard()), IEDType + RESOURCE_FILE_NAME);
                    if (!File.Exists(ResPath))
                    {
                        ResPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), LANGUAGE_FILES_PATH), GetLanguage()), "IEC"), IEDType + RESOURCE_FILE_NAME);
                        if (!File.Exists(ResPath))
                        {
                            ResPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), LANGUAGE_FILES_PATH), "EN"), GetStandard()), IEDType + RESOURCE_FILE_NAME);
                        }
                        if (!File.Exists(ResPath))
                        {
                            ResPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), LANGUAGE_FILES_PATH), "EN"), "IEC"), IEDType + RESOURCE_FILE_NAME);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or probing the paths is wrapped so the caller gets a
                // PCMToolException.
                throw new PCMToolException(ex);
            }

            // Assigned before the online check, so the out value is the same whether true or false
            // is returned.
            eventHandlingCapabilities = 5;
            //Check if the Device is Online
            if (IsDeviceOnline(nso) == false)
            {
                // Offline status is reported and false is returned. The timer was already disabled
                // by IsDeviceOnline.
                new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.EXTERNAL_INFORMATION, "", nso.Caption);
                return false;
            }
			return true;
		}

        /// <summary>
        /// Returns the cached latestEvents while periodicUpdate is above zero. Otherwise it reads
        /// the log under the reader lock, keeps only new entries and maps them. The poll timer is
        /// switched on again on every exit, including the exception path.
        /// </summary>
        public bool GetEventsAfterStartTimeFromIED(IPCMNavigatorStructureObject nso, PCMEventType eventType, DateTime afterTime, out PCMEventListEntry[] events, out bool moreEventsAvailable)
        {
            ArrayList eventsToSend = new ArrayList();
            try
            {
                // Example: Reader finds new events and sets periodicUpdate to 2. The next call
                // returns the cache and leaves 1, the next returns the cache and leaves 0, and the
                // call after that reads the device again. A null cache forces a read whatever the
                // count.
                if (periodicUpdate > 0 && latestEvents != null)
                {
                    //Update the events from local copy
                    periodicUpdate--;
                }
                else
                {
                    // The poll timer is stopped during a foreground read so a Tick cannot start
                    // another reader on the same communication session. It is re-enabled on the
                    // success, failure and exception paths.
                    timerPollInterval.Enabled = false;
                    // The foreground read takes the background reader's lock, so the two never run
                    // jobs on the link at the same time; it waits while a reader is busy.
                    lock (this)
                    {
                        //read the event log from the IED
                        PCMEventListEntry[] rawEvents;
                        bool bRead = false;
                        bRead = ReadEventLog(out rawEvents);

                        if (rawEvents == null || bRead == false)
                        {
                            events = null;
                            moreEventsAvailable = false;
                            // The timer was stopped above, so it is turned back on before the
                            // early return. Otherwise background polling would stop after a failed
                            // read.
                            timerPollInterval.Enabled = true;
                            return false;
                        }

                        foreach (PCMEventListEntry currEvent in rawEvents)
                        {
                            if (alreadySentEvents.Contains(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString()) == false)
                            {
                                eventsToSend.Add(currEvent);
                                alreadySentEvents.Add(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString(), true);
                            }
                        }

                        // save the Binary events to a file
                        // and pass a substitution text for this file
                        // for now copy entries for Binary Events.
                        PCMEventListEntry[] eventsToPass = new PCMEventListEntry[eventsToSend.Count];
                        for (int i = 0; i < eventsToPass.Length; i++)
                        {
                            eventsToPass[i] = (PCMEventListEntry)eventsToSend[i];
                        }

                        // The cache is replaced with only this read's new entries, and that array
                        // is what the caller receives. A read that finds nothing new returns an
                        // empty array, not the previous entries.
                        MapEventCodesToDescriptions(eventsToPass, out latestEvents);
                        // After a fresh read the counter drops below zero, for example from 0 to
                        // -1. It stays at or below zero, so the next call reads again until Reader
                        // raises it.
                        periodicUpdate--;
                    }
                }
                //Return back the Bin event from local copy
                events = latestEvents;
            } 
            catch(Exception ex)
            {
                // The cache counter is cleared so the next call reads the device. The original
                // exception is replaced by a generic PCMToolException with the
                // "errorGettingEventsAfterTime" text.
                periodicUpdate = 0;
                timerPollInterval.Enabled = true;
                throw new PCMToolException(resourceManager.GetString("errorGettingEventsAfterTime"), Category.INTERNAL_ERROR);
            }
            moreEventsAvailable = false;
            timerPollInterval.Enabled = true;
            return true;
        }

        /// <summary>
        /// Same logic and cache handling as the public overload. The only difference is the attempt
        /// to abort a running background reader before taking the lock.
        /// </summary>
        bool IPCMEventListDispatcher.GetEventsAfterStartTimeFromIED(IPCMNavigatorStructureObject nso, DateTime afterTime, out PCMEventListEntry[] events, out bool moreEventsAvailable)
        {
            ArrayList eventsToSend = new ArrayList();
            try
            {
                if (periodicUpdate > 0 && latestEvents != null)
                {
                    //Update the events from local copy
                    periodicUpdate--;
                }
                else
                {
                    // Unlike the public overload, this one first aborts a running background
                    // reader; then it takes the reader's lock like the public overload.
                    timerPollInterval.Enabled = false;
                    // Only a thread in the Running state is aborted. A reader blocked in WaitOne
                    // or Thread.Sleep is in WaitSleepJoin, is left alone, and the lock below waits
                    // for it to finish.
                    if (this.ReaderThread != null && this.ReaderThread.ThreadState == ThreadState.Running)
                    {
                        this.ReaderThread.Abort();
                    }
                    lock (this)
                    {
                        //read the event log from the IED
                        PCMEventListEntry[] rawEvents;
                        bool bRead = false;
                        bRead = ReadEventLog(out rawEvents);

                        if (rawEvents == null || bRead == false)
                        {
                            events = null;
                            moreEventsAvailable = false;
                            timerPollInterval.Enabled = true;
                            return false;
                        }

                        foreach (PCMEventListEntry currEvent in rawEvents)
                        {
                            if (alreadySentEvents.Contains(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString()) == false)
                            {
                                eventsToSend.Add(currEvent);
                                alreadySentEvents.Add(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString(), true);
                            }
                        }

                        // save the Binary events to a file
                        // and pass a substitution text for this file
                        // for now copy entries for Binary Events.
                        PCMEventListEntry[] eventsToPass = new PCMEventListEntry[eventsToSend.Count];
                        for (int i = 0; i < eventsToPass.Length; i++)
                        {
                            eventsToPass[i] = (PCMEventListEntry)eventsToSend[i];
                        }

                        MapEventCodesToDescriptions(eventsToPass, out latestEvents);
                        periodicUpdate--;
                    }
                }
                //Return back the Bin event from local copy
                events = latestEvents;
            }
            catch (Exception ex)
            {
                periodicUpdate = 0;
                timerPollInterval.Enabled = true;
                throw new PCMToolException(resourceManager.GetString("errorGettingEventsAfterTime"), Category.INTERNAL_ERROR);
            }

            moreEventsAvailable = false;
            timerPollInterval.Enabled = true;
            return true;
        }
        /// <summary>
        /// Returns false without any communication with the device.
        /// </summary>
        public bool ClearIEDEventBuffers(IPCMNavigatorStructureObject nso)
        {
            return false;
        }

		/// <summary>
		/// Builds a fixed sample entry from the device's Guid and constant texts without contacting
		/// the device, and returns false.
		/// </summary>
		public bool GetSingleEventFromIED(
			IPCMNavigatorStructureObject nso, 
			PCMEventType eventType, 
			out PCMEventListEntry eventEntry, 
			out bool moreEventsAvailable)
		{
			//get a single event from the IED
			eventEntry = new PCMEventListEntry(
									PCMEventType.POWER_ON_EVENT,
									PCMEventStatus.CHANGE_TO_OFF_LOW_STATE,
									DateTime.Now,
									new Guid(nso.Dso.GuidValue), 					//Event Source -  as a Guid
									new Guid("11111111111111111111111111111111"), 	//Signal Guid - to identify the signal, not used for now
									"TestEvent 1",									//Sess name as entered by user in ViewListEvent
									42,												//IED event code 
									"Test Status 1",								//Any Info text to goto ViewListEvent
									"Test Info 1"									//Another Info text to goto ViewListEvent
									);
			moreEventsAvailable = false;
			return false;
		}

        /// <summary>
        /// Like the public overload, returns a fixed sample entry, here with a fixed timestamp and
        /// the high-state status, and reports false.
        /// </summary>
        bool IPCMEventListDispatcher.GetSingleEventFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry eventEntry, out bool moreEventsAvailable)
        {
            //get a single event from the IED
            eventEntry = new PCMEventListEntry(
                                    PCMEventType.POWER_ON_EVENT,
                                    PCMEventStatus.CHANGE_TO_OFF_HIGH_STATE,
                                    new DateTime(1979, 6, 8, 9, 3, 1, 1),
                                    new Guid(nso.Dso.GuidValue), 					//Event Source -  as a Guid
                                    new Guid("11111111111111111111111111111111"), 	//Signal Guid - to identify the signal, not used for now
                                    "TestEvent 1",									//Sess name as entered by user in ViewListEvent
                                    42,												//IED event code 
                                    "Test Status 1",								//Any Info text to goto ViewListEvent
                                    "Test Info 1"									//Another Info text to goto ViewListEvent
                                    );
            moreEventsAvailable = false;
            return false;
        }

		/// <summary>
		/// Stops polling, ends the session and drops the wrapper, then aborts the last reader
		/// thread. Any exception is swallowed and the steps after it are skipped. For example, if
		/// InitEventListHandling never ran, EndSession on a null wrapper throws and ReaderThread is
		/// not aborted. It always returns true.
		/// </summary>
		public bool StopEventListHandling(IPCMNavigatorStructureObject nso)
		{
            try
            {
                timerPollInterval.Enabled = false;
                iCommStatus = 0;
                communicationWrapper.EndSession();
                communicationWrapper = null;
                if (ReaderThread != null)
                    ReaderThread.Abort();
            }
            catch { }
			return true;
		}

		////////////////////////////////////////////////////////////////////////////////////
		///
		private void ReadIEDParameters(
			IPCMNavigatorStructureObject nso,
			string[] SPAAddress,  
			out string[] SPAValue)
		{
			// One result slot per address. A slot stays null unless the job finishes COMPLETED_OK
			// within the wait, so callers detect a timeout or failure by checking for null.
			SPAValue = new string[SPAAddress.Length];

			PCMParameterDescription[] desc = new PCMParameterDescription[SPAAddress.Length];

            string ServiceID = "XXX";
            // The session is opened lazily by whichever job runs first after init or stop. The
            // same address, application name and password strings are used by all three job
            // methods.
            if (iCommStatus < 1)
            {
                communicationWrapper.BeginSession(nso, "127.0.0.1", "EventDispatcher", "xx");
                iCommStatus = 1;
            }
            bool bParentDialup = false;
            try
            {
                // If the topology lookup throws, the device is treated as directly connected and
                // gets the shorter timings.
                bParentDialup = IsParentVLDialup(nso);
            }
            catch { }
            if (ServiceID.Length != 0)
            {
                desc = new PCMParameterDescription[SPAAddress.Length];
                for (int i = 0; i < SPAAddress.Length; i++)
                {
                    desc[i] = new PCMParameterDescription(SPAAddress[i]);
                }
                // Must happen before the job starts. A callback that fires before the wait begins
                // then leaves the handle set, and the wait returns at once instead of missing the
                // signal.
                mre.Reset();
                // Normal links get 5 retries 2 seconds apart; dial-up links get 9 retries 10
                // seconds apart.
                communicationWrapper.RetryCount = 5;
                communicationWrapper.RetryDelay = 2000;
                if (bParentDialup)
                {
                    communicationWrapper.RetryCount = 9;
                    communicationWrapper.RetryDelay = 10000;
                }
                communicationWrapper.StartParameterReadJob(desc, ParameterJobControl.IMMEDIATE);
                bool bJobDone = false;
                if (bParentDialup)
                {
                    // The wait limit is 90 s for dial-up and 10 s otherwise. WaitOne returns false
                    // when the limit passes without a callback signal.
                    bJobDone = mre.WaitOne(90000, false);
                }
                else
                {
                    bJobDone = mre.WaitOne(10000, false);
                }
                // Retry settings go back to 1 try with a 1 ms delay after every job, so the next
                // job starts from the values it sets itself.
                communicationWrapper.RetryCount = 1;
                communicationWrapper.RetryDelay = 1;
                if (bJobDone)
                {
                    switch (jobStatus)
                    {
                        case ParameterJobStatus.FAILED:
                            new PCMToolException(communicationFailed);
                            break;

                        case ParameterJobStatus.COMPLETED_OK:
                            for (int j = 0; j < SPAValue.Length; j++)
                            {
                                // Values are copied by position, so jobDesc is expected to list
                                // the results in the same order and count as the addresses passed
                                // in.
                                SPAValue[j] = jobDesc[j].Value.ToString().Trim();  
                            }
                            break;
                        default:
                            new PCMToolException(communicationFailed);
                            break;
                    }
                }
                else
                {
                    new PCMToolException(timeOut);
                }
			}
		}

        private void ReadFileFromIED(
                    IPCMNavigatorStructureObject nso,
                    string[] SPAAddress,
                    out string[] SPAValue,
                    FileType fType,
                    string fName)
        {
            // Only SPAValue[0] is ever filled, and only for an EVENT_RECORDING file that completes
            // OK within the wait.
            SPAValue = new string[1];

            //There is only one description now
            PCMFileDescription desc;
            if (iCommStatus < 1)
            {
                communicationWrapper.BeginSession(nso, "127.0.0.1", "EventDispatcher", "xx");
                iCommStatus = 1;
            }

            desc = new PCMFileDescription(fType, fName);
            fileEvent.Reset();
            bool bParentDialup = false;
            try
            {
                bParentDialup = IsParentVLDialup(nso);
            }
            catch { }
            // File transfers get 20 retries 3 seconds apart on normal links, and the same 9 × 10 s
            // as parameter jobs on dial-up.
            communicationWrapper.RetryCount = 20;
            communicationWrapper.RetryDelay = 3000;
            if (bParentDialup)
            {
                communicationWrapper.RetryCount = 9;
                communicationWrapper.RetryDelay = 10000;
            }
            communicationWrapper.StartFileReadJob(
                desc, FileJobControl.IMMEDIATE);
            bool bJobDone = false;
            if (bParentDialup)
            {
                bJobDone = fileEvent.WaitOne(90000, false);
            }
            else
            {
                // Files get 60 s on normal links, longer than the 10 s for parameter jobs, and 90
                // s on dial-up.
                bJobDone = fileEvent.WaitOne(60000, false);
            }
            communicationWrapper.RetryCount = 1;
            communicationWrapper.RetryDelay = 1;
            if (bJobDone)
            {
                switch (fileJobStatus)
                {
                    case FileJobStatus.STOPPED:
                        new PCMToolException(communicationFailed);
                        break;

                    case FileJobStatus.COMPLETED_OK:
                        //get the file 
                        try
                        {
                            // The event recording is decoded as ASCII into one string, so any byte
                            // above 127 becomes '?'. Other file types are written to disk instead
                            // and leave SPAValue[0] null.
                            if (fType == FileType.EVENT_RECORDING)
                            {
                                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                                SPAValue[0] = new String(asciiEncoding.GetChars(fileJobDesc.Bytes));
                            }
                            else
                                fileJobDesc.Save("C:\\tempEvents.log");
                        }
                        catch(Exception e)
                        {
                            // A decode or save error is reported as a message and SPAValue[0]
                            // stays null; the method does not throw here.
                            new PCMToolMessage(
                                resourceManager.GetString("errorInFileRead"), Category.INTERNAL_ERROR,
                                "", nso.Caption);
                        }
                        break;
                    default:
                        new PCMToolException(communicationFailed);
                        break;
                }
            }
            else
            {
                new PCMToolException(communicationFailed);
            }
        }
		/// <summary>
		/// Writes WriteValues[i] to SPAAddress[i] in one immediate job, with the same session,
		/// retry and wait handling as ReadIEDParameters. A length mismatch only posts a message,
		/// and the method carries on.
		/// </summary>
		private void WriteIEDParameters(
			IPCMNavigatorStructureObject nso,
			string[] SPAAddress, 
			string[] WriteValues)
		{
			if (SPAAddress.Length != WriteValues.Length)
				new PCMToolMessage(
					resourceManager.GetString("errorInWrite"), Category.INTERNAL_ERROR,
					"", nso.Caption);
			PCMParameterDescription[] desc = new PCMParameterDescription[SPAAddress.Length];

			string ServiceID= "XXX";
            if (iCommStatus < 1)
            {
                communicationWrapper.BeginSession(nso, "127.0.0.1", "EventDispatcher", "xx");
                iCommStatus = 1;
            }

            if (ServiceID.Length != 0)
			{
				desc = new PCMParameterDescription[SPAAddress.Length];
				for (int i = 0; i < SPAAddress.Length; i++)
				{
					desc[i] = new PCMParameterDescription(SPAAddress[i], WriteValues[i]);
				}
                mre.Reset();
                bool bParentDialup = false;
                try
                {
                    bParentDialup = IsParentVLDialup(nso);
                }
                catch { }
                communicationWrapper.RetryCount = 5;
                communicationWrapper.RetryDelay = 2000;
                if (bParentDialup)
                {
                    communicationWrapper.RetryCount = 9;
                    communicationWrapper.RetryDelay = 10000;
                }
                // Completion is signalled on mre through the same parameter callbacks as reads, so
                // a read and a write must not be in flight at the same time.
                communicationWrapper.StartParameterWriteJob(desc, ParameterJobControl.IMMEDIATE);
                bool bJobDone = false;
                if (bParentDialup)
                {
                    bJobDone = mre.WaitOne(90000, false);
                }
                else
                {
                    bJobDone = mre.WaitOne(10000, false);
                }
                communicationWrapper.RetryCount = 1;
                communicationWrapper.RetryDelay = 1;
                if (bJobDone)
                {
                    switch (jobStatus)
                    {
                        case ParameterJobStatus.FAILED:
                            new PCMToolException(communicationFailed);
                            break;

                        case ParameterJobStatus.COMPLETED_OK:
                            break;
                        default:
                            new PCMToolException(communicationFailed);
                            break;

                    }
				}
				else
				{
                    new PCMToolException(timeOut);
				}

			}
		}
		////////////////////////////////////////////////////////////////////////////////////
		///

        private void FileJobReadyEvent(FileJobStatus status, PCMFileDescription description )
        {
            // Records a finished file job. STOPPED is ignored here, because FileStatusEvent
            // reports stops, so a stop is signalled once through that path.
            if (status != FileJobStatus.STOPPED)
            {
                fileJobStatus = status;
                fileJobDesc = description;
                fileEvent.Set();
            }
        }

        /// <summary>
        /// Only a stop is acted on. Other status updates during the transfer are ignored, so the
        /// wait keeps running until the ready callback or the timeout.
        /// </summary>
        private void FileStatusEvent(FileJobStatus status )
        {
            if (status == FileJobStatus.STOPPED)
            {
                fileJobStatus = status;
                fileEvent.Set();
            }
        }


		/// <summary>
		/// Records a finished parameter job. FAILED is left to ParameterStatusEvent, which signals
		/// failures.
		/// </summary>
		private void ParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description )
		{
            if (status != ParameterJobStatus.FAILED)
            {
                jobStatus = status;
                jobDesc = description;
                mre.Set();	 
            }
		}

		/// <summary>
		/// Only a failure is acted on; progress updates with count and totalCount are ignored.
		/// </summary>
		private void ParameterStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
		{
            if (status == ParameterJobStatus.FAILED)
            {
                jobStatus = status;
                jobDesc = description;
                mre.Set();
            }
		}
       
        #region Private functions for Clear and Active Events
        /// <summary>
        /// Each tick runs on the UI thread and starts a new reader thread, so the UI thread never
        /// waits for the device. With no subscriber, nothing is read.
        /// </summary>
        private void timerPollInterval_Tick(object sender, EventArgs e)
        {
            if (OnNewIEDEventsAvailable != null)
            {
                //trigger task
                StartReading();
            }
        }
        /// <summary>
        /// Reads parameter "F" and treats any non-empty reply as online. As a side effect it
        /// switches the poll timer on when online and off otherwise, which is how polling starts
        /// after init and stops when the device is lost.
        /// </summary>
        private bool IsDeviceOnline(IPCMNavigatorStructureObject nso)
        {
            string[] SPAAddress = new string[1];
            SPAAddress[0] = "F";

            string[] SPAValue = null;
            try
            {
                ReadIEDParameters(nso, SPAAddress, out SPAValue);
                if (SPAValue[0] != null && SPAValue[0].Length > 0)
                {
                    timerPollInterval.Enabled = true;
                    return true;
                }
            }
            catch
            {
                timerPollInterval.Enabled = false;
                return false;
            }
            timerPollInterval.Enabled = false;
            return false;
        }

        /// <summary>
        /// Handshake: the control parameter "1M316" is read, then "1" is written to it. If the
        /// first value was "128" or "0", the parameter is polled up to three times, a second apart,
        /// until bit 128 is set. If bit 64 is also set at that point, the log is reported as an
        /// error. Once ready, file "11" is fetched and parsed. Failures post messages and return
        /// false. If the device is still online after some failures, true is returned with events
        /// null, which callers treat as no result.
        /// </summary>
        private bool ReadEventLog(out PCMEventListEntry[] events)
        {
            events = null;
            //Do Active Event
            string[] value;
            ReadIEDParameters(this.refNso, new string[] { "1M316" }, out value);
            WriteIEDParameters(this.refNso, new string[] { "1M316" }, new string[] { "1" });
            // A null first value, from a timed-out read, matches neither text and takes the else
            // branch, which reports a read error and checks whether the device is still online.
            if(value[0] == "128" || value[0] == "0")
            {
                bool bEventReadingDone = false;
                //Wait for 3 sec
                for (int i = 0; i < 3; i++)
                {
                    value = null;
                    ReadIEDParameters(this.refNso, new string[] { "1M316" }, out value);
                    if (value[0] != null)
                    {
                        // A value that does not convert to a byte, such as "300" or a non-numeric
                        // string, leaves rawEventVal at 0. The bit test then fails and the loop
                        // moves on to the next poll.
                        byte rawEventVal = 0, mask = 128;
                        try
                        {
                            rawEventVal = Convert.ToByte(value[0]);
                        }
                        catch { }
                        long andOp = rawEventVal & mask;
                        // Example: "128" has bit 128 set and bit 64 clear, so reading is done.
                        // "192" has both bits set, so the log error path returns false. "0" has
                        // neither bit set, so the loop sleeps and polls again.
                        if (andOp > 0)
                        {
                            //1M316 is 128
                            //check 1M315 is 64
                            mask = 64;
                            andOp = rawEventVal & mask;
                            if (andOp > 0)
                            {
                                new PCMToolMessage(resourceManager.GetString("errorInLogGeneration"), Category.LOGICAL_ERROR, "", this.refNso.Caption);
                                new PCMToolMessage(resourceManager.GetString("errorInLogGeneration"), Category.INTERNAL_INFORMATION);
                                return false;
                            }
                            bEventReadingDone = true;
                            break;
                        }
                    }
                    //Wait for sec
                    Thread.Sleep(1000);
                }
                // If none of the three polls saw bit 128, this is false and the file is not
                // requested.
                if (bEventReadingDone)
                {
                    try
                    {
                        // The returned value is the whole log as one ASCII string in value[0].
                        ReadFileFromIED(this.refNso, new string[] { "1M304" }, out value, FileType.EVENT_RECORDING, "11");
                    }
                    catch (Exception ex)
                    {                        
                        new PCMToolMessage(resourceManager.GetString("errorInLogFileRead") + " " + ex.Message, Category.LOGICAL_ERROR, "", this.refNso.Caption);
                        if (!IsDeviceOnline(this.refNso))
                        {
                            new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.EXTERNAL_INFORMATION, "", this.refNso.Caption);
                        }
                        return false;
                    }
                    // If the device still answers, execution continues to parsing. A null text
                    // then ends in SaveBinaryEventLogFile's error path, which returns null.
                    if (value == null || value[0] == null)
                    {
                        if (!IsDeviceOnline(this.refNso))
                        {
                            new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.EXTERNAL_INFORMATION, "", this.refNso.Caption);
                            return false;
                        }
                    }

                    try
                    {
                        // A null result from parsing still returns true below. Callers check
                        // events for null and treat it as a failed read.
                        events = SaveBinaryEventLogFile(value[0]);
                    }
                    catch (Exception ex)
                    {                        
                        new PCMToolMessage(resourceManager.GetString("errorInLogParsing") + " " + ex.Message, Category.LOGICAL_ERROR, "", this.refNso.Caption);
                        new PCMToolMessage(resourceManager.GetString("errorInLogParsing"), Category.INTERNAL_INFORMATION,"",this.refNso.Caption);
                        return false;
                    }
                    return true;
                }
                else
                {
                    // The log never became ready. If the device is still online, the method
                    // returns true with events null.
                    if (!IsDeviceOnline(this.refNso))
                    {
                        new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.EXTERNAL_INFORMATION, "", this.refNso.Caption);
                        return false;
                    }
                }
            }
            else
            {
                new PCMToolMessage(resourceManager.GetString("errorInLogFileRead"), Category.INTERNAL_ERROR, "", this.refNso.Caption);
                if (!IsDeviceOnline(this.refNso))
                {
                    new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.EXTERNAL_INFORMATION, "", this.refNso.Caption);
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the raw log text to tempEvent.log, then builds one entry per line that is not a
        /// comment, NUL or blank line. Each line is split on tabs; field 2 is the date, field 3 the
        /// time, and fields 0 and 1 form the signal name. Missing or unparsable parts fall back to
        /// fixed default values. It returns null if the file or split step fails.
        /// </summary>
        private PCMEventListEntry[] SaveBinaryEventLogFile(string events)
        {
            PCMEventListEntry[] pcmEvents;
            bool Parsed = false, anyParsed = false;
            ArrayList _validEvents = new ArrayList();
            string _split = "\n";
            char[] _splitChar = _split.ToCharArray();
            string[] splitEvents = null, newSplitEvents = null;
            int index = 0;
            // The file goes under the kernel's data location, in a folder created on first use.
            string filePath = Path.Combine(this.refNso.Kernel.PCMDataLocation, "FIConPackImportedCID");
            string fileName = Path.Combine(filePath, FILE_NAME);

            //Create pcmEvents sice it does not matter what it contains
            //it just cannot be null
            try
            {
                //Write recieved events to a file
                if (!Directory.Exists(filePath))
                    Directory.CreateDirectory(filePath);
                // The old file is always removed. A new one is written only for non-empty text, so
                // an empty log leaves no file.
                if (File.Exists(fileName))
                    File.Delete(fileName);
                if (events != "")
                {
                    StreamWriter writer = File.CreateText(fileName);
                    writer.Write(events);
                    writer.Close();
                }

                //Split the bin event start
                //Split with new line first
                splitEvents = events.Split(_splitChar);
                //Remove comments and "\0" lines and empty lines
                foreach (string oneEvent in splitEvents)
                    if ((!oneEvent.StartsWith("#")) && (!oneEvent.StartsWith("\0", StringComparison.Ordinal)) &&
                            (!oneEvent.StartsWith("\r")) && (oneEvent != ""))
                        _validEvents.Add(oneEvent);
                _split = "\t";
                _splitChar = _split.ToCharArray();
                // The array gets one slot per remaining line. Each line fills a slot, from either
                // the parsed or the default path, so no slot is left null.
                pcmEvents = new PCMEventListEntry[_validEvents.Count];
            }
            catch (Exception e)
            {
                 new PCMToolMessage(resourceManager.GetString("errorInLogParsing"), Category.INTERNAL_ERROR, "", this.refNso.Caption);
                 return null;
            }
            foreach (String singleEvent in _validEvents)
            {
                // Folds the previous line's flag in before the flag is cleared. Flags set by lines
                // other than the last end up in anyParsed, and the last line's flag is still in
                // Parsed after the loop.
                anyParsed |= Parsed;
                Parsed = false;
                try
                {
                    splitEvents = null;
                    //172     3       1999-04-10      01:43:05.385    0.1     FFFF00F1        1       3       0       0
                    //for now signalname = evnet num + metering flag
                    newSplitEvents = singleEvent.Split(_splitChar);
                    String dash = "-";
                    char[] _splitDash = dash.ToCharArray();
                    string[] date = new string[3];
                    string[] time = new string[4];
                    string[] splitTime = new string[3];
                    string[] lastPartTime = new string[2];
                    if (newSplitEvents.Length > 2)
                        date = newSplitEvents[2].Split(_splitDash);
                    else
                    {
                        // Parsed marks the current line as needing defaults, so that line alone
                        // uses the fixed all-ones signal name.
                        Parsed = true;
                        // A line with fewer than three fields gets a fixed default date and is
                        // flagged for the warning.
                        date[0] = "1969"; date[1] = "01"; date[2]= "01";
                    }
                    String doublepoint = ":";
                    char[] _dpChar = doublepoint.ToCharArray();
                    if (newSplitEvents.Length > 3)
                        splitTime = newSplitEvents[3].Split(_dpChar);
                    else
                    {
                        Parsed = true;
                        splitTime[0] = "01"; splitTime[1] = "01";splitTime[2]="01.001";
                    }
                    String dot = ".";
                    char[] _dChar = dot.ToCharArray();
                    // "05.385" has more than two characters and splits on "." into seconds "05"
                    // and milliseconds "385". A seconds part of two characters or fewer, such as
                    // "05", takes the default seconds and milliseconds instead.
                    if (splitTime[2].Length > 2)
                        lastPartTime = splitTime[2].Split(_dChar);
                    else
                    {
                        Parsed = true;
                        lastPartTime[0] = "01"; lastPartTime[1] = "001";
                    }
                    String rtrn = "\r";
                    char[] _rChar = rtrn.ToCharArray();
                    time[0] = splitTime[0];time[1]=splitTime[1];time[2]=lastPartTime[0];
                    //remove last \r character
                    time[3] = lastPartTime[1].TrimEnd(_rChar);
                    // Out-of-range parts, such as milliseconds above 999, a month of 13, or
                    // non-numeric text, throw. The line then falls through to the catch path and
                    // gets the default entry.
                    DateTime eventTime = new DateTime(Convert.ToInt32(date[0]), Convert.ToInt32(date[1]), Convert.ToInt32(date[2]),
                        Convert.ToInt32(time[0]), Convert.ToInt32(time[1]), Convert.ToInt32(time[2]), Convert.ToInt32(time[3]));
                    string tempSignalName = "";
                    if (newSplitEvents.Length > 1)
                    {
                        // The first two fields are joined only if the whole line parsed. For
                        // example, "172" and "3" give "1723". A line that needed defaults gets the
                        // fixed all-ones name instead, so its Guid does not depend on partial
                        // data.
                        if (!Parsed)
                            tempSignalName =  newSplitEvents[0] + newSplitEvents[1];
                        else
                            tempSignalName = "11111111111111111111111111111111";
                    }
                    else
                    {
                        Parsed = true;
                        tempSignalName = "0E0"; //random
                    }
                    // Padding gives the 32 hex digits that Guid's plain string form needs. "1723"
                    // becomes "1723" followed by 28 ones. Non-hex characters or a name longer than
                    // 32 characters make the Guid constructor throw, which sends the line to the
                    // default entry.
                    tempSignalName = tempSignalName.PadRight(32, '1');

                    // The display name keeps both fields apart with a slash, for example "172/3".
                    if (newSplitEvents.Length > 1)
                        pcmEvents[index] = new PCMEventListEntry(
                            PCMEventType.POWER_ON_EVENT,
                            PCMEventStatus.CHANGE_TO_OFF_LOW_STATE,
                            eventTime,
                            new Guid(this.refNso.Dso.GuidValue), 					//Event Source -  as a Guid
                            new Guid(tempSignalName), 	                            //Signal Guid 
                            newSplitEvents[0] + "/" + newSplitEvents[1],			//Sess name 
                            "", //Event Value 
                            "", //Event State, 
                            ""  // Info
                            );
                    else
                    {
                        Parsed = true;
                        pcmEvents[index] = new PCMEventListEntry(
                            PCMEventType.POWER_ON_EVENT,
                            PCMEventStatus.CHANGE_TO_OFF_LOW_STATE,
                            eventTime,
                            new Guid(this.refNso.Dso.GuidValue), 					//Event Source -  as a Guid
                            new Guid(tempSignalName), 	                            //Signal Guid 
                            "0/E0",			                                        //Sess name as 
                            "", //Event Value 
                            "", //Event State, 
                            ""  // Info
                            );
                    }
                    index++;
                }
                catch
                {
                    // Fallback for any line that threw while parsing. It gets a fixed timestamp,
                    // the all-ones signal Guid and the name "0/E0", and still advances index so
                    // the slots stay aligned with the lines.
                    DateTime eventTime = new DateTime(1969, 1, 1, 1, 1, 1, 1);
                    pcmEvents[index] = new PCMEventListEntry(
                            PCMEventType.POWER_ON_EVENT,
                            PCMEventStatus.CHANGE_TO_OFF_LOW_STATE,
                            eventTime,
                            new Guid(this.refNso.Dso.GuidValue), 					//Event Source -  as a Guid
                            new Guid("11111111111111111111111111111111"), 	        //Signal Guid 
                            "0/E0",			                                        //Sess name as 
                            "", //Event Value 
                            "", //Event State, 
                            ""  // Info
                            );
                    index++;
                }
            }
            // Parsed covers the last line, whose flag has not yet been folded into anyParsed. One
            // warning covers all lines that used defaults.
            if(Parsed || anyParsed)
            {
                new PCMToolMessage("Some event(s) was not in valid format. Used default values.", Category.LOGICAL_ERROR, "", this.refNso.Caption);
            }
            return pcmEvents;
        }
        #region Static Functions
        /// <summary>
        /// Uses the UMS tool's current culture name, for example "de-DE". If no folder with that
        /// name exists under Events\Language support, the first two letters are used instead, for
        /// example "de". Any failure, including a culture name shorter than two characters, leaves
        /// the result empty, and "EN" is returned.
        /// </summary>
        private string GetLanguage()
        {
            string language = "";
            IPCMUserManagement umsDescriptor;
            try
            {
                umsDescriptor = (IPCMUserManagement)refNso.Kernel.GetToolDescriptorInstance("UMS");
                language = umsDescriptor.GetCurrentCulture().Name;
                if (!Directory.Exists(Path.Combine(Path.Combine(Path.Combine(this.GetConPackRootDirectory(this.refNso), EVENT_DESC_PATH), LANGUAGE_FILES_PATH), language)))
                    language = umsDescriptor.GetCurrentCulture().Name.Substring(0, 2); //ENU - EN
            }
            catch
            {
            }
            if (language == "")
                return "EN";
            else
                return language;
        }
        private string GetStandard()
        {
            // Always "IEC", so the first two resource path candidates in InitEventListHandling are
            // the same path, as are the last two.
            return "IEC";
        }
        /// <summary>
        /// Starts from the folder of the assembly that defines the runtime type of
        /// nso.PCMObjectType. If that folder's parent is named PCMFrame (case-insensitive), it goes
        /// one level further up. For example, X\PCMFrame\Bin becomes X; otherwise the assembly
        /// folder itself is returned.
        /// </summary>
        private String GetConPackRootDirectory(IPCMNavigatorStructureObject nso)
        {
            string conPackLoadPath = "";
            conPackLoadPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(nso.PCMObjectType.GetType()).Location);
            if (string.Compare(Directory.GetParent(conPackLoadPath).Name, "PCMFrame", true) == 0)
                conPackLoadPath = Directory.GetParent(conPackLoadPath).Parent.FullName;
            return conPackLoadPath;
        }
        /// <summary>
        /// Check if the device is behind VLDLUP
        /// </summary>
        /// <param name="selectedNso">Current device</param>
        /// <returns>true if parent is VLT</returns>
        private bool IsParentVLDialup(IPCMNavigatorStructureObject selectedNso)
        {
            // Walks up the navigator tree to the nearest network object. Reaching the top, a
            // subnetwork object or any exception ends the walk with no result, and false is
            // returned.
            IPCMNavigatorStructureObject navNso = selectedNso;
            try
            {
                while (!(navNso.Dso.DataStructureObjectType == DataStructureObjectType.NETWORK_OBJECT))
                {
                    navNso = navNso.GetParent();
                    if (navNso == null || (navNso.Dso.DataStructureObjectType == DataStructureObjectType.SUBNETWORK_OBJECT))
                    {
                        navNso = null;
                        break;
                    }
                }
            }
            catch
            {
                navNso = null;
            }
            if (navNso != null && navNso.Dso != null)
            {
                // True only if that network object has a ConnectionType property whose value is
                // CONNECTION_DIAL_UP. A network object without the property counts as not dial-up.
                if ((navNso.Dso.DataStructureObjectType == DataStructureObjectType.NETWORK_OBJECT && navNso.Dso.HasProperty("ConnectionType")))
                {
                    if (((Connection)navNso.Dso.GetPropertyValue("ConnectionType")) == Connection.CONNECTION_DIAL_UP)
                        return true;
                    else
                        return false;
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Writes an indented UTF-8 XML document whose only element is an empty EventDescriptions
        /// root, replacing any file already at filePath.
        /// </summary>
        public static void CreateEventFile(string filePath, string events)
        {
            XmlTextWriter writer = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';
            writer.WriteStartDocument();
            writer.WriteStartElement("EventDescriptions");
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }
        #endregion
        #region Mapping Logic Code
        /// <summary>
        /// Maps the event codes to their descriptions using the event description XML
        /// and the language resource file.
        /// </summary>
        /// <param name="shortEvents"> event with Code</param>
        /// <param name="mappedEvents">event with Description</param>
        /// <returns></returns>
        private bool MapEventCodesToDescriptions(PCMEventListEntry[] shortEvents, out PCMEventListEntry[] mappedEvents)
        {
            // Builds one output entry per input entry, in the same order. Each entry's texts are
            // looked up by SignalName through XMLHandling, which loads XMLPath and ResPath on
            // every call. A missing or failing lookup only posts a message naming the signal, and
            // the entry is still stored as it stands. The method always returns true.
            bool result = true;
            mappedEvents = new PCMEventListEntry[shortEvents.Length];
            int i = 0;
            XMLHandling xmlHandling = new XMLHandling();
            xmlHandling.InitXMLHandling(XMLPath, ResPath);
            foreach (PCMEventListEntry pcmEvent in shortEvents)
            {
                PCMEventListEntry eventClone = pcmEvent;
                try
                {
                    if (!xmlHandling.GetEventTexts(ref eventClone, pcmEvent.SignalName))
                        new PCMToolMessage(resourceManager.GetString("noLanguageMapping") + ": " + pcmEvent.SignalName, Category.EXTERNAL_INFORMATION,"", this.refNso.Caption);
                }
                catch
                {
                    new PCMToolMessage(resourceManager.GetString("noLanguageMapping") + ": " + pcmEvent.SignalName, Category.EXTERNAL_INFORMATION,"", this.refNso.Caption);
                }
                // Stored whether or not the lookup succeeded, so the output never has fewer
                // entries than the input.
                mappedEvents[i] = eventClone;
                i++;
            }
            //CloseXMLHandling
            xmlHandling.CleanXMLHandling();
            xmlHandling = null;
            return result;
        }
        #endregion
        #region IDispose Implementataions
        public void Dispose()
        {
            // Stops polling and ends the session, then releases the timer and the job wait handles.
            StopEventListHandling(refNso);
            // Disposed here and not in StopEventListHandling, so a stopped dispatcher can be
            // initialized again, but a disposed one cannot.
            timerPollInterval.Dispose();
            // mre is null when InitEventListHandling never ran. fileEvent is created together with
            // it, so checking one is enough for both.
            if (mre != null)
            {
                mre.Close();
                fileEvent.Close();
            }
        }		
		#endregion
        /// <summary>
        /// ReaderThread keeps only the latest thread. An earlier thread still waiting on the lock
        /// is no longer referenced, so Stop and the interface after-time call can abort only the
        /// newest one.
        /// </summary>
        void StartReading()
        {
            // Begin reading
            ReaderThread = new Thread(new ThreadStart(this.Reader));
            // Each timer tick starts a new thread. lock(this) in Reader serializes these threads,
            // and the foreground reads of the GetEvents calls take the same lock.
            ReaderThread.Start();
        }
		/// <summary>
		/// Does one background read under the same lock as the foreground calls and swallows every
		/// exception. A failed read leaves latestEvents and periodicUpdate unchanged.
		/// </summary>
		void Reader() // Waits for events
		{
			lock (this) 
			{
				try
				{ 
					PCMEventListEntry[] rawEvents;
                    bool bRead = false;
                    ArrayList eventsToSend = new ArrayList();
					
					bRead = ReadEventLog(out rawEvents);

                    if (rawEvents == null || bRead == false)
                    {
                        return;
                    }

                    foreach (PCMEventListEntry currEvent in rawEvents)
                    {
                        if (alreadySentEvents.Contains(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString()) == false)
                        {
                            eventsToSend.Add(currEvent);
                            alreadySentEvents.Add(currEvent.SignalGuid.ToString() + currEvent.Timestamp.Ticks.ToString(), true);
                        }
                    }

                    // save the Binary events to a file
                    // and pass a substitution text for this file
                    // for now copy entries for Binary Events.
                    PCMEventListEntry[] eventsToPass = new PCMEventListEntry[eventsToSend.Count];
                    for (int i = 0; i < eventsToPass.Length; i++)
                    {
                        eventsToPass[i] = (PCMEventListEntry)eventsToSend[i];
                    }

                    // The cache is replaced even when no entry is new, so it can become empty, but
                    // the counter and the event are only touched below when something is new.
                    MapEventCodesToDescriptions(eventsToPass, out latestEvents);
		
					//Let the Event List Monitoring know that we have new events.
                    if (eventsToSend.Count > 0)
                    {
                        // The next two after-time requests, typically made in response to the
                        // event, return this cache without contacting the device again.
                        periodicUpdate = 2;
                        OnNewIEDEventsAvailable(new NewIEDEventsAvailableEventArgs(refNso, DateTime.Now));
                    }
				} 
				catch 
				{
				}
			}
		}
	}
}
