using System.Text.Json;
using Unity.Licensing.Client.Services.Helpers;

namespace Unity.Licensing.Client.Services;

/// <summary>
/// The client's config file (JSON). Naming a licensing server turns floating licensing on.
/// </summary>
public class LicensingClientConfig
{
    public string LicensingServiceBaseUrl { get; set; }
    public string SeatsServiceBaseUrl { get; set; }

    public static LicensingClientConfig Load()
    {
        var path = LicensingClientPaths.ConfigFilePath;
        return File.Exists(path)
            ? JsonSerializer.Deserialize<LicensingClientConfig>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web))
            : new LicensingClientConfig();
    }
}
