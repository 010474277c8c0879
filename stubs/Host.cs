// Stand-in for the host program's objects: a navigator object for one IED, its kernel and user
// management, and the device (IED) itself, which answers SPA parameter and file requests.
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using DRAVEVIO.PCM.Data.DataManager;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Kernel;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.Projectdata;

namespace PCMHost
{
    public class NavigatorObject : IPCMNavigatorStructureObject
    {
        private NavigatorObject parent;

        public NavigatorObject(string caption, string objectType, DataStructureObject dso, NavigatorObject parent, Kernel kernel, Ied device)
        {
            Caption = caption;
            PCMObjectType = new PCMObjectType(objectType);
            Dso = dso;
            this.parent = parent;
            Kernel = kernel;
            Device = device;
        }

        public string Caption { get; private set; }
        public PCMObjectType PCMObjectType { get; private set; }
        public DataStructureObject Dso { get; private set; }
        public IPCMKernel Kernel { get; private set; }
        public Ied Device { get; private set; }

        public IPCMNavigatorStructureObject GetParent()
        {
            return parent;
        }
    }

    public class Kernel : IPCMKernel, IPCMUserManagement
    {
        public Kernel(string dataLocation)
        {
            PCMDataLocation = dataLocation;
        }

        public string PCMDataLocation { get; private set; }

        public object GetToolDescriptorInstance(string name)
        {
            return name == "UMS" ? this : null;
        }

        public CultureInfo GetCurrentCulture()
        {
            return Thread.CurrentThread.CurrentUICulture;
        }
    }

    /// <summary>
    /// The device: online or offline, with its type ("F"), its event-log state ("1M316") and the
    /// event log (file "11"), which a write of "1" to 1M316 builds anew from the text file it was given.
    /// </summary>
    public class Ied
    {
        public bool Online = true;
        private string deviceType;
        private string logFile;
        private int logState;
        private byte[] eventLog;

        public Ied(string deviceType, string logFile)
        {
            this.deviceType = deviceType;
            this.logFile = logFile;
        }

        public string ReadParameter(string address)
        {
            if (!Online)
                return null;
            if (address == "F")
                return deviceType;
            if (address == "1M316")
                return logState.ToString();
            return null;
        }

        public bool WriteParameter(string address, string value)
        {
            if (!Online || address != "1M316" || value != "1")
                return false;
            try
            {
                eventLog = Encoding.ASCII.GetBytes(File.ReadAllText(logFile));
                logState = 128;
            }
            catch (IOException)
            {
                logState = 128 | 64;
            }
            return true;
        }

        public byte[] ReadFile(FileType fileType, string name)
        {
            return Online && fileType == FileType.EVENT_RECORDING && name == "11" ? eventLog : null;
        }
    }
}
