// Stand-in for Syncfusion's SyncfusionLicenseProvider (Syncfusion.Licensing): it accepts no key, so the licence
// check stays in force, and says once on standard error that the key was refused.
using System;
using System.Threading;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static int refused;

        public static void RegisterLicense(string licenseKey)
        {
            if (Interlocked.Exchange(ref refused, 1) == 0)
                Console.Error.WriteLine("Syncfusion: the licence key was refused; the licence check stays in force.");
        }
    }
}
