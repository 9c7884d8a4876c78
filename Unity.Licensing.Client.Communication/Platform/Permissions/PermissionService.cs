/*
 * Prepares a file and its folder, and can open both to all users. PermissionCommand is a small
 * builder: Make captures the runtime info, and AllRightsEveryoneNonRecursive sets the flag. The
 * service creates the folder, and an empty file if there is none. If the flag is set, it grants
 * full control to the Everyone SID on Windows, or sets mode bits on other systems. Any failure is
 * returned as a Result rather than thrown.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using Unity.Licensing.Infrastructure;

namespace Unity.Licensing.Platform.Permissions;

/// <summary>
/// What rights to give a file and its folder, for the platform it runs on.
/// </summary>
public class PermissionCommand
{
    public IRuntimeInfo RuntimeInfo { get; }
    public bool AllRightsEveryone { get; private set; }

    private PermissionCommand(IRuntimeInfo runtimeInfo)
    {
        RuntimeInfo = runtimeInfo;
    }

    public static PermissionCommand Make(IRuntimeInfo runtimeInfo) => new(runtimeInfo);

    /// <summary>
    /// Returns the same instance so the call can be chained after Make. Only the file and its own
    /// folder are changed, never the parent folders.
    /// </summary>
    public PermissionCommand AllRightsEveryoneNonRecursive()
    {
        AllRightsEveryone = true;
        return this;
    }
}

public interface IPermissionService
{
    Result EnsureFileAndFolderExistWithPermission(string filePath, PermissionCommand command);
}

public class PermissionService : IPermissionService
{
    private const UnixFileMode k_AllRead = UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
    private const UnixFileMode k_AllWrite = UnixFileMode.UserWrite | UnixFileMode.GroupWrite | UnixFileMode.OtherWrite;
    private const UnixFileMode k_AllExecute = UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute;

    public Result EnsureFileAndFolderExistWithPermission(string filePath, PermissionCommand command)
    {
        try
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(filePath))!;
            Directory.CreateDirectory(folder);
            if (!File.Exists(filePath))
            {
                // An existing file keeps its content; only a missing file is created, and it is
                // created empty.
                File.WriteAllBytes(filePath, Array.Empty<byte>());
            }

            if (command.AllRightsEveryone)
            {
                if (command.RuntimeInfo.IsWindows)
                {
                    // Adds a full-control rule for the world SID to both the folder and the file.
                    // Existing ACL rules are kept.
                    var rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        FileSystemRights.FullControl, AccessControlType.Allow);
                    var folderInfo = new DirectoryInfo(folder);
                    var folderAcl = folderInfo.GetAccessControl();
                    folderAcl.AddAccessRule(rule);
                    folderInfo.SetAccessControl(folderAcl);
                    var fileInfo = new FileInfo(filePath);
                    var fileAcl = fileInfo.GetAccessControl();
                    fileAcl.AddAccessRule(rule);
                    fileInfo.SetAccessControl(fileAcl);
                }
                else
                {
                    // The folder gets 0777 so any user can list and enter it. The file gets 0666:
                    // read and write for everyone, no execute.
                    File.SetUnixFileMode(folder, k_AllRead | k_AllWrite | k_AllExecute);
                    File.SetUnixFileMode(filePath, k_AllRead | k_AllWrite);
                }
            }

            return Result.Ok();
        }
        catch (Exception ex)
        {
            // Any failure is returned with the default code 500 and the path in its text. This
            // includes lacking the rights to change an ACL or a mode.
            return Result.Fail($"Could not prepare '{filePath}': {ex.Message}");
        }
    }
}
