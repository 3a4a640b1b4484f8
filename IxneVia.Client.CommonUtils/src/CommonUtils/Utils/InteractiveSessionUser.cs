using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace IxneVia.Client.CommonUtils.Utils;

public static class InteractiveSessionUser
{
    // Sentinel from WTSGetActiveConsoleSessionId when the physical console has no interactive
    // user (only a remote session, for example).
    private const uint k_NoConsoleSession = unchecked((uint)-1);

    [DllImport("kernel32.dll")]
    private static extern uint WTSGetActiveConsoleSessionId();

    [DllImport("wtsapi32.dll", SetLastError = true)]
    private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

    [DllImport("wtsapi32.dll", SetLastError = true)]
    private static extern bool WTSEnumerateSessions(
        IntPtr server, int reserved, int version, out IntPtr sessionInfo, out int count);

    [DllImport("wtsapi32.dll")]
    private static extern void WTSFreeMemory(IntPtr memory);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);

    private enum WTS_CONNECTSTATE_CLASS
    {
        WTSActive, WTSConnected, WTSConnectQuery, WTSShadow, WTSDisconnected,
        WTSIdle, WTSListen, WTSReset, WTSDown, WTSInit,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private struct WTS_SESSION_INFO
    {
        public uint SessionId;

        [MarshalAs(UnmanagedType.LPStr)]
        public string pWinStationName;

        public WTS_CONNECTSTATE_CLASS State;
    }

    // SID string of the interactive user, or null when none is known.
    public static string GetSid()
    {
        try
        {
            // The console session is tried first, and Choose prefers its user over any remote
            // session.
            string consoleSid = SessionUserSid(WTSGetActiveConsoleSessionId());
            List<string> activeSids = ActiveSessionIds()
                .Select(SessionUserSid)
                .Where(sid => sid != null)
                .ToList();

            // Null when no console user exists and several distinct users are active.
            return Choose(consoleSid, activeSids);
        }
        catch (Exception)
        {
            return null;
        }
    }

    // The token of a session whose user has the given SID, owned by the caller; null when no
    // session matches. The console session and all active sessions are considered.
    public static SafeAccessTokenHandle OpenSessionToken(string sid)
    {
        if (string.IsNullOrEmpty(sid))
        {
            return null;
        }

        try
        {
            // The console session may be absent from the active list, so it is added by hand;
            // Distinct stops it being queried twice.
            var sessionIds = new List<uint> { WTSGetActiveConsoleSessionId() };
            sessionIds.AddRange(ActiveSessionIds());

            foreach (uint sessionId in sessionIds.Distinct())
            {
                // The no-console sentinel is skipped rather than passed on as a real session id.
                if (sessionId == k_NoConsoleSession || !WTSQueryUserToken(sessionId, out IntPtr rawToken))
                {
                    continue;
                }

                // Wrapped at once so the handle is released on every path except the match, which
                // goes to the caller.
                var token = new SafeAccessTokenHandle(rawToken);
                try
                {
                    using (var identity = new WindowsIdentity(rawToken))
                    {
                        if (string.Equals(identity.User?.Value, sid, StringComparison.OrdinalIgnoreCase))
                        {
                            // Ownership passes to the caller, who must dispose the token.
                            return token;
                        }
                    }
                }
                catch (Exception)
                {
                    // A session whose identity won't open is simply not the one being asked for.
                }

                // A token that did not match is closed before the next session is tried.
                token.Dispose();
            }
        }
        catch (Exception)
        {
        }

        return null;
    }

    // Prefers the console user; otherwise answers only when exactly one distinct user has an
    // active session, and never guesses between several.
    public static string Choose(string consoleSid, IList<string> activeSessionSids)
    {
        if (!string.IsNullOrEmpty(consoleSid))
        {
            return consoleSid;
        }

        List<string> distinct = (activeSessionSids ?? new List<string>())
            .Where(sid => !string.IsNullOrEmpty(sid))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        return distinct.Count == 1 ? distinct[0] : null;
    }

    // SID of the account a session runs as; null when it cannot be determined.
    private static string SessionUserSid(uint sessionId)
    {
        if (sessionId == k_NoConsoleSession)
        {
            return null;
        }

        // This call needs the SYSTEM account; in any other context it fails and the result is
        // null.
        if (!WTSQueryUserToken(sessionId, out IntPtr token))
        {
            return null;
        }

        try
        {
            using (var identity = new WindowsIdentity(token))
            {
                return identity.User?.Value;
            }
        }
        finally
        {
            // Closed in finally because WindowsIdentity duplicates the token and does not own this
            // handle.
            CloseHandle(token);
        }
    }

    private static IEnumerable<uint> ActiveSessionIds()
    {
        IntPtr list = IntPtr.Zero;

        try
        {
            if (!WTSEnumerateSessions(IntPtr.Zero, 0, 1, out list, out int count))
            {
                return Array.Empty<uint>();
            }

            int structSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));

            // ToList materialises the ids before finally frees the unmanaged list; lazy reading
            // would touch freed memory.
            return Enumerable.Range(0, count)
                .Select(i => Marshal.PtrToStructure<WTS_SESSION_INFO>((IntPtr)(list.ToInt64() + (i * structSize))))
                .Where(info => info.State == WTS_CONNECTSTATE_CLASS.WTSActive)
                .Select(info => info.SessionId)
                .ToList();
        }
        finally
        {
            if (list != IntPtr.Zero)
            {
                WTSFreeMemory(list);
            }
        }
    }
}
