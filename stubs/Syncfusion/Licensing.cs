// Stand-in for the Syncfusion licensing: it never accepts a key, so every licensed Syncfusion component here
// refuses to work (the converters throw, the PDF viewer shows a notice instead of the document).
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            // No key is ever valid here: there is no way to validate one.
        }

        internal static void Validate() =>
            throw new SyncfusionLicenseException("The Syncfusion licence is not valid.");
    }

    public class SyncfusionLicenseException : Exception
    {
        public SyncfusionLicenseException(string message) : base(message)
        {
        }
    }
}
