/*
 * Records text messages on an ActiveObject's profile, each stamped with the object's current point
 * time and its thread CPU offset. SetContext and ClearContext store a ProfileMessageContext on the
 * object, and the context-taking addMessage overloads record nothing when the stored context
 * equals the one given. startTimeMessage builds a PiMessage without recording it, and
 * endTimeMessage later fills in the elapsed time and records it only if that time reaches a
 * threshold. Every method swallows exceptions, so any failure silently drops the message.
 */
using System;
using lorroren.lang.profile;
using lorroren.control;
using lorroren.runtime.tracer.support;

namespace lorroren.runtime.tracer.impl
{
public class ProfileMessageImpl {
 
    public static void SetContext(ActiveObject o, ProfileMessageContext pmContext) {
        try {
        if (o == null) return;
        o.ProfileMessageContext=pmContext;
        } catch (System.Exception) { 
        }
    }
    public static void ClearContext(ActiveObject o) {
        try {
        if (o == null) return;
        o.ProfileMessageContext=ProfileMessageContext.None;
        } catch (System.Exception) { 
        }
    }
    /// <summary>
    /// Looks up the thread's ActiveObject, so this does nothing when no ActiveObject is active.
    /// </summary>
    public static void addMessage(ProfileMessageContext pmContext, string text) {
        try {
        ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
        if (o == null) return;
        // After SetContext(o, X), addMessage(X, text) records nothing, while a call with any other
        // context still records.
        if (o.ProfileMessageContext == pmContext) return;
        addMessage(o, text);
        } catch (System.Exception) { 
        }
    }
    public static void addMessage(ActiveObject o, ProfileMessageContext pmContext, string text) {
        try {
        if (o == null) return;
        if (o.ProfileMessageContext == pmContext) return;
        addMessage(o, text);
        } catch (System.Exception) { 
        }
    }
    public static void addMessage(ActiveObject o, string text) {
        try {
        if (o == null) return;
        PiMessage m = new PiMessage(o);
        m.STime = o.CurrentPointTime;
        m.SCpu = ProfileMethodImpl.getMethodThreadCpuTime(o.start_cpu);
        // Null or empty text is recorded as "[empty]".
        m.message = ((string.IsNullOrEmpty(text)) ? "[empty]" : text);
        o.addProfile(m);
        } catch (System.Exception) { 
        }
    }
    public static void startEndTimeMessage(ActiveObject o, string text) {
        try {
        if (o == null) return;
        PiMessage m = new PiMessage(o);
        // Unlike addMessage, the text is stored exactly as given, including null.
        m.message = text;
        m.STime = o.CurrentPointTime;
        m.SCpu = ProfileMethodImpl.getMethodThreadCpuTime(o.start_cpu);
        o.addProfile(m);
        } catch (System.Exception) { 
        }
    }
    public static System.Object startTimeMessage(ActiveObject o, string text) {
        try {
        if (o == null) return null;
        PiMessage m = new PiMessage(o);
        m.STime = o.CurrentPointTime;
        m.SCpu = ProfileMethodImpl.getMethodThreadCpuTime(o.start_cpu);
        // The message is returned rather than added, so it reaches the profile only if the caller
        // passes it to endTimeMessage.
        m.message = text ?? "";
        return m;
        } catch (System.Exception) { 
        }        
        return null;
    }
    public static void endTimeMessage(PiMessage piMessage, System.Exception exception, int threshold) {
        try {
        if (piMessage == null) return;
        ActiveObject o = piMessage.activeObject;
        if (o == null) return;
        // With STime 100, a current point time of 130 and a threshold of 50, Time is 30 and the
        // message is dropped.
        piMessage.Time = o.CurrentPointTime - piMessage.STime;
        if (piMessage.Time < threshold) return;
        o.addProfile(piMessage);
        } catch {
        }
    }   
}
}
