// Stand-in for the host framework's communication layer: it runs parameter and file jobs against the
// device stand-in (Ied) that the host attached to the navigator object, and reports through the handlers.
using System;
using System.IO;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using PCMHost;

namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
    public enum ParameterJobStatus
    {
        COMPLETED_OK,
        FAILED
    }

    public enum FileJobStatus
    {
        COMPLETED_OK,
        STOPPED
    }

    public enum ParameterJobControl
    {
        IMMEDIATE
    }

    public enum FileJobControl
    {
        IMMEDIATE
    }

    public delegate void PCMParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description);
    public delegate void PCMParameterJobStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount);
    public delegate void PCMFileJobReadyEvent(FileJobStatus status, PCMFileDescription description);
    public delegate void PCMFileJobStatusEvent(FileJobStatus status);
}

namespace DRAVEVIO.PCM.Communication
{
    public class PCMParameterDescription
    {
        public string Address;
        public string Value;

        public PCMParameterDescription(string address)
        {
            Address = address;
        }

        public PCMParameterDescription(string address, string value)
        {
            Address = address;
            Value = value;
        }
    }

    public class PCMFileDescription
    {
        public FileType FileType;
        public string Name;
        public byte[] Bytes;

        public PCMFileDescription(FileType fileType, string name)
        {
            FileType = fileType;
            Name = name;
        }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Bytes);
        }
    }

    public class PCMCommunicationWrapper
    {
        private Ied device;

        public PCMParameterJobReadyEvent PCMParameterJobReadyEventHandler { get; set; }
        public PCMParameterJobStatusEvent PCMParameterJobStatusEventHandler { get; set; }
        public PCMFileJobReadyEvent PCMFileJobReadyEventHandler { get; set; }
        public PCMFileJobStatusEvent PCMFileJobStatusEventHandler { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }

        public void BeginSession(IPCMNavigatorStructureObject nso, string address, string application, string password)
        {
            device = ((NavigatorObject)nso).Device;
        }

        public void EndSession()
        {
            device = null;
        }

        public void StartParameterReadJob(PCMParameterDescription[] descriptions, ParameterJobControl control)
        {
            RunParameterJob(descriptions, delegate (PCMParameterDescription d) { return (d.Value = device.ReadParameter(d.Address)) != null; });
        }

        public void StartParameterWriteJob(PCMParameterDescription[] descriptions, ParameterJobControl control)
        {
            RunParameterJob(descriptions, delegate (PCMParameterDescription d) { return device.WriteParameter(d.Address, d.Value); });
        }

        // Each description must be answered by the device in turn; the first one that is not fails the job.
        private void RunParameterJob(PCMParameterDescription[] descriptions, Predicate<PCMParameterDescription> answered)
        {
            for (int i = 0; i < descriptions.Length; i++)
            {
                if (device == null || !answered(descriptions[i]))
                {
                    PCMParameterJobStatusEventHandler(ParameterJobStatus.FAILED, descriptions, i, descriptions.Length);
                    return;
                }
            }
            PCMParameterJobReadyEventHandler(ParameterJobStatus.COMPLETED_OK, descriptions);
        }

        public void StartFileReadJob(PCMFileDescription description, FileJobControl control)
        {
            description.Bytes = device == null ? null : device.ReadFile(description.FileType, description.Name);
            if (description.Bytes == null)
                PCMFileJobStatusEventHandler(FileJobStatus.STOPPED);
            else
                PCMFileJobReadyEventHandler(FileJobStatus.COMPLETED_OK, description);
        }
    }
}
