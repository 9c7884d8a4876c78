/*
 * Exposes SFTP file operations to scripts through a provider built on an SSH.NET SftpClient:
 * copying, moving, uploading, downloading, deleting, listing and checking remote files and
 * directories. The constructor only stores the settings and builds the client. Most operations
 * first validate their arguments, then connect lazily through EnsureConnectedAsync, then resolve
 * the script's path against the configured working directory with GetPath and CombineUri.
 * Transfers that accept progress callbacks run the blocking client calls inside Task.Run and turn
 * each progress count into a JavaScript object, using the script engine captured on the calling
 * thread. Overloads that take a directory and a file name join the two with CombineUri and forward
 * to the single-path form. One client and its connection serve every call on an instance until
 * Dispose releases them.
 */
using calvalor.SDK.FTP.Classes;
using calvalor.SDK.FTP.Classes.SFtp;
using calvalor.SDK.FTP.Options.SFtp;
using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using calvalor.SDK.FTP.Enums.SFtp;
using Calvalor.Scripting.SDKCore;
using Calvalor.Scripting.SDKCore.Extensions;
using Calvalor.Scripting.SDKCore.Interfaces;
using FileInfo = calvalor.SDK.FTP.Classes.FileInfo;

namespace calvalor.SDK.FTP
{
    /// <summary>
    /// Registered as a script-visible class that scripts construct from a settings object; it owns
    /// one SftpClient and must be disposed to release it.
    /// </summary>
    [SDKClass(initType: Calvalor.Scripting.SDKCore.Enums.SDKInitializationType.InitializeByParameters, autoRegister: true, globalConstructor: true, availability: Calvalor.Scripting.SDKCore.Enums.SDKAvailability.All)]
    public class SFTPProvider : IDisposable
    {
        #region Private Fields

        private SFTPConnectionSettings _connectionSettings;
        /// <summary>
        /// Created once in the constructor and reused for every operation; it stays unconnected
        /// until the first call to EnsureConnectedAsync.
        /// </summary>
        private SftpClient _sftpClient;
        /// <summary>
        /// Configured base path with forward slashes and a leading slash, or "/" when none was
        /// given; GetPath resolves every script path beneath it.
        /// </summary>
        private string _workingDirectory;

