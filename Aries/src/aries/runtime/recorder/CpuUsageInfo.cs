using System;
using System.Globalization;
using System.Text;
using aries.@extension;

namespace aries.runtime.recorder
{
	/// <summary>
	/// Cumulative CPU times of one processor line, or of all processors together: from a
	/// /proc/stat "cpu" line (clock ticks) or from the Windows per-processor counters (100 ns).
	/// </summary>
	public class CpuUsageInfo
	{
		public long Idle;
		public long System;
		public long User;
		public long Nice;

		public static CpuUsageInfo Create(SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION info)
		{
			// KernelTime includes the idle time.
			return new CpuUsageInfo { Idle = info.IdleTime, System = info.KernelTime - info.IdleTime, User = info.UserTime };
		}

		/// <summary>
		/// Parses "cpu  user nice system idle iowait irq softirq ..." (or "cpuN ..."); iowait counts
		/// as idle, irq and softirq as system. Any other line gives false.
		/// </summary>
		public static bool TryParse(string line, out CpuUsageInfo info)
		{
			info = null;
			if (line == null || !line.StartsWith("cpu"))
				return false;
			string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (f.Length < 5)
				return false;
			long[] v = new long[8];
			for (int i = 1; i < f.Length && i <= v.Length; i++)
			{
				if (!long.TryParse(f[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v[i - 1]))
					return false;
			}
			info = new CpuUsageInfo { User = v[0], Nice = v[1], System = v[2] + v[5] + v[6], Idle = v[3] + v[4] };
			return true;
		}

		/// <summary>
		/// JSON of the usage between two readings, entry 0 being all processors and entry n core n-1:
		/// "ncpu", then "cpu" and "c0".."cN" as [ user, system, 0, 0, idle ] percentages, the layout
		/// of the Windows reading. percent receives idle, nice, user and system of entry 0.
		/// </summary>
		public static string ToJsonText(CpuUsageInfo[] current, CpuUsageInfo[] old, float[] percent)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("{");
			int cores = current.Length - 1;
			sb.AppendFormat("\"ncpu\" : {0}, ", cores);
			for (int i = 0; i < current.Length; i++)
			{
				CpuUsageInfo c = current[i];
				CpuUsageInfo o = i < old.Length ? old[i] : null;
				if (c == null || o == null)
					continue;
				long idle = c.Idle - o.Idle, nice = c.Nice - o.Nice, user = c.User - o.User, system = c.System - o.System;
				long total = idle + nice + user + system;
				long userPercent = 0, systemPercent = 0, idlePercent = 100;
				if (total > 0)
				{
					userPercent = (user + nice) * 100 / total;
					systemPercent = system * 100 / total;
					idlePercent = 100 - userPercent - systemPercent;
				}
				if (i == 0)
				{
					if (total > 0)
					{
						percent[0] = idle * 100f / total;
						percent[1] = nice * 100f / total;
						percent[2] = user * 100f / total;
						percent[3] = system * 100f / total;
					}
					sb.AppendFormat("\"cpu\" : [ {0}, {1}, 0, 0, {2} ]", userPercent, systemPercent, idlePercent);
				}
				else
				{
					sb.AppendFormat("\"c{0}\" : [ {1}, {2}, 0, 0, {3} ]", i - 1, userPercent, systemPercent, idlePercent);
				}
				if (i != current.Length - 1)
					sb.Append(", ");
				sb.AppendLine();
			}
			sb.AppendLine("}");
			return sb.ToString();
		}
	}
}
