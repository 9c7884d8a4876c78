namespace Unity.Licensing.Client.Services.Helpers;

/// <summary>
/// The client's own folder and files, under the user's local data folder (read on every call, so
/// they follow HOME).
/// </summary>
public static class LicensingClientPaths
{
    public static string ClientFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "LicensingClient");

    public static string LicensesFolder => Path.Combine(ClientFolder, "licenses");
    public static string UnityEntitlementLicenseFilePath => Path.Combine(LicensesFolder, "entitlements.xml");
    public static string ConfigFilePath => Path.Combine(ClientFolder, "config.json");
    public static string MachineIdFilePath => Path.Combine(ClientFolder, "machine-id");
    public static string ActivationRequestFilePath => Path.Combine(ClientFolder, "activation-request.xml");
}
