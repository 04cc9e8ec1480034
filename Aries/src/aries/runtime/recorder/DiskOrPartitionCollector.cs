/*
 * DiskOrPartition is a read-only holder for a drive name and its total, unallocated and usable
 * space, all set once in the constructor. DiskOrPartitionCollector runs at most once every 60
 * seconds. It sends the list record built by RawRecord.CreateFromDriveInfo as an ESSENTIAL_HIGH
 * DISK_OR_PARTITION raw record and writes nothing into the realtime record.
 */
using aries.core;
using aries.lang.record;

namespace aries.runtime.recorder
{
    /// <summary>
    /// ドライブまたはパーティションの情報
    /// </summary>
    public class DiskOrPartition
    {
        public DiskOrPartition(string name , long totalSpace, long unallocatedSpace, long usableSpace)
        {
            _name = name;
            _totalSpace = totalSpace;
            _unallocatedSpace = unallocatedSpace;
            _usableSpace = usableSpace;
        }
        
        string _name;

        public string Name
        {
            get { return _name; }
        }

        long _totalSpace;
        long _unallocatedSpace;
        long _usableSpace;

        public long TotalSpace
        {
            get { return _totalSpace; }
        }

        public long UnallocatedSpace
        {
            get { return _unallocatedSpace; }
        }

        public long UsableSpace
        {
            get { return _usableSpace; }
        }
    }
    
    public class DiskOrPartitionCollector : IPerformanceRecorder
    {
        public int interval()
        {
            // PerformanceRecorderProxy turns this into a 60000 ms gap between runs.
            return 60;
        }

        public bool prepare()
        {
            return true;
        }

        public void process(long now, RealtimeObjectRecord rtData)
        {
            RawRecord rawRec = new RawRecord(AgentSendPriority.ESSENTIAL_HIGH, RootRawDataType.DISK_OR_PARTITION);
            RawRecord listRec = RawRecord.CreateFromDriveInfo();
            
            rawRec.WriteListRecord(listRec);
            
            NetworkCommand.SendRawRecord(rawRec);
        }

        public void reset()
        {
        }
    }
}
