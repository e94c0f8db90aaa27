// Stand-in for the Syncfusion licensing library (Syncfusion.Licensing), written for this project.
// The Excel stand-in beside it hands its work on to ClosedXML, which needs no licence; this class
// only records the registration call. It knows no valid key and accepts none.

namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    /// <summary>
    /// True once a valid licence key has been registered. No key is valid here, so it stays false;
    /// nothing in the stand-in checks it.
    /// </summary>
    internal static bool IsLicenseRegistered { get; private set; }

    /// <summary>
    /// Takes a licence key. Whatever key is given, no valid licence is registered.
    /// </summary>
    public static void RegisterLicense(string licenseKey)
    {
        IsLicenseRegistered = false;
    }
}
