/*
 * Puts the few file operations that services use behind an interface. The physical implementation
 * passes them straight through to System.IO.
 */
namespace Unity.Licensing.Platform.FileSystem;

public interface IFileSystem
{
    bool FileExists(string path);
    void CopyFile(string sourcePath, string destinationPath, bool overwrite);
    void EnsureDirectoryPathToFile(string filePath);
}

public class PhysicalFileSystem : IFileSystem
{
    public bool FileExists(string path) => File.Exists(path);

    public void CopyFile(string sourcePath, string destinationPath, bool overwrite) =>
        File.Copy(sourcePath, destinationPath, overwrite);

    /// <summary>
    /// The path is made absolute first, so a bare file name resolves to the current directory.
    /// CreateDirectory does nothing if the folder already exists.
    /// </summary>
    public void EnsureDirectoryPathToFile(string filePath) =>
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
}
