/*
 * Lists drives that are ready, fixed and of non-zero size as snapshots of name, type and space
 * figures, skipping fuse mounts and snap mounts of unknown format.
 */
using System;
using System.Collections.Generic;

namespace aries.extension
{
	using System.IO;

	public class DriveSystemInfo
	{
		public string Name { get; private set; }
		public long TotalSize { get; private set; }
		public DriveType DriveType { get; private set; }
		public long AvailableFreeSpace { get; private set; }
		public long TotalFreeSpace { get; private set; }

		public static IEnumerable<DriveSystemInfo> GetDrives()
		{
			DriveInfo[] drives = DriveInfo.GetDrives();

			foreach (DriveInfo drive in drives)
			{
				if (!drive.IsReady) continue;

				if (drive.TotalSize == 0) continue;

				if (drive.DriveFormat == "fuse")
					continue;	// /root/.gvfs (name: gvfsd-fuse, type: Network)
				if (drive.DriveFormat == "Unknown" && drive.Name.StartsWith("/snap/"))
					continue; // ubuntu snap

				if (drive.DriveType != DriveType.Fixed) continue;

				// Results are yielded lazily: each drive is checked only as the caller iterates,
				// and each snapshot holds the figures read at that moment.
				yield return Create(drive);
			}
		}

		static DriveSystemInfo Create(DriveInfo drive)
		{
			var ds = new DriveSystemInfo();
			ds.Name = drive.Name;
			ds.TotalSize = drive.TotalSize;
			ds.DriveType = drive.DriveType;
			ds.AvailableFreeSpace = drive.AvailableFreeSpace;
			ds.TotalFreeSpace = drive.TotalFreeSpace;
			return ds;
		}

		public string GetName()
		{
			// Formats as the name followed by the drive type, e.g. "C:\ (Fixed)".
			return string.Format("{0} ({1})", this.Name, this.DriveType);
		}
	}
}
