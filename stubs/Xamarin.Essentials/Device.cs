// Stand-in for Xamarin.Essentials' Connectivity, VersionTracking and DeviceInfo: this machine is online, its
// app version is the entry assembly's, its OS version is the running system's.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class VersionTracking
    {
        static readonly Version version = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);
        public static string CurrentVersion => version.ToString(3);
        public static string CurrentBuild => version.Revision.ToString();
    }

    public static class DeviceInfo
    {
        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }
}
