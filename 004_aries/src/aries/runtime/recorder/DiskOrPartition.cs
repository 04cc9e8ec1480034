/*
 * Immutable holder for a named disk or partition and its total, unallocated and usable space
 * values.
 */
namespace aries.runtime.recorder
{
    public class DiskOrPartition
    {
        /// <summary>
        /// Values are stored as given; no unit conversion or range check is applied.
        /// </summary>
        public DiskOrPartition(string name, long totalSpace, long unallocatedSpace, long usableSpace)
        {
            this._name = name;
            this._totalSpace = totalSpace;
            this._unallocatedSpace = unallocatedSpace;
            this._usableSpace = usableSpace;
        }
        public string Name { get { return this._name; } }
        public long TotalSpace { get { return this._totalSpace; } }
        public long UnallocatedSpace { get { return this._unallocatedSpace; } }
        public long UsableSpace { get { return this._usableSpace; } }

        private string _name;
        private long _totalSpace;
        private long _unallocatedSpace;
        private long _usableSpace;
    }
}
