/*
 * Adds PiMessage text entries to an ActiveObject's profile, either right away or as timed messages
 * whose start and end are separate calls. A per-object ProfileMessageContext works as a
 * suppression marker: the context-aware addMessage overloads drop a message when the object's
 * current context equals the one passed. SetContext and ClearContext set and reset that marker.
 */
using System;
using aries.core;
using aries.control;
using aries.lang;
using aries.lang.profile;

namespace aries.runtime.tracer.impl
{
	public class ProfileMessageImpl
	{
		public static void SetContext(ActiveObject o, ProfileMessageContext pmContext)
		{
			try {
				if (o == null) {
					return;
				}

				o.ProfileMessageContext = pmContext;
			}
			catch (Exception) {
			}
		}
		
		public static void ClearContext(ActiveObject o) {
			try {
				if (o == null) {
					return;
				}

				o.ProfileMessageContext = ProfileMessageContext.None;
			}
			catch (Exception) {
			}
		}

		public static void addMessage(ProfileMessageContext pmContext, string text)
		{
			try {
				var o = InterceptionIndirect.GetActiveObjectInstance();
				if (o == null) {
					return;
				}

				// Equal contexts cause the message to be skipped; after ClearContext the context
				// is None, so only a None argument is skipped.
				if (o.ProfileMessageContext == pmContext) {
					return;
				}

				addMessage(o, text);
			}
			catch (Exception) {
			}
		}

		public static void addMessage(ActiveObject o, ProfileMessageContext pmContext, string text)
		{
			try {
				if (o == null) {
					return;
				}

				if (o.ProfileMessageContext == pmContext) {
					return;
				}

				addMessage(o, text);
			}
			catch (Exception) {
			}
		}

        public static void addMessage(ActiveObject o, string text)
		{
			try {
				if (o == null) {
					return;
				}

				// Null or empty text is stored as "[empty]", so an entry always has visible
				// content.
				PiMessage p = new PiMessage(o) {
					STime = o.CurrentPointTime,
					SCpu = ProfileMethodImpl.getMethodThreadCpuTime(o.start_cpu),

					message = (String.IsNullOrEmpty(text) ? "[empty]" : text),
				};

				o.addProfile(p);
			}
			catch (Exception) {
			}
		}


		public static void startEndTimeMessage(ActiveObject o, string text)
		{
			try {
				if (o == null) {
					return;
				}

				PiMessage p = new PiMessage(o) {
					message = text,
					STime = o.CurrentPointTime,
					SCpu = ProfileMethodImpl.getMethodThreadCpuTime(o.start_cpu),
				};

				o.addProfile(p);
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// The message is not added here; the caller must pass it to endTimeMessage, which decides
		/// whether to keep it.
		/// </summary>
		public static object startTimeMessage(ActiveObject o, string text)
		{
			try {
				if (o == null) {
					return null;
				}

				PiMessage p = new PiMessage(o) {
					STime = o.CurrentPointTime,
					SCpu = ProfileMethodImpl.getMethodThreadCpuTime(o.start_cpu),

					message = text ?? string.Empty,
				};
				return p;
			}
			catch (Exception) {
			}
			return null;
		}

		public static void endTimeMessage(PiMessage piMessage, Exception exception, int threshold)
		{
			if (piMessage == null) {
				return;
			}

			try {
				ActiveObject o = piMessage.activeObject;
				if (o == null) {
					return;
				}

				piMessage.Time = o.CurrentPointTime - piMessage.STime;

				// E.g. with threshold 100 a message lasting 40 is dropped, while one lasting 150
				// is added to the profile.
				if (piMessage.Time < threshold) {
					return;
				}

				o.addProfile(piMessage);
			}
			catch {
			}
		}
	}

}
