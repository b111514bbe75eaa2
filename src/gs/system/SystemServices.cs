/*
 * Declares platform services behind one interface: foreground and background events, epoch time in
 * milliseconds, random ints in a range, delayed execution, a security policy prefetch, logging,
 * and app, device, locale and storage path details.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace gs.system
{
    public interface SystemServices
    {
        event Action OnForeground;

        event Action OnBackground;

        long EpochMilliseconds { get; }

        int randomInt(int start, int end);

        /// <summary>
        /// Takes the delay and the action to run, and returns a separate Action to the caller; each
        /// implementation sets what that returned Action does.
        /// </summary>
        Action DelayedExecution(int delay, Action action);

        bool PrefetchSecurityPolicy(string host, int port, int timeout);

        void LogInfo(string msg);
        void LogWarning(string msg);
        void LogError(string msg);
        void LogException(Exception exception);

        string AppVersion { get; }
        string OSVersion { get; }
        string DeviceModel { get; }
        string DeviceIdentifier { get; }
        string IPAddress { get; }
        string MACAddress { get; }
        string Locale { get; }
        string Timezone { get; }
        string Country { get; }
        string VendorIdentifier { get; }
        string AdvertisingIdentifier { get; }
        Platform Platform { get; }
        string PersistentDataPath { get; }

    }
}
