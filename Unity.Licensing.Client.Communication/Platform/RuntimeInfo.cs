/*
 * Reports the current operating system behind an interface. PlatformHelper holds a single shared
 * instance.
 */
namespace Unity.Licensing.Platform;

public interface IRuntimeInfo
{
    bool IsWindows { get; }
    bool IsLinux { get; }
}

public class RuntimeInfo : IRuntimeInfo
{
    public bool IsWindows => OperatingSystem.IsWindows();
    public bool IsLinux => OperatingSystem.IsLinux();
}

public static class PlatformHelper
{
    public static IRuntimeInfo RuntimeInfo { get; } = new RuntimeInfo();
}
