// Stand-in for the host framework: the navigator and data objects that the host hands to a plug-in.
using System;
using System.Collections;
using System.Globalization;
using DRAVEVIO.PCM.Data.DataManager;
using DRAVEVIO.PCM.Data.DataManager.StructureObjectSet;
using DRAVEVIO.PCM.PCMInterfaces.Kernel;
using DRAVEVIO.PCM.Projectdata;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    public interface IPCMNavigatorStructureObject
    {
        string Caption { get; }
        PCMObjectType PCMObjectType { get; }
        DataStructureObject Dso { get; }
        IPCMKernel Kernel { get; }
        IPCMNavigatorStructureObject GetParent();
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Kernel
{
    public interface IPCMKernel
    {
        string PCMDataLocation { get; }
        object GetToolDescriptorInstance(string name);
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools
{
    public interface IPCMUserManagement
    {
        CultureInfo GetCurrentCulture();
    }
}

namespace DRAVEVIO.PCM.Projectdata
{
    public class PCMObjectType
    {
        public string Name;

        public PCMObjectType(string name)
        {
            Name = name;
        }
    }
}

namespace DRAVEVIO.PCM.Data.DataManager.StructureObjectSet
{
    public enum DataStructureObjectType
    {
        NETWORK_OBJECT,
        SUBNETWORK_OBJECT,
        IED_OBJECT
    }
}

namespace DRAVEVIO.PCM.Data.EnumTypes
{
    public enum Connection
    {
        CONNECTION_DIAL_UP
    }

    public enum FileType
    {
        EVENT_RECORDING
    }
}

namespace DRAVEVIO.PCM.Data.DataManager
{
    public class DataStructureObject
    {
        public string GuidValue;
        public DataStructureObjectType DataStructureObjectType;
        public Hashtable Properties = new Hashtable();

        public DataStructureObject(DataStructureObjectType type)
        {
            GuidValue = Guid.NewGuid().ToString();
            DataStructureObjectType = type;
        }

        public bool HasProperty(string name)
        {
            return Properties.ContainsKey(name);
        }

        public object GetPropertyValue(string name)
        {
            return Properties[name];
        }
    }
}
