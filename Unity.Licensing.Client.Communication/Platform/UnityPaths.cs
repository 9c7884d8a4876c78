namespace Unity.Licensing.Platform;

public static class UnityPaths
{
    /// <summary>
    /// The machine's ULF license, under the user's local data folder.
    /// </summary>
    public static string UlfLicensePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "Licenses", "license.ulf");
}
