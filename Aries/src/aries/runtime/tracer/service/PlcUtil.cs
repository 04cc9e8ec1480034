/*
 * Controls admission of services using URL pattern groups and a limit on active services.
 * SetPLCSetting parses configured group text into PLCObject lists. ProcessPLC uses the current
 * active count to return a rejection message, or null to admit the service. ReleasePlc releases
 * the groups a service matched when it finishes. A negative limit turns the whole check off.
 */
using System;
using System.Collections.Generic;
using System.Text;
using aries.util;
using aries.control;
using aries.net;
using aries.core;
using aries.@extension;
using System.Web;

namespace aries.runtime.tracer.service
{
    public static class PlcUtil
	{

		private static String[] high_priority_url_for_plc_group_text;
		private static String[] low_priority_url_for_plc_group_text;

		private static List<PLCObject> high_priority_url_for_plc_group = new List<PLCObject>();
		private static List<PLCObject> low_priority_url_for_plc_group = new List<PLCObject>();
		/// <summary>
		/// -1 disables the check. 0 sends every named service through the high-priority check, and
		/// a positive value is the active count above which only high-priority groups are admitted.
		/// </summary>
		private static int limit_number_of_active_service = -1;

		public static int LimitNumberOfActiveService
		{
			get { return PlcUtil.limit_number_of_active_service; }
			set
			{
				PlcUtil.limit_number_of_active_service = value;

			}
		}

		/// <summary>
		/// Keys other than the two group names are ignored.
		/// </summary>
		public static void SetPLCSetting(String key, String[] plcGroup)
		{
            switch(key)
            {
                case "high_priority_url_for_plc_group":
                    high_priority_url_for_plc_group_text = plcGroup;
                    high_priority_url_for_plc_group = SetProgrammableLogicControllerGroup(plcGroup);
                    break;

                case "low_priority_url_for_plc_group":
                    low_priority_url_for_plc_group_text = plcGroup;
                    low_priority_url_for_plc_group = SetProgrammableLogicControllerGroup(plcGroup);
                    break;
            }
        }

        public static bool PLCEnabled
        {
            get
            {
                if (limit_number_of_active_service < 0)
                {
                    return false;
                }
                return true;
            }
        }

        internal static List<PLCObject> SetProgrammableLogicControllerGroup(string[] values)
		{
			List<PLCObject> returnValue = new List<PLCObject>();
			
			if (values == null) { return returnValue; }

			for(int i = 1; i < values.Length; i++)
			{
				// VALUES [i] = [priority] [the number of STAR] pattern
				// PATTERN = [star 1] " " [star 2] " " [star n]
				string[] divided_part_one = StringUtils.cut(values[i], " ");

				// A line that cut returns null for is skipped on its own.
				if (divided_part_one != null)
				{
					int the_number_of_pattern;
					// A non-numeric count or priority stops parsing, and the groups parsed so far
					// are returned.
					if (!int.TryParse(divided_part_one[1], out the_number_of_pattern))
					{
						return returnValue;
					}
					
					StarPatternMatch[] patterns = new StarPatternMatch[the_number_of_pattern];

					for(int j = 0; j < the_number_of_pattern; j++)
					{
						patterns[j] = new StarPatternMatch(values[i + j + 1]);
					}

					int priority = 0;
					if (!int.TryParse(divided_part_one[0], out priority))
					{
						return returnValue;
					}

					returnValue.Add(new PLCObject(priority, patterns));

					// Moves past the pattern lines just consumed; the loop's increment then lands
					// on the next header line.
					i = i + the_number_of_pattern;
				}
			}

			return returnValue;
		}

		public static String ProcessPLC(ActiveObject o, int numberOfActiveService)
		{
            if (!PLCEnabled)
            {
                return null;
            }
			// Services without a name skip group matching and are rejected outright once the count
			// is over the limit.
			if (!String.IsNullOrEmpty(o.ServiceName))
			{
				String message = null;

				// Low-priority groups are checked only at or under the limit; e.g. limit 50 with
				// 30 active checks low groups, while 60 active goes to the high-priority check.
				if (limit_number_of_active_service > 0 && numberOfActiveService <= limit_number_of_active_service)
				{
					message = lowPriorityGroup(o, numberOfActiveService);
				}

				if (message != null) { return message; }

				if (limit_number_of_active_service == 0 || (limit_number_of_active_service > 0 && numberOfActiveService > limit_number_of_active_service))
				{
					return highPriorityGroup(o, numberOfActiveService);
				}



			}
			else
			{
				// service junk - maybe from plugin
				// filtering here 

				if (limit_number_of_active_service == 0 || (limit_number_of_active_service > 0 && numberOfActiveService > limit_number_of_active_service))
				{
					// header information 
					return message("REJECTED: limit = ", limit_number_of_active_service, numberOfActiveService);
				}
			}

			return null;

		}


		/// <summary>
		/// Every matching group is checked, and the first one whose limit check fails rejects the
		/// service; matching groups that pass do not end the loop.
		/// </summary>
		private static String lowPriorityGroup(ActiveObject o, int numberOfActiveSize)
		{
			foreach (PLCObject p in low_priority_url_for_plc_group)
			{
				// PLC contains max count
				if (p.match(o.ServiceName))
				{
					if (!p.validateLimit(o))
					{
						// header information
						return message("REJECTED: LOW_PRIORITY_GROUP: " +
							"max # of low priority = ",
							p.getMaxCount(), numberOfActiveSize, p.getCurrentMatchCount());
					}

				}

			}

			return null;
		}

        /// <summary>
        /// Empties both group lists, but leaves the stored text and the active-service limit
        /// unchanged.
        /// </summary>
        public static void ClearSettings()
        {
            low_priority_url_for_plc_group.Clear();
            high_priority_url_for_plc_group.Clear();
        }

		/// <summary>
		/// The first matching group decides between admit and reject. With no match the service is
		/// rejected with the limit message, so above the limit only high-priority services get
		/// through.
		/// </summary>
		private static String highPriorityGroup(ActiveObject o, int numberOfActiveSize)
		{
			foreach (PLCObject p in high_priority_url_for_plc_group)
			{
				// PLC contains max count
				if (p.match(o.ServiceName))
				{
					if (!p.validateLimit(o))
					{
						// header information
						return message("REJECTED: HIGH_PRIORITY_GROUP: max # of high priority = ", p.getMaxCount(), numberOfActiveSize, p.getCurrentMatchCount());
					}
					else
					{
						return null; // match high priority 
					}

				}

			}

			// header information
			return message("REJECTED: limit = ", limit_number_of_active_service, numberOfActiveSize);
		}

		/// <summary>
		/// Releases each group the service matched, so its group count can drop.
		/// </summary>
		public static void ReleasePlc(ActiveObject o)
		{
			// finish profile
			if (o.matchedPLC == null) { return; }

			foreach (PLCObject p in o.matchedPLC)
			{
				p.Release();
			}
		}

		/// <summary>
		/// E.g. ("REJECTED: limit = ", 50, 60) gives "REJECTED: limit = 50, # of active = 60"; the
		/// second argument carries a limit or maximum count.
		/// </summary>
		private static String message(String text, int priority, int numberOfActiveSize)
		{
			return message(text, priority, numberOfActiveSize, -1);
		}
		private static String message(String text, int priority, int numberOfActiveSize, int currentCount)
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(text);
			buf.Append(priority);
			buf.Append(", # of active = ").Append(numberOfActiveSize);
			// A count of -1 leaves out the group count part.
			if (currentCount > -1)
			{
				buf.Append(", # of current active group = ").Append(currentCount);
			}

			return buf.ToString();
		}

	}
}
