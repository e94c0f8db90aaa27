// Stand-in for the Syncfusion licensing library (Syncfusion.Licensing), written for this project.
// The Excel stand-in beside it hands its work on to ClosedXML, which needs no licence; this class
// takes the registration call. It knows no valid key and accepts none.

namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    /// <summary>
    /// Takes a licence key. Whatever key is given, no valid licence is registered.
    /// </summary>
    public static void RegisterLicense(string licenseKey)
    {
    }
}
