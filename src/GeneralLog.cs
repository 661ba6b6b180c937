/*
 * Routes log messages through static delegate fields, so outputs can be swapped or extended in
 * place of Unity's console. Init attaches one set of handlers and runs only once, guarded by
 * Inited. The one-argument Log, LogWarning, LogError and LogDebug call Init with Unity's Debug
 * methods if nothing is initialized yet. The two-argument forms, LogSuccess, LogException and
 * LogArray only forward to handlers that are already attached. Hex turns a byte range into a
 * multi-line hex and character dump, which LogArray sends to OnLogArray.
 */
using System;
using System.Text;
using UnityEngine;

public static class GeneralLog
{
    public delegate void OnExceptionDelgate(Exception e);

    public delegate void OnLogDelegate(object message);

    public static OnLogDelegate OnLog;
    public static OnLogDelegate OnLogWarning;
    public static OnLogDelegate OnLogError;
    public static OnLogDelegate OnLogDebug;
    public static OnLogDelegate OnLogSuccess;
    public static OnExceptionDelgate OnLogException;
    public static OnLogDelegate OnLogArray;

    public static bool Inited = false;

    public static bool DrawLogs = true;

    private static OnLogDelegate oldLOG;
    private static OnLogDelegate oldWarning;
    private static OnLogDelegate oldError;
    private static OnExceptionDelgate oldException;

    private static OnLogDelegate oldDELEGATE;
    private static OnLogDelegate oldWarningDELEGATE;
    private static OnLogDelegate oldErrorDELEGATE;
    private static OnExceptionDelgate oldExceptionDELEGATE;

    private static OnLogDelegate oldLAV;
    private static OnLogDelegate oldWarningAV;
    private static OnLogDelegate oldErrorAV;
    private static OnExceptionDelgate oldExceptionAV;

    private static OnLogDelegate oldLogSaved;
    private static OnLogDelegate oldWarningSaved;
    private static OnLogDelegate oldErrorSaved;
    private static OnExceptionDelgate oldExceptionSaved;

    /// <summary>
    /// Once Inited is true, later calls are ignored, so the first caller's handlers win. Handlers
    /// are added with +=, so any already subscribed stay attached. The plain log handler is also
    /// wired to OnLogSuccess. OnLogDebug and OnLogArray get nothing here and stay null unless
    /// subscribed directly, so LogDebug and LogArray print nothing by default.
    /// </summary>
    public static void Init(OnLogDelegate Log, OnLogDelegate Warning, OnLogDelegate Error, OnExceptionDelgate Ex)
    {
        if (!Inited)
        {
            Inited = true;

            OnLog += Log;
            OnLogWarning += Warning;
            OnLogError += Error;
            OnLogException += Ex;

            OnLogSuccess += Log;
        }
    }

    public static void Log(object message)
    {
        if (!Inited)
        {
            // The first message logged before any explicit Init binds all outputs to Unity's
            // console.
            Init(Debug.Log, Debug.LogWarning, Debug.LogError, Debug.LogException);
        }

        if (OnLog != null) OnLog(message);
    }

    /// <summary>
    /// Joins the two values as "title : message". Unlike the one-argument form it does not call
    /// Init, so it prints nothing until handlers exist.
    /// </summary>
    public static void Log(object title, object message)
    {
        if (OnLog != null) OnLog((title + " : " + message));
    }

    public static void LogWarning(object message)
    {
        if (!Inited)
        {
            Init(Debug.Log, Debug.LogWarning, Debug.LogError, Debug.LogException);
        }

        if (OnLogWarning != null) OnLogWarning(message);
    }

    public static void LogError(object message)
    {
        if (!Inited)
        {
            Init(Debug.Log, Debug.LogWarning, Debug.LogError, Debug.LogException);
        }

        if (OnLogError != null) OnLogError(message);
    }

    public static void LogDebug(object message)
    {
        if (!Inited)
        {
            Init(Debug.Log, Debug.LogWarning, Debug.LogError, Debug.LogException);
        }

        if (OnLogDebug != null) OnLogDebug(message);
    }

    public static void LogSuccess(object message)
    {
        if (OnLogSuccess != null) OnLogSuccess(message);
    }

    public static void LogWarning(object title, object message)
    {
        if (OnLogWarning != null) OnLogWarning(title + " : " + message);
    }

    public static void LogDebug(object title, object message)
    {
        if (OnLogDebug != null) OnLogDebug(title + " : " + message);
    }

    public static void LogError(object title, object message)
    {
        if (OnLogError != null) OnLogError(title + " : " + message);
    }

    public static void LogSuccess(object title, object message)
    {
        if (OnLogSuccess != null) OnLogSuccess(title + " : " + message);
    }

    public static void LogException(Exception e)
    {
        if (OnLogException != null) OnLogException(e);
    }

    /// <summary>
    /// Sends "P name : " followed by the Hex output, and only when OnLogArray has a subscriber.
    /// </summary>
    public static void LogArray(string name, byte[] dump, int start, int len, bool Force = false)
    {
        if (OnLogArray != null) OnLogArray("P " + name + " : " + Hex(dump, start, len));
    }

    /// <summary>
    /// Emits one row per 16 bytes from start. Each row has a newline, each byte as " XX" with an
    /// extra space after the 4th, 8th and 12th, then two spaces, "//" and the bytes as characters.
    /// Codes 32 to 127 print as themselves and other codes as '.'. A short last row is padded with
    /// three spaces per missing byte and two in the character column. For example, bytes 0x41 0x00
    /// give a row starting " 41 00" whose text part begins "A.".
    /// </summary>
    public static string Hex(byte[] dump, int start, int len)
    {
        var sb = new StringBuilder();
        //e.g 00 00 00 00 00 80 00 00 00 08 00 00 A8
        try
        {
            for (var k = start + len; start < k; start = start + 0x10)
            {
                var s = new StringBuilder(); //ascii
                var s2 = new StringBuilder();
                s2.Append("\n");
                for (int j = 0; j < 0x10; j = j + 1)
                {
                    if (j + start < k)
                    {
                        byte code = dump[j + start];
                        s2.Append(" ");
                        s2.Append(dump[j + start].ToString("X2"));
                        if (j == 3 || j == 7 || j == 11)
                        {
                            s2.Append(" ");
                        }
                        if ((code >= 32) && (code <= 127))
                        {
                            s.Append((char) code);
                        }
                        else
                        {
                            s.Append(".");
                        }
                    }
                    else
                    {
                        s2.Append("   ");
                        s.Append("  ");
                    }
                }
                s2.Append("  ");
                s2.Append("//" + s);
                sb.Append(s2);
            }
        }
        catch (Exception e)
        {
            // An out-of-range index ends the dump here. Rows finished before the failure are still
            // returned, but the row being built is dropped, because it is appended to sb only once
            // complete.
            LogError("HexDump", e);
        }

        return sb.ToString();
    }
}