        private string _serverWorkingDirectory
        {
            get
            {
                return CombineUri(_sftpClient.WorkingDirectory, _workingDirectory);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the SFTP provider with connection settings.
        /// </summary>
        /// <param name="connectionSettings">Settings of the SFTP connection.</param>
        public SFTPProvider(SFTPConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
            // A port in the settings selects the client constructor that takes one; otherwise the
            // client's own default port applies.
            if (connectionSettings.port != null)
                _sftpClient = new SftpClient(connectionSettings.host, connectionSettings.port ?? 22, connectionSettings.username, connectionSettings.password);
            else
                _sftpClient = new SftpClient(connectionSettings.host, connectionSettings.username, connectionSettings.password);

            // readTimeout is read as milliseconds, so 30000 gives a 30-second limit for each SFTP
            // request.
            _sftpClient.OperationTimeout = TimeSpan.FromMilliseconds(connectionSettings.readTimeout);

            if (!string.IsNullOrWhiteSpace(connectionSettings.path))
            {
                // Backslashes become forward slashes and a leading slash is added, so "data\in" is
                // stored as "/data/in".
                _workingDirectory = connectionSettings.path.Replace("\\", "/");
                if (!_workingDirectory.StartsWith("/"))
                    _workingDirectory = "/" + _workingDirectory;
            }

            // Covers a missing, empty or whitespace path, which leaves the field unset above.
            if (string.IsNullOrWhiteSpace(_workingDirectory))
                _workingDirectory = "/";

        }
        #endregion

        #region Private Methods


        /// <summary>
        /// Connects only when the client is not connected, so repeated calls cost nothing, and a
        /// connection that is no longer open is reopened on the next operation.
        /// </summary>
        private async Task EnsureConnectedAsync()
        {
            if (!_sftpClient.IsConnected)
                await _sftpClient.ConnectAsync(default);
        }

        /// <summary>
        /// Resolves a script path under the configured working directory. Because CombineUri strips
        /// leading slashes, the result is relative to the client's current directory: "/data" and
        /// "in/a.txt" give "data/in/a.txt".
        /// </summary>
        private string GetPath(string directoryPath, string? fileName = null)
        {
            return CombineUri(_workingDirectory, directoryPath, fileName);
        }

        /// <summary>
        /// Joins path parts with single slashes. Null or blank parts are skipped, each part is
        /// trimmed of outer slashes and split, and segments that are blank or made only of dots are
        /// dropped. Tracing ("/data/", "./in//", "a.txt") keeps "data", "in" and "a.txt", giving
        /// "data/in/a.txt". A ".." segment is dropped the same way, so it never climbs a level, and
        /// the result never starts or ends with a slash.
        /// </summary>
        private string CombineUri(params string?[] uris)
        {
            if (uris == null)
                return string.Empty;

            var checkedUris = uris.Where(x => !string.IsNullOrWhiteSpace(x));
            var combinedDirPath = string.Join("/", checkedUris
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select((x, i) =>
                {
                    if (x == null)
                        return null;

                    return string.Join("/", x.Trim('/').Split('/').Select(s =>
                    {
                        if (string.IsNullOrWhiteSpace(s.Trim('.')))
                            return string.Empty;

                        return s;
                    }).Where(s => !string.IsNullOrWhiteSpace(s)));
                }));

            return combinedDirPath;
        }

        /// <summary>
        /// Wraps raw memory as a read-only stream of the given length without copying it; the
        /// pointer must stay valid for as long as the stream is read.
        /// </summary>
        private static unsafe UnmanagedMemoryStream CreateUnmanagedMemoryStream(IntPtr ptr, long length)
        {
            return new UnmanagedMemoryStream((byte*)ptr.ToPointer(), length);
        }

        /// <summary>
        /// Copies one remote file to another remote path by downloading it fully into memory and
        /// uploading that buffer, so the whole file must fit in memory. Both paths are resolved
        /// with GetPath.
        /// </summary>
        internal async Task copyFileInternalAsync(string sourceFilePath, string targetFilePath, IScriptObject? options = null)
        {
            if (string.IsNullOrWhiteSpace(sourceFilePath))
                throw new ArgumentNullException(nameof(sourceFilePath), "Es wurde kein Server - Quellpfad angegeben");

            if (string.IsNullOrWhiteSpace(targetFilePath))
                throw new ArgumentNullException(nameof(targetFilePath), "Es wurde kein Server - Zielpfad angegeben");

            await EnsureConnectedAsync();

            var relativeSourcePath = GetPath(sourceFilePath);
            var relativeTargetPath = GetPath(targetFilePath);

            var copyOptions = SFtpCopyFileOptions.GetOption(options);

            // Only the overwrite option lets the upload replace a target file that already exists.
            var allowOverwrite = copyOptions.remoteExistsOption == SFtpRemoteExistsOption.overwrite;

            using (var stream = new MemoryStream())
            {
                _sftpClient.DownloadFile(relativeSourcePath, stream, null);
                // Rewinds the buffer after the download has written to it; otherwise the upload
                // would start at its end and send nothing.
                stream.Position = 0;
                _sftpClient.UploadFile(stream, relativeTargetPath, allowOverwrite, null);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Script entry point for a copy between two remote file paths, each relative to the
        /// configured working directory.
        /// </summary>
        public async Task copyFileAsync(string sourceFilePath, string targetFilePath, [SDKParam(typeof(SFtpCopyFileOptions))] IScriptObject? options = null)
        {
            await copyFileInternalAsync(sourceFilePath, targetFilePath, options);
        }

        public async Task copyFileAsync(string sourceDirectoryPath, string? sourceFileName, string targetDirectoryPath, string? targetFileName, [SDKParam(typeof(SFtpCopyFileOptions))] IScriptObject? options = null)
        {
            // Example: ("in", "a.txt", "out", null) copies "in/a.txt" to "out".
            await copyFileInternalAsync(CombineUri(sourceDirectoryPath, sourceFileName), CombineUri(targetDirectoryPath, targetFileName), options);
        }

        /// <summary>
        /// Moves a remote file in three steps. It creates the target's parent directory when that
        /// directory is missing, then skips or clears an existing target according to the options,
        /// then renames the source to the target path.
        /// </summary>
        internal async Task moveFileInternalAsync(string sourceFilePath, string targetFilePath, IScriptObject? options = null)
        {
            if (string.IsNullOrWhiteSpace(sourceFilePath))
                throw new ArgumentNullException(nameof(sourceFilePath), "Es wurde kein Server - Quellpfad angegeben");

            if (string.IsNullOrWhiteSpace(targetFilePath))
                throw new ArgumentNullException(nameof(targetFilePath), "Es wurde kein Server - Zielpfad angegeben");

            await EnsureConnectedAsync();

            var relativeSourcePath = GetPath(sourceFilePath);
            var relativeTargetPath = GetPath(targetFilePath);

            var moveOptions = SFtpMoveFileOptions.GetOption(options);

            // The parent directory comes from the unresolved target with its last segment dropped:
            // "out/sub/a.txt" gives "out/sub", and "a.txt" gives an empty string, for which
            // nothing is created.
            var targetPathElements = targetFilePath.Split('/');
            var targetDirectory = string.Join("/", targetPathElements.Take(targetPathElements.Length - 1));
            // Exists is checked on the resolved path, while createDirectoryAsync receives the
            // unresolved one and resolves it itself.
            if (targetDirectory.Length > 0 && !_sftpClient.Exists(GetPath(targetDirectory)))
                await createDirectoryAsync(targetDirectory);

            var allowOverwrite = moveOptions.remoteExistsOption == SFtpRemoteExistsOption.overwrite;

            // With the default options, an existing target ends the move silently and leaves both
            // files as they were. With overwrite, the target is deleted first so the rename finds
            // the name free.
            if (_sftpClient.Exists(relativeTargetPath))
            {
                if (!allowOverwrite)
                    return;

                await _sftpClient.DeleteFileAsync(relativeTargetPath, default);
            }

            // Fetches the source entry and renames it on the server, so no file data passes
            // through this process.
            var fileInfo = await _sftpClient.GetAsync(relativeSourcePath, default);
            fileInfo.MoveTo(relativeTargetPath);
        }

        public async Task moveFileAsync(string sourceFilePath, string targetFilePath, [SDKParam(typeof(SFtpMoveFileOptions))] IScriptObject? options = null)
        {
            await moveFileInternalAsync(sourceFilePath, targetFilePath, options);
        }

        public async Task moveFileAsync(string sourceDirectoryPath, string? sourceFileName, string targetDirectoryPath, string? targetFileName, [SDKParam(typeof(SFtpMoveFileOptions))] IScriptObject? options = null)
        {
            await moveFileInternalAsync(CombineUri(sourceDirectoryPath, sourceFileName), CombineUri(targetDirectoryPath, targetFileName), options);
        }

        /// <summary>
        /// Creates a single directory under the working directory and returns without error when
        /// the path already exists.
        /// </summary>
        public async Task createDirectoryAsync(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentNullException(nameof(directoryPath), "Es wurde kein Server - Verzeichnis angegeben");

            await EnsureConnectedAsync();

            var relativeDirectoryPath = GetPath(directoryPath);

            if (_sftpClient.Exists(relativeDirectoryPath))
                return;

            await _sftpClient.CreateDirectoryAsync(relativeDirectoryPath);
        }

        /// <summary>
        /// Uploads a local file to a remote path. The file is opened read-only while other
        /// processes may still read and write it.
        /// </summary>
        public async Task uploadFileAsync(string localPath, string remotePath, [SDKParam(typeof(SFtpUploadFileOptions))] IScriptObject? options = null)
        {
            if (string.IsNullOrWhiteSpace(localPath))
                throw new ArgumentNullException(nameof(localPath), "Es wurde kein lokaler Dateipfad angegeben");

            if (string.IsNullOrWhiteSpace(remotePath))
                throw new ArgumentNullException(nameof(remotePath), "Es wurde kein Server - Dateipfad angegeben");

            await EnsureConnectedAsync();

            var uploadFileOptions = SFtpUploadFileOptions.GetOption(options);

            var allowOverwrite = uploadFileOptions.remoteExistsOption == SFtpRemoteExistsOption.overwrite;

            var relativeTargetPath = GetPath(remotePath);

            // Captured on the calling thread because the progress callback below runs inside
            // Task.Run and needs this engine to build the JavaScript progress object.
            var scriptEngine = ScriptEngine.Current;

            using (var fileStream = File.Open(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Total size for the progress object. The client reports the bytes uploaded so
                // far, so a 1000-byte file yields values rising toward 1000.
                var fileSize = (ulong)fileStream.Length;

                Action<ulong>? action = null;

                if (uploadFileOptions.progressAction != null)
                {
                    // Wrapping the script function in a typed delegate lets each progress count
                    // call it with the converted SFtpProgressInfo.
                    var internalAction = new Action<IScriptObject>((arg) => uploadFileOptions.progressAction(arg));
                    action = (p) => internalAction(new SFtpProgressInfo(localPath, remotePath, p, fileSize).ToJavaScriptObject(scriptEngine));
                }

                // The blocking upload runs on a worker thread so the awaiting script is not held
                // up. The file stream stays open until the upload finishes because the await sits
                // inside the using block.
                await Task.Run(() => _sftpClient.UploadFile(fileStream, relativeTargetPath, allowOverwrite, action));
            }
        }

        /// <summary>
        /// Joins the remote directory and file name, so ("out", "a.txt") becomes "out/a.txt", and
        /// forwards to the path overload.
        /// </summary>
        public async Task uploadFileAsync(string localPath, string? remoteDirectoryPath, string? remoteFileName, [SDKParam(typeof(SFtpUploadFileOptions))] IScriptObject? options = null)
        {
            await uploadFileAsync(localPath, CombineUri(remoteDirectoryPath, remoteFileName), options);
        }

        /// <summary>
        /// Uploads bytes from a script typed array. The progress object carries an empty local path
        /// because no local file is involved.
        /// </summary>
        public async Task uploadFileBytesAsync(ITypedArray<byte> bytes, string remotePath, [SDKParam(typeof(SFtpUploadFileBytesOptions))] IScriptObject? options = null)
        {
            if (string.IsNullOrWhiteSpace(remotePath))
                throw new ArgumentNullException(nameof(remotePath), "Es wurde kein Server - Dateipfad angegeben");

            await EnsureConnectedAsync();

            var uploadFileOptions = SFtpUploadFileBytesOptions.GetOption(options);

            var allowOverwrite = uploadFileOptions.remoteExistsOption == SFtpRemoteExistsOption.overwrite;

            var relativeTargetPath = GetPath(remotePath);

            // Captured here for the same reason as in uploadFileAsync: the progress callback runs
            // on a worker thread.
            var scriptEngine = ScriptEngine.Current;

            // The typed array's memory is valid only inside the direct-access callback, so its bytes
            // are copied there before the upload reads them on another thread.
            using (var memoryStream = bytes.InvokeWithDirectAccess(ptr =>
            {
                var copy = new MemoryStream();
                CreateUnmanagedMemoryStream(ptr, (long)bytes.Size).CopyTo(copy);
                copy.Position = 0;
                return copy;
            }))
            {
                // Length of the copied buffer, equal to the typed array's size, used as the
                // progress total.
                var fileSize = (ulong)memoryStream.Length;

                Action<ulong>? action = null;

                if (uploadFileOptions.progressAction != null)
                {
                    var internalAction = new Action<IScriptObject>((arg) => uploadFileOptions.progressAction(arg));
                    action = (p) => internalAction(new SFtpProgressInfo(string.Empty, remotePath, p, fileSize).ToJavaScriptObject(scriptEngine));
                }

                // The copied buffer is disposed only after the upload on the worker thread
                // completes.
                await Task.Run(() => _sftpClient.UploadFile(memoryStream, relativeTargetPath, allowOverwrite, action));
            }
        }
        public async Task uploadFileBytesAsync(ITypedArray<byte> bytes, string? remoteDirectoryPath, string? remoteFileName, [SDKParam(typeof(SFtpUploadFileBytesOptions))] IScriptObject? options = null)
        {
            await uploadFileBytesAsync(bytes, CombineUri(remoteDirectoryPath, remoteFileName), options);
        }

        /// <summary>
        /// Removes a remote directory by its path under the working directory; nothing here checks
        /// whether it exists or what it contains.
        /// </summary>
        public async Task deleteDirectoryAsync(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentNullException(nameof(directoryPath), "Es wurde kein Server - Verzeichnis angegeben");

            await EnsureConnectedAsync();

            var relativeDirectoryPath = GetPath(directoryPath);

            await _sftpClient.DeleteDirectoryAsync(relativeDirectoryPath);
        }

        /// <summary>
        /// Deletes one remote file; the client call is left to report a missing file.
        /// </summary>
        public async Task deleteFileAsync(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath), "Es wurde kein Server - Dateipfad angegeben");

            await EnsureConnectedAsync();

            var relativeFilePath = GetPath(filePath);

            await _sftpClient.DeleteFileAsync(relativeFilePath, default);
        }
        /// <summary>
        /// Example: ("in", "a.txt") deletes "in/a.txt".
        /// </summary>
        public async Task deleteFileAsync(string filePath, string? fileName)
        {
            await deleteFileAsync(CombineUri(filePath, fileName));
        }


        /// <summary>
        /// Resolves the path and asks the client whether it exists on the server.
        /// </summary>
        public async Task<bool> fileExistsAsync(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath), "Es wurde kein Server - Dateipfad angegeben");

            await EnsureConnectedAsync();


            var relativeFilePath = GetPath(filePath);

            return await _sftpClient.ExistsAsync(relativeFilePath);
        }

        public async Task<bool> fileExistsAsync(string directoryPath, string? fileName)
        {
            return await fileExistsAsync(CombineUri(directoryPath, fileName));
        }

        /// <summary>
        /// Downloads a remote file to a local path. localExistsOption decides what happens to an
        /// existing local file: overwrite and the default truncate it, resume appends to it, and
        /// skip returns early.
        /// </summary>
        public async Task downloadFileAsync(string remotePath, string localPath, [SDKParam(typeof(SFtpDownloadFileOptions))] IScriptObject? options = null)
        {
            if (string.IsNullOrWhiteSpace(remotePath))
                throw new ArgumentNullException(nameof(remotePath), "Es wurde kein Server - Dateipfad angegeben");

            if (string.IsNullOrWhiteSpace(localPath))
                throw new ArgumentNullException(nameof(localPath), "Es wurde kein lokaler Zielpfad angegeben");

            await EnsureConnectedAsync();

            var relativeSourcePath = GetPath(remotePath);

            var downloadFileOption = SFtpDownloadFileOptions.GetOption(options);

            // Create is the default. Any option other than resume or skip truncates or creates the
            // local file, and so does skip when no local file exists yet.
            var fileMode = FileMode.Create;

            if (downloadFileOption.localExistsOption == SFtpLocalExistsOption.overwrite)
            {
                fileMode = FileMode.Create;
            }
            else if (downloadFileOption.localExistsOption == SFtpLocalExistsOption.resume)
            {
                // Resume opens the local file for appending, and only the remote data past its
                // existing length is downloaded and written after it.
                fileMode = FileMode.Append;
            }
            else if (downloadFileOption.localExistsOption == SFtpLocalExistsOption.skip)
            {
                if (File.Exists(localPath))
                {
                    return;
                }
            }

            var scriptEngine = ScriptEngine.Current;

            // The remote size is read once before the transfer and used as the progress total.
            var fileAttributes = _sftpClient.GetAttributes(relativeSourcePath);
            // FileShare.None keeps other processes from opening the local file while it is being
            // written.
            using (var fileStream = new FileStream(localPath, fileMode, FileAccess.Write, FileShare.None))
            {
                Action<ulong>? action = null;

                if (downloadFileOption.progressAction != null)
                {
                    var internalAction = new Action<IScriptObject>(arg => downloadFileOption.progressAction(arg));
                    action = (p) => internalAction(new SFtpProgressInfo(localPath, remotePath, p, (ulong) fileAttributes.Size).ToJavaScriptObject(scriptEngine));
                }

                await Task.Run(() =>
                {
                    // Modes other than resume hand the whole transfer to the client, which reports
                    // progress as it goes.
                    if (fileMode != FileMode.Append)
                    {
                        _sftpClient.DownloadFile(relativeSourcePath, fileStream, action);
                        return;
                    }
                    using (var remoteStream = _sftpClient.OpenRead(relativeSourcePath))
                    {
                        // Skips the bytes already on disk. With 4000 local bytes of a 10000-byte
                        // file, reading starts at offset 4000 and the remaining 6000 bytes are
                        // appended.
                        remoteStream.Seek(fileStream.Length, SeekOrigin.Begin);
                        remoteStream.CopyTo(fileStream);
                    }
                    // Resume reports progress once, after the copy, with the local file's total
                    // length.
                    action?.Invoke((ulong)fileStream.Length);
                });
            }
        }

        public async Task downloadFileAsync(string? remoteDirectoryPath, string? remoteFileName, string localPath, [SDKParam(typeof(SFtpDownloadFileOptions))] IScriptObject? options = null)
        {
            await downloadFileAsync(CombineUri(remoteDirectoryPath, remoteFileName), localPath, options);
        }


        /// <summary>
        /// Downloads a remote file into memory and returns it to the script as a byte typed array.
        /// </summary>
        public async Task<ITypedArray<byte>> downloadFileBytesAsync(string remotePath, [SDKParam(typeof(SFtpDownloadFileBytesOptions))] IScriptObject? options = null)
        {
            if (string.IsNullOrWhiteSpace(remotePath))
                throw new ArgumentNullException(nameof(remotePath), "Es wurde kein Server - Dateipfad angegeben");

            await EnsureConnectedAsync();

            var relativeSourcePath = GetPath(remotePath);

            var downloadFileBytesOption = SFtpDownloadFileBytesOptions.GetOption(options);

            var scriptEngine = ScriptEngine.Current;

            var fileAttributes = _sftpClient.GetAttributes(relativeSourcePath);
            using (var stream = new MemoryStream())
            {
                Action<ulong>? action = null;

                if (downloadFileBytesOption.progressAction != null)
                {
                    var internalAction = new Action<IScriptObject>(arg => downloadFileBytesOption.progressAction(arg));
                    action = (p) => internalAction(new SFtpProgressInfo(string.Empty, remotePath, p, (ulong)fileAttributes.Size).ToJavaScriptObject(scriptEngine));
                }

                await Task.Run(() => _sftpClient.DownloadFile(relativeSourcePath, stream, action));

                // Converts the buffered download into the typed array returned to the script.
                return stream.ToTypedArray(4096);
            }
        }

        public async Task<ITypedArray<byte>> downloadFileBytesAsync(string? remoteDirectoryPath, string? remoteFileName, [SDKParam(typeof(SFtpDownloadFileOptions))] IScriptObject? options = null)
        {
            return await downloadFileBytesAsync(CombineUri(remoteDirectoryPath, remoteFileName), options);
        }

        /// <summary>
        /// Declared to scripts as returning FileInfo[], while the C# method returns the converted
        /// JavaScript array.
        /// </summary>
        [SDKReturnType(typeof(Task<FileInfo[]>), IsJsType = true)]
        public async Task<object> listFilesAsync(string directoryPath, [SDKParam(typeof(SFtpListFileOptions))] IScriptObject? options = null)
        {
            await EnsureConnectedAsync();

            var relativeDirectoryPath = GetPath(directoryPath);

            var listFileOptions = SFtpListFileOptions.GetOption(options);

            // allDirectories lists every subdirectory recursively; any other option lists only the
            // given directory.
            var items = GetSftpFiles(relativeDirectoryPath, listFileOptions.listOption == SFtpListOption.allDirectories);

            if (items == null)
                return Array.Empty<FileInfo>().ConvertToJsArray();

            Func<IScriptObject, bool>? internalFunc = null;

            if (listFileOptions.filter != null)
                internalFunc = (arg) => listFileOptions.filter(arg);

            var fileInfos = new List<IScriptObject>();

            // Drops the directory entries that GetSftpFiles collects, keeping regular files only.
            foreach (var item in items.Where(i => i.IsRegularFile))
            {
                // Each entry is described relative to the client's current working directory.
                var fileInfo = new FileInfo(item, _sftpClient.WorkingDirectory);
                if (fileInfo is not ISupportConvertToJavaScriptObject obj)
                    continue;

                var jsFileInfo = obj.ToJavaScriptObject();

                // When a filter is set, a file is kept only if the script filter returns true for
                // its JavaScript form.
                if (internalFunc != null)
                {
                    if (!internalFunc(jsFileInfo))
                        continue;
                }

                fileInfos.Add(jsFileInfo);
            }
            return fileInfos.ToArray().ConvertToJsArray();
        }

        /// <summary>
        /// Collects the entries of a directory and descends into subdirectories when recursive is
        /// set. The directories themselves are included alongside the files.
        /// </summary>
        private List<SftpFile> GetSftpFiles(string directoryPath, bool recursive)
        {
            var sftpFiles = new List<SftpFile>();

            var files = _sftpClient.ListDirectory(directoryPath).ToList();

            for (var i = 0; i < files.Count; i++)
            {
                var file = (SftpFile)files[i];
                if (file.IsDirectory)
                {
                    // The "." and ".." entries point at the directory itself and its parent, so
                    // recursing into them would never end.
                    if (file.Name == "." || file.Name == "..")
                        continue;

                    sftpFiles.Add(file);
                    // Recursion uses the entry's full server path rather than a resolved relative
                    // one, so each level is listed by the path the server reported.
                    if (recursive)
                        sftpFiles.AddRange(GetSftpFiles(file.FullName, recursive));
                }
                else
                    sftpFiles.Add(file);
            }

            return sftpFiles;
        }

        /// <summary>
        /// Returns the normalized configured path, such as "/data/in", not the client's server-side
        /// directory.
        /// </summary>
        public string getWorkingDirectory()
        {
            return _workingDirectory;
        }

        /// <summary>
        /// Only opens the connection, so a script can check the host and credentials before doing
        /// any work.
        /// </summary>
        public async Task testAsync()
        {
            await EnsureConnectedAsync();
        }
        #endregion
        /// <summary>
        /// Releases the client and its connection; the provider cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _sftpClient.Dispose();
        }
    }
}
