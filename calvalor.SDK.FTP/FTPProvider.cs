using calvalor.SDK.FTP.Classes.Ftp;
using Calvalor.Scripting.SDKCore;
using Calvalor.Scripting.SDKCore.Enums;
using Calvalor.Scripting.SDKCore.Interfaces;
using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;
using calvalor.SDK.FTP.Options.Ftp;
using Calvalor.Scripting.SDKCore.Extensions;
using FluentFTP;
using System.Net;
using calvalor.SDK.FTP.Enums.Ftp;
using calvalor.SDK.FTP.Classes;
using FileInfo = calvalor.SDK.FTP.Classes.FileInfo;

namespace calvalor.SDK.FTP
{
    /// <summary>
    /// Stellt eine einfache FTP- bzw. FTPS-Schnittstelle bereit. Über selbige können Dateien und Verzeichnisse auf einem Server angelegt, gelöscht oder verschoben werden.<br />
    /// Der Zugriff erfolgt über die Variable "ftpProvider".<br /><br />
    /// </summary>
    [SDKClass(sdkInitialization: SDKInitializationType.assigned, sdkAvailability: SDKAvailability.FullAvailable, silent: true, includeScriptDisposer: true)]
    public class FTPProvider : IDisposable
    {
        /// <summary>
        /// One client is shared by all calls on this provider and is created in the constructor.
        /// </summary>
        FtpClient _ftpClient;
        /// <summary>
        /// This is the directory every relative path is resolved against. It is never blank after
        /// construction.
        /// </summary>
        string _workingDirectory;

        FTPConnectionSettings _connectionSettings;

        /// <summary>
        /// Erzeugt eine Instanz des FTP-Providers
        /// </summary>
        /// <param name="connectionSettings">Verbindungsdaten zum Zielserver</param>
        public FTPProvider(FTPConnectionSettings connectionSettings)
        {
            this._connectionSettings = connectionSettings;
            var config = new FtpConfig
            {
                ReadTimeout = connectionSettings.readTimeout,
                ConnectTimeout = connectionSettings.connectTimeout,
                DataConnectionType = connectionSettings.passive ? FtpDataConnectionType.PASV : FtpDataConnectionType.AutoActive,
            };

            this._ftpClient = new FtpClient(connectionSettings.host, connectionSettings.port, config);
            this._ftpClient.Credentials = new NetworkCredential(connectionSettings.username, connectionSettings.password);
            this._workingDirectory = connectionSettings.path;
            // A blank configured path falls back to the server root, so EnsureConnected always has
            // a directory to change into.
            if (string.IsNullOrWhiteSpace(_workingDirectory))
            {
                _workingDirectory = "/";
            }
            // A relative path is taken from the root; changed into again on every call, it would
            // otherwise go one level deeper each time.
            else if (!_workingDirectory.StartsWith("/"))
            {
                _workingDirectory = "/" + _workingDirectory;
            }
        }

        /// <summary>
        /// Every public operation calls this first. It connects lazily, so constructing the
        /// provider never touches the network. It re-applies the configured directory on every
        /// call, so relative paths always resolve against connectionSettings.path, even after a
        /// reconnect.
        /// </summary>
        private void EnsureConnected()
        {
            if (!this._ftpClient.IsConnected)
            {
                this._ftpClient.Connect();
            }
            // This runs even when the client was already connected, so the working directory stays
            // fixed on every call. Removing it would let relative paths resolve against whatever
            // directory the server session is in.
            this._ftpClient.SetWorkingDirectory(this._workingDirectory);
        }

        /// <summary>
        /// Joins path pieces with "/" and normalises each piece: outer slashes are trimmed, and
        /// segments that are blank or made only of dots are dropped. For example ("/testfolder/",
        /// "copyfile.txt") gives "testfolder/copyfile.txt", and ("a/../b", "c") gives "a/b/c". A
        /// null array gives an empty string, and blank pieces are skipped.
        /// </summary>
        private string CombineUri(params string[] uris)
        {
            if (uris == null)
                return string.Empty;

            // The leading "/" is always lost here, so a combined path is relative. The server
            // resolves it against the working directory that EnsureConnected sets, not against the
            // server root. An absolute-looking directory argument therefore only reaches the root
            // when the configured path is "/".
            return string.Join("/",
                uris.Where(x => !string.IsNullOrWhiteSpace(x))
                .Select((x, i) =>
                    x == null ? null
                    : string.Join("/", x.Trim('/').Split('/').Select(s => string.IsNullOrWhiteSpace(s.Trim('.')) ? string.Empty : s)
                    .Where(s => !string.IsNullOrWhiteSpace(s)))
                    )
                );
        }


        internal void copyFileInternal(string sourceFilePath, string targetFilePath, IScriptObject options = null)
        {
            if (string.IsNullOrWhiteSpace(sourceFilePath))
            {
                throw new ArgumentNullException(nameof(sourceFilePath), "Es wurde kein Server - Quellpfad angegeben");
            }
            if (string.IsNullOrWhiteSpace(targetFilePath))
            {
                throw new ArgumentNullException(nameof(targetFilePath), "Es wurde kein Server - Zielpfad angegeben");
            }

            EnsureConnected();
            FtpCopyFileOptions copyFileOptions = FtpCopyFileOptions.GetOption(options);
            var remoteExistsOption = (FtpRemoteExists)copyFileOptions.remoteExistsOption;

            // The whole source file is held in memory between the download and the upload. Copy
            // cost therefore grows with file size, and the source is never touched on the server.
            using (var ms = new MemoryStream())
            {
                // DownloadStream reports failure as false rather than throwing. The last server
                // reply is included so the script sees the reason.
                if (!this._ftpClient.DownloadStream(ms, sourceFilePath))
                {
                    throw new Exception($"The download failed with an error transfering, or the source file did not exist:\n{this._ftpClient.LastReply.ErrorMessage}");
                }
                // The fourth argument lets FluentFTP create missing target directories. The
                // remote-exists option decides whether an existing target is overwritten, appended
                // or skipped.
                var transferStatus = this._ftpClient.UploadStream(ms, targetFilePath, remoteExistsOption, true);
                // Only Failed throws. A Skipped result, for example when the target exists and the
                // option says skip, returns to the script without an error.
                if (transferStatus == FtpStatus.Failed)
                {
                    throw new Exception($"The upload failed with an error transfering, or the source file did not exist:\n{this._ftpClient.LastReply.ErrorMessage}");
                }
            }

        }
        /// <summary>
        /// Kopiert eine Datei auf dem Server.
        /// </summary>
        /// <param name="sourceFilePath">Quellpfad der Datei</param>
        /// <param name="targetFilePath">Zielpfad der Datei</param>
        /// <param name="options">Optionen, die für den Kopiervorgang verwendet werden sollen. Siehe {@link FtpCopyFileOptions}</param>
        /// <example>
        /// <code>
        /// //Kopiert eine Datei
        /// ftpProvider.copyFile("/testfolder/copyfile.txt", "/testfolder/newName.txt");
        /// </code>
        /// </example>
        public void copyFile(string sourceFilePath, string targetFilePath, [SDKParam(typeof(FtpCopyFileOptions))] IScriptObject options = null)
        {
            this.copyFileInternal(sourceFilePath, targetFilePath, options);
        }

        /// <summary>
        /// Kopiert eine Datei auf dem Server.
        /// </summary>
        /// <param name="sourceDirectoryPath">Quellverzeichnis der Datei</param>
        /// <param name="sourceFileName">Quell-Dateiname der Datei</param>
        /// <param name="targetDirectoryPath">Zielverzeichnis der Datei</param>
        /// <param name="targetFileName">Ziel-Dateiname der Datei</param>
        /// <param name="options">Optionen, die für den Kopiervorgang verwendet werden sollen. Siehe {@link FtpCopyFileOptions}</param>
        /// <example>
        /// <code>
        /// //Kopiert eine Datei
        /// ftpProvider.copyFile("/testfolder/", "copyfile.txt", "/testfolder/", "newName.txt");
        /// </code>
        /// </example>
        public void copyFile(string sourceDirectoryPath, string sourceFileName, string targetDirectoryPath, string targetFileName, [SDKParam(typeof(FtpCopyFileOptions))] IScriptObject options = null)
        {
            this.copyFileInternal(this.CombineUri(sourceDirectoryPath, sourceFileName), this.CombineUri(targetDirectoryPath, targetFileName), options);
        }

        internal void moveFileInternal(string sourceFilePath, string targetFilePath, IScriptObject options = null)
        {
            if (string.IsNullOrWhiteSpace(sourceFilePath))
            {
                throw new ArgumentNullException(nameof(sourceFilePath), "Es wurde kein Server - Quellpfad angegeben");
            }
            if (string.IsNullOrWhiteSpace(targetFilePath))
            {
                throw new ArgumentNullException(nameof(targetFilePath), "Es wurde kein Server - Zielpfad angegeben");
            }

            EnsureConnected();

            var moveFileOptions = FtpMoveFileOptions.GetOption(options);
            var remoteExistsOption = (FtpRemoteExists)moveFileOptions.remoteExistsOption;

            // MoveFile returns false on failure instead of throwing. The remote-exists option
            // controls what happens when the target path is already taken.
            if (!this._ftpClient.MoveFile(sourceFilePath, targetFilePath, remoteExistsOption))
            {
                throw new Exception($"The move command failed with an unhandled error:\n{this._ftpClient.LastReply.ErrorMessage}");
            }
        }

        /// <summary>
        /// Verschiebt eine Datei auf dem Server.
        /// </summary>
        /// <param name="sourceFilePath">Quellpfad der Datei</param>
        /// <param name="targetFilePath">Zielpfad der Datei</param>
        /// <param name="options">Optionen, die für den Verschiebevorgang verwendet werden sollen. Siehe {@link FtpMoveFileOptions}</param>
        /// <example>
        /// <code>
        /// //Verschiebt eine Datei
        /// ftpProvider.moveFile("/testfolder/copyfile.txt", "/testfolder/newName.txt");
        /// </code>
        /// </example>
        public void moveFile(string sourceFilePath, string targetFilePath, [SDKParam(typeof(FtpMoveFileOptions))] IScriptObject options = null)
        {
            this.moveFileInternal(sourceFilePath, targetFilePath, options);
        }
        /// <summary>
        /// Verschiebt eine Datei auf dem Server.
        /// </summary>
        /// <param name="sourceDirectoryPath">Quellverzeichnis der Datei</param>
        /// <param name="sourceFileName">Quell-Dateiname der Datei</param>
        /// <param name="targetDirectoryPath">Zielverzeichnis der Datei</param>
        /// <param name="targetFileName">Ziel-Dateiname der Datei</param>
        /// <param name="options">Optionen, die für den Verschiebevorgang verwendet werden sollen. Siehe {@link FtpMoveFileOptions}</param>
        /// <example>
        /// <code>
        /// //Verschiebt eine Datei
        /// ftpProvider.moveFile("/testfolder/", "copyfile.txt", "/testfolder/", "newName.txt");
        /// </code>
        /// </example>
        public void moveFile(string sourceDirectoryPath, string sourceFileName, string targetDirectoryPath, string targetFileName, [SDKParam(typeof(FtpMoveFileOptions))] IScriptObject options = null)
        {
            this.moveFileInternal(this.CombineUri(sourceDirectoryPath, sourceFileName), this.CombineUri(targetDirectoryPath, targetFileName), options);
        }

        /// <summary>
        /// Erzeugt ein Verzeichnis auf dem Server
        /// </summary>
        /// <param name="directoryPath">Zu erzeugendes Verzeichnis auf dem Server</param>
        /// <param name="options">Optionen, die für das Erzeugen verwendet werden sollen. Siehe {@link FtpCreateDirectoryOptions}</param>
        /// <example>
        /// <code>
        /// //Erzeugt ein Verzeichnis auf dem Server.
        /// ftpProvider.createDirectory("/alttestfolder");
        /// </code>
        /// </example>
        public bool createDirectory(string directoryPath, [SDKParam(typeof(FtpCreateDirectoryOptions))] IScriptObject options = null)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentNullException(nameof(directoryPath), "Es wurde kein Server - Verzeichnis angegeben");
            }

            this.EnsureConnected();
            FtpCreateDirectoryOptions createDirectoryOptions = FtpCreateDirectoryOptions.GetOption(options);
            // The result is passed straight through. The force flag comes from the script options
            // and is handed unchanged to FluentFTP.
            return this._ftpClient.CreateDirectory(directoryPath, createDirectoryOptions.force);
        }

        /// <summary>
        /// Lädt eine Datei auf den Server hoch.
        /// </summary>
        /// <param name="localPath">Lokaler Quellpfad der Datei (wie auf dem lokalen System verfügbar)</param>
        /// <param name="remotePath">Server - Zielpfad wie gewünscht auf dem Server verfügbar</param>
        /// <param name="options">Optionen, die für das Hochladen verwendet werden sollen. Siehe {@link FtpUploadFileOptions}</param>
        /// <example>
        /// <code>
        /// //Lädt die lokale Datei "employees.txt" auf den Server.
        /// ftpProvider.uploadFile("employees.txt", "/import/newdata/employees.txt", {
        ///    /**
        ///    * Soll das Hochladen auch erfolgen, wenn die Zieldatei bereits vorhanden ist?
        ///    */
        ///    overwriteExisting: true,
        ///    /**
        ///    * Soll nach dem Hochladen verifiziert werden, ob die hochgeladene Datei identisch ist?
        ///    */
        ///    verify: false,
        ///    /**
        ///     * Funktion, welche zur Statusverrechnung des laufenden Übertragung während der Ausführung aufgerufen wird.
        ///     */
        ///    progressAction: (info /*FtpProgress*/) => {
        ///        //Hier den aktuellen Fortschritt/Status der Übertragung verrechnen (zB. In GUI-Wert schreiben, in LogDatei schreiben wegen Logging etc.....)
        ///    }
        /// });
        /// </code>
        /// </example>
        public void uploadFile(string localPath, string remotePath, [SDKParam(typeof(FtpUploadFileOptions))] IScriptObject options = null)
        {
            if (string.IsNullOrWhiteSpace(localPath))
            {
                throw new ArgumentNullException(nameof(localPath), "Es wurde kein lokaler Dateipfad angegeben");
            }
            if (string.IsNullOrWhiteSpace(remotePath))
            {
                throw new ArgumentNullException(nameof(remotePath), "Es wurde kein Server - Dateipfad angegeben");
            }

            this.EnsureConnected();
            FtpUploadFileOptions uploadFileOptions = FtpUploadFileOptions.GetOption(options);
            var remoteExistsOption = (FtpRemoteExists)uploadFileOptions.remoteExistsOption;
            var verifyOption = (FtpVerify)uploadFileOptions.verifyOption;

            // This stays null when the script gave no callback, so FluentFTP does no progress
            // reporting at all.
            Action<FtpProgress> internalProgressAction = null;
            if (uploadFileOptions.progressAction != null)
            {
                Action<IScriptObject> internalAction = (IScriptObject arg) =>
                {
                    uploadFileOptions.progressAction(arg);
                };
                // Each FluentFTP progress report is converted into a script object before the
                // script callback sees it. The callback therefore never receives the raw
                // FtpProgress.
                internalProgressAction = (p) => internalAction(new FtpProgressInfo(p).ToJavaScriptObject());
            }
            // The fourth argument lets FluentFTP create missing remote directories for remotePath.
            // The verify option is passed on unchanged.
            var transferStatus = this._ftpClient.UploadFile(localPath, remotePath, remoteExistsOption, true, verifyOption, progress: internalProgressAction);
            // Only Failed throws. Skipped and Success both return normally, so a script cannot
            // tell from this call whether the file was actually written.
            if (transferStatus == FtpStatus.Failed)
            {
                throw new Exception($"The upload command failed with an error:\n{this._ftpClient.LastReply.ErrorMessage}");
            }
        }

        /// <summary>
        /// Lädt eine Datei auf den Server hoch.
        /// </summary>
        /// <param name="localPath">Lokaler Quellpfad der Datei (wie auf dem lokalen System verfügbar)</param>
        /// <param name="remoteDirectoryPath">Server - Zielverzeichnispath wie gewünscht auf dem Server verfügbar</param>
        /// <param name="remoteFileName">Server - Dateiname wie gewünscht auf dem Server verfügbar</param>
        /// <param name="options">Optionen, die für das Hochladen verwendet werden sollen. Siehe {@link FtpUploadFileOptions}</param>
        /// <example>
        /// <code>
        /// //Lädt die lokale Datei "employees.txt" auf den Server.
        /// ftpProvider.uploadFile("employees.txt", "/import/newdata/, "employees.txt", {
        ///    /**
        ///    * Soll das Hochladen auch erfolgen, wenn die Zieldatei bereits vorhanden ist?
        ///    */
        ///    overwriteExisting: true,
        ///    /**
        ///    * Soll nach dem Hochladen verifiziert werden, ob die hochgeladene Datei identisch ist?
        ///    */
        ///    verify: false,
        ///    /**
        ///     * Funktion, welche zur Statusverrechnung des laufenden Übertragung während der Ausführung aufgerufen wird.
        ///     */
        ///    progressAction: (info /*FtpProgress*/) => {
        ///        //Hier den aktuellen Fortschritt/Status der Übertragung verrechnen (zB. In GUI-Wert schreiben, in LogDatei schreiben wegen Logging etc.....)
        ///    }
        /// });
        /// </code>
        /// </example>
        public void uploadFile(string localPath, string remoteDirectoryPath, string remoteFileName, [SDKParam(typeof(FtpUploadFileOptions))] IScriptObject options = null)
        {
            this.uploadFile(localPath, this.CombineUri(remoteDirectoryPath, remoteFileName), options);
        }

        /// <summary>
        /// Lädt ein uint8-Array (Byte-Array) auf den Server hoch und erstellt daraus eine Server - Datei.
        /// </summary>
        /// <param name="bytes">Lokales ArrayBuffer-Byte-Array</param>
        /// <param name="remotePath">Server - Zielpfad wie gewünscht auf dem Server verfügbar</param>
        /// <param name="options">Optionen, die für das Hochladen verwendet werden sollen. Siehe {@link FtpUploadFileBytesOptions}</param>
        /// <example>
        /// <code>
        /// //Lädt die Bytes der lokalen Datei "employees.txt" auf den Server.
        /// $ftpProvider.uploadFileBytes($file.readToArrayBuffer(), "/import/newdata/employees.txt", {
        /// /**
        /// * Soll das Hochladen auch erfolgen, wenn die Zieldatei bereits vorhanden ist?
        /// */
        /// overwriteExisting: true,
        /// /**
        ///  * Funktion, welche zur Statusverrechnung des laufenden Übertragung während der Ausführung aufgerufen wird.
        /// */
        /// progressAction: (info /*FtpProgress*/) => {
        ///     //Hier den aktuellen Fortschritt/Status der Übertragung verrechnen (zB. In GUI-Wert schreiben, in LogDatei schreiben wegen Logging etc.....)
        ///	  }
        /// });
        /// </code>
        /// </example>
        public unsafe void uploadFileBytes(ITypedArray<byte> bytes, string remotePath, [SDKParam(typeof(FtpUploadFileBytesOptions))] IScriptObject options = null)
        {
            if (string.IsNullOrWhiteSpace(remotePath))
            {
                throw new ArgumentNullException(nameof(remotePath), "Es wurde kein Server - Dateipfad angegeben");
            }

            this.EnsureConnected();
            // The options are read through FtpUploadFileOptions, so the option names shown for
            // uploadFile also apply here.
            FtpUploadFileOptions uploadFileOptions = FtpUploadFileOptions.GetOption(options);
            var remoteExistsOption = (FtpRemoteExists)uploadFileOptions.remoteExistsOption;

            Action<FtpProgress> internalProgressAction = null;
            if (uploadFileOptions.progressAction != null)
            {
                Action<IScriptObject> internalAction = (IScriptObject arg) =>
                {
                    uploadFileOptions.progressAction(arg);
                };
                internalProgressAction = (p) => internalAction(new FtpProgressInfo(p).ToJavaScriptObject());
            }
            //convert javascript arraybufferview in c#-stream
            using (var stream = bytes.InvokeWithDirectAccess(ptr =>
            {
                // The script array's memory is valid only inside this callback, so its bytes are
                // copied here. Its length is the array's byte size, so an empty array uploads an
                // empty file.
                var copy = new MemoryStream();
                new UnmanagedMemoryStream((byte*)ptr.ToPointer(), (long)bytes.Size).CopyTo(copy);
                copy.Position = 0;
                return copy;
            }))
            {
                // As with uploadFile, missing remote directories are created, and only a Failed
                // status is turned into an exception.
                var transferStatus = this._ftpClient.UploadStream(stream, remotePath, remoteExistsOption, true, progress: internalProgressAction);
                if (transferStatus == FtpStatus.Failed)
                {
                    throw new Exception($"The upload command failed with an error:\n{this._ftpClient.LastReply.ErrorMessage}");
                }
            }


        }

        /// <summary>
        /// Lädt ein uint8-Array (Byte-Array) auf den Server hoch und erstellt daraus eine Server - Datei.
        /// </summary>
        /// <param name="bytes">Lokales ArrayBuffer-Byte-Array</param>
        /// <param name="remoteDirectoryPath">Server - Zielverzeichnispath wie gewünscht auf dem Server verfügbar</param>
        /// <param name="remoteFileName">Server - Dateiname wie gewünscht auf dem Server verfügbar</param>
        /// <param name="options">Optionen, die für das Hochladen verwendet werden sollen. Siehe {@link FtpUploadFileOptions}</param>
        /// <example>
        /// <code>
        /// //Lädt die lokale Datei "employees.txt" auf den Server.
        /// ftpProvider.uploadFileBytes($file.readToArrayBuffer(), "/import/newdata/, "employees.txt", {
        /// /**
        /// * Soll das Hochladen auch erfolgen, wenn die Zieldatei bereits vorhanden ist?
        /// */
        /// overwriteExisting: true,
        /// /**
        ///  * Funktion, welche zur Statusverrechnung des laufenden Übertragung während der Ausführung aufgerufen wird.
        /// */
        /// progressAction: (info /*FtpProgress*/) => {
        ///     //Hier den aktuellen Fortschritt/Status der Übertragung verrechnen (zB. In GUI-Wert schreiben, in LogDatei schreiben wegen Logging etc.....)
        ///	  }
        /// });
        /// </code>
        /// </example>
        public void uploadFileBytes(ITypedArray<byte> bytes, string remoteDirectoryPath, string remoteFileName, [SDKParam(typeof(FtpUploadFileBytesOptions))] IScriptObject options = null)
        {
            this.uploadFileBytes(bytes, this.CombineUri(remoteDirectoryPath, remoteFileName), options);
        }

        /// <summary>
        /// Löscht ein Verzeichnes auf dem Server.
        /// </summary>
        /// <param name="directoryPath">Server - Verzeichnis, welches entfernt werden soll (evtl. vorher vorhanden Inhalte werden mitgelöscht)</param>
        /// <example>
        /// <code>
        /// //Löscht ein Verzeichnis auf dem Server inkl. der Inhalte
        /// ftpProvider.deleteDirectory("/new_import/files/alt/2022/");
        /// </code>
        /// </example>
        public void deleteDirectory(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentNullException(nameof(directoryPath), "Es wurde kein Server - Verzeichnis angegeben");
            }

            this.EnsureConnected();
            // FluentFTP's DeleteDirectory also removes the directory's contents.
            this._ftpClient.DeleteDirectory(directoryPath);
        }


        /// <summary>
        /// Löscht eine Datei auf dem Server
        /// </summary>
        /// <param name="filePath">Server - Dateipfad wie gewünscht auf dem Server verfügbar</param>
        /// <example>
        /// <code>
        /// //Entfernt eine Server - Datei
        /// ftpProvider.deleteFile("import/newdata/employees.txt");
        /// </code>
        /// </example>
        public void deleteFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath), "Es wurde kein Server - Dateipfad angegeben");
            }
            this.EnsureConnected();
            // A missing file is not checked for here, so the outcome depends on what the server
            // replies.
            this._ftpClient.DeleteFile(filePath);
        }

        /// <summary>
        /// Löscht eine Datei auf dem Server
        /// </summary>
        /// <param name="filePath">Server - Verzeichnis-Pfad wie gewünscht auf dem Server verfügbar</param>
        /// <param name="fileName">Server - Dateiname wie gewünscht auf dem Server verfügbar</param>
        /// <example>
        /// <code>
        /// //Entfernt eine Server - Datei
        /// ftpProvider.deleteFile("/import/newdata/", "employees.txt");
        /// </code>
        /// </example>
        public void deleteFile(string filePath, string fileName)
        {
            deleteFile(CombineUri(filePath, fileName));
        }

        /// <summary>
        /// Prüft, ob eine Datei auf dem Server vorhanden ist.
        /// </summary>
        /// <param name="filePath">Server - Dateipfad, welche geprüft werden soll wie auf dem Server verfügbar</param>
        /// <return>true/false</return>
        /// <example>
        /// <code>
        /// //Prüft die Existenz einer Datei auf dem Server
        /// ftpProvider.fileExists("import/newdata/employees.txt");
        /// </code>
        /// </example>
        public bool fileExists(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath), "Es wurde kein Server - Dateipfad angegeben");
            }
            this.EnsureConnected();
            // Relative paths are checked against the working directory set just above.
            return this._ftpClient.FileExists(filePath);
        }

        /// <summary>
        /// Prüft, ob eine Datei auf dem Server vorhanden ist.
        /// </summary>
        /// <param name="directoryPath">Server - Verzeichnis-Pfad, welche geprüft werden soll wie auf dem Server verfügbar</param>
        /// <param name="fileName">Server - Dateiname</param>
        /// <return>true/false</return>
        /// <example>
        /// <code>
        /// //Prüft die Existenz einer Datei auf dem Server
        /// ftpProvider.fileExists("import/newdata/, "employees.txt");
        /// </code>
        /// </example>
        public bool fileExists(string directoryPath, string fileName)
        {
            return fileExists(CombineUri(directoryPath, fileName));
        }

        /// <summary>
        /// Lädt eine Datei vom Server herunter.
        /// </summary>
        /// <param name="remotePath">Server - Quellpfad wie auf dem Server verfügbar</param>
        /// <param name="localPath">Lokaler Zielpfad der Datei</param>
        /// <param name="options">Optionen, die für das Herunterladen verwendet werden sollen. Siehe {@link FtpDownloadFileOptions}</param>
        /// <example>
        /// <code>
        /// //Lädt die Datei "employees.txt" vom Server herunter.
        /// ftpProvider.downloadFile("/import/newdata/employees.txt", "employees.txt", {
        ///    /**
        ///     * Soll das Herunterladen auch erfolgen, wenn die Zieldatei lokal bereits vorhanden ist?
        ///    */
        ///     overwriteExisting: true,
        ///     /**
        ///     * Soll nach dem Herunterladen verifiziert werden, ob die heruntergeladene Datei identisch ist?
        ///      */
        ///     verify: false,
        ///     /**
        ///      * Funktion, welche zur Statusverrechnung des laufenden Übertragung während der Ausführung aufgerufen wird.
        ///      */
        ///    progressAction: (info /*FtpProgress*/) => {
        ///        //Hier den aktuellen Fortschritt/Status der Übertragung verrechnen (zB. In GUI-Wert schreiben, in LogDatei schreiben wegen Logging etc.....)
        ///    }
        /// });
        /// </code>
        /// </example>
        public void downloadFile(string remotePath, string localPath, [SDKParam(typeof(FtpDownloadFileOptions))] IScriptObject options = null)
        {
            if (string.IsNullOrWhiteSpace(remotePath))
            {
                throw new ArgumentNullException(nameof(remotePath), "Es wurde kein Server - Dateipfad angegeben");
            }
            if (string.IsNullOrWhiteSpace(localPath))
            {
                throw new ArgumentNullException(nameof(localPath), "Es wurde kein lokaler Zielpfad angegeben");
            }

            EnsureConnected();
            FtpDownloadFileOptions downloadFileOption = FtpDownloadFileOptions.GetOption(options);
            var localExistsOption = (FtpLocalExists)downloadFileOption.localExistsOption;
            var verifyOption = (FtpVerify)downloadFileOption.verifyOption;

            Action<FtpProgress> internalProgressAction = null;
            if (downloadFileOption.progressAction != null)
            {
                Action<IScriptObject> internalAction = (IScriptObject arg) =>
                {
                    downloadFileOption.progressAction(arg);
                };
                internalProgressAction = (p) => internalAction(new FtpProgressInfo(p).ToJavaScriptObject());
            }

            // localExistsOption decides what happens when the local target file is already there.
            // Only a Failed status throws, so a skipped download returns silently.
            var transferStatus = this._ftpClient.DownloadFile(localPath, remotePath, localExistsOption, verifyOption, progress: internalProgressAction);
            if (transferStatus == FtpStatus.Failed)
            {
                throw new Exception($"The download command failed with an unhandled error:\n{this._ftpClient.LastReply.ErrorMessage}");
            }
        }



        /// <summary>
        /// Lädt eine Datei vom Server herunter.
        /// </summary>
        /// <param name="remoteDirectoryPath">Server - Quellverzeichnispath wie auf dem Server verfügbar</param>
        /// <param name="remoteFileName">Server - Dateiname wie auf dem Server verfügbar</param>
        /// <param name="localPath">Lokaler Zielpfad der Datei</param>
        /// <param name="options">Optionen, die für das Herunterladen verwendet werden sollen. Siehe {@link FtpDownloadFileOptions}</param>
        /// <example>
        /// <code>
        /// //Lädt die Datei "employees.txt" vom Server herunter.
        /// ftpProvider.downloadFile("/import/newdata/", "employees.txt", "employees.txt", {
        ///    /**
        ///     * Soll das Herunterladen auch erfolgen, wenn die Zieldatei lokal bereits vorhanden ist?
        ///    */
        ///     overwriteExisting: true,
        ///     /**
        ///     * Soll nach dem Herunterladen verifiziert werden, ob die heruntergeladene Datei identisch ist?
        ///      */
        ///     verify: false,
        ///     /**
        ///      * Funktion, welche zur Statusverrechnung des laufenden Übertragung während der Ausführung aufgerufen wird.
        ///      */
        ///    progressAction: (info /*FtpProgress*/) => {
        ///        //Hier den aktuellen Fortschritt/Status der Übertragung verrechnen (zB. In GUI-Wert schreiben, in LogDatei schreiben wegen Logging etc.....)
        ///    }
        /// });
        /// </code>
        /// </example>
        public void downloadFile(string remoteDirectoryPath, string remoteFileName, string localPath, [SDKParam(typeof(FtpDownloadFileOptions))] IScriptObject options = null)
        {
            this.downloadFile(this.CombineUri(remoteDirectoryPath, remoteFileName), localPath, options);
        }

        /// <summary>
        /// Lädt eine Datei vom Server herunter.
        /// </summary>
        /// <param name="remotePath">Server - Quellpfad wie auf dem Server verfügbar</param>
        /// <param name="options">Optionen, die für das Herunterladen verwendet werden sollen. Siehe {@link FtpDownloadFileBytesOptions}</param>
        /// <return>Dateiinhalt als uint8-Array (ArrayBuffer-Byte-Array)</return>
        /// <example>
        /// <code>
        /// //Lädt die bytes der Datei vom Server herunter
        /// var fileContent = ftpProvider.downloadFileBytes("/import/newdata/employees.txt", {
        ///    /**
        ///     * Funktion, welche zur Statusverrechnung des laufenden Übertragung während der Ausführung aufgerufen wird.
        ///      */
        ///    progressAction: (info /*FtpProgress*/) => {
        ///        //Hier den aktuellen Fortschritt/Status der Übertragung verrechnen (zB. In GUI-Wert schreiben, in LogDatei schreiben wegen Logging etc.....)
        ///    }
        /// });
        /// </code>
        /// </example>
        public ITypedArray<byte> downloadFileBytes(string remotePath, [SDKParam(typeof(FtpDownloadFileBytesOptions))] IScriptObject options = null)
        {
            if (string.IsNullOrWhiteSpace(remotePath))
            {
                throw new ArgumentNullException(nameof(remotePath), "Es wurde kein Server - Dateipfad angegeben");
            }

            EnsureConnected();
            FtpDownloadFileBytesOptions downloadFileBytesOption = FtpDownloadFileBytesOptions.GetOption(options);
            Action<FtpProgress> internalProgressAction = null;
            if (downloadFileBytesOption.progressAction != null)
            {
                Action<IScriptObject> internalAction = (IScriptObject arg) =>
                {
                    downloadFileBytesOption.progressAction(arg);
                };
                internalProgressAction = (p) => internalAction(new FtpProgressInfo(p).ToJavaScriptObject());
            }

            byte[] destBytes;
            // restartPosition and stopPosition let the script fetch only a byte range of the
            // remote file. DownloadBytes reports failure as false, and in that case destBytes is
            // not used.
            var downloadStatus = this._ftpClient.DownloadBytes(out destBytes, remotePath, downloadFileBytesOption.restartPosition, internalProgressAction, downloadFileBytesOption.stopPosition);
            if (!downloadStatus)
            {
                throw new Exception("The move command failed with an unhandled error:\n" + this._ftpClient.LastReply.ErrorMessage);
            }
            // The downloaded bytes are handed back as a script-side Uint8Array.
            return destBytes.ToJsTypedArray();
        }

        /// <summary>
        /// Lädt eine Datei vom Server herunter.
        /// </summary>
        /// <param name="remoteDirectoryPath">Server - Quellverzeichnispath wie auf dem Server verfügbar</param>
        /// <param name="remoteFileName">Server - Dateiname wie auf dem Server verfügbar</param>
        /// <param name="options">Optionen, die für das Herunterladen verwendet werden sollen. Siehe {@link FtpDownloadFileBytesOptions}</param>
        /// <return>Dateiinhalt als uint8-Array (ArrayBuffer-Byte-Array)</return>
        /// <example>
        /// <code>
        /// //Lädt die bytes der Datei vom Server herunter
        /// var fileContent = ftpProvider.downloadFileBytes("/import/newdata, "employees.txt", {
        ///    /**
        ///     * Funktion, welche zur Statusverrechnung des laufenden Übertragung während der Ausführung aufgerufen wird.
        ///      */
        ///    progressAction: (info /*FtpProgress*/) => {
        ///        //Hier den aktuellen Fortschritt/Status der Übertragung verrechnen (zB. In GUI-Wert schreiben, in LogDatei schreiben wegen Logging etc.....)
        ///    }
        /// });
        /// </code>
        /// </example>
        public ITypedArray<byte> downloadFileBytes(string remoteDirectoryPath, string remoteFileName, [SDKParam(typeof(FtpDownloadFileOptions))] IScriptObject options = null)
        {
            return this.downloadFileBytes(this.CombineUri(remoteDirectoryPath, remoteFileName), options);
        }

        /// <summary>
        /// Listet Dateien im angegebenen Verzeichnis auf.
        /// </summary>
        /// <param name="directory">Das Server - Verzeichnispath des gewünschten Verzeichnisses</param>
        /// <param name="options">Optionen, die für das Abrufen der Datei-Liste verwendet werden sollen. Siehe {@link FtpListFileOptions}</param>
        /// <return>Liste der Dateien im angegebenen Verzeichnis. Siehe {@link FileInfo}</return>
        /// <example>
        /// <code>
        /// //Ruft die im angegebenen Verzeichnis vorhandenen Dateien ab.
        /// var files = ftpProvider.listFiles("/testfolder/");
        /// $info("Files: " + files.length);
        /// for(var i=0; i &lt; files.length; i++) {
        ///    var file = files.Item(i);
        ///    $info("---------------");
        ///    $info("name: " + file.name);
        ///    $info("directory: " + file.directory);
        ///    $info("path: " + file.path);
        ///    $info("date: " + file.date.toLocaleString());
        ///    $info("size: " + file.size);
        ///}
        /// </code>
        /// </example>
        [SDKReturnType(typeof(FileInfo[]), IsJsType = true)]
        public object listFiles(string directory, [SDKParam(typeof(FtpListFileOptions))] IScriptObject options = null)
        {
            this.EnsureConnected();
            FtpListFileOptions listFileOptions = FtpListFileOptions.GetOption(options);
            //Function to filter listfiles
            Func<IScriptObject, bool> filterAction = null;
            if (listFileOptions.filter != null)
            {
                // The script filter is called dynamically with each file's script object. A falsy
                // result drops that file from the list.
                filterAction = (arg) => ((dynamic)listFileOptions.filter)(arg);
            }


            FtpListItem[] listItems;
            //Get contents of the directory itself only
            if (listFileOptions.listOption == Enums.Ftp.FtpListOption.topDirectoryOnly)
            {
                listItems = this._ftpClient.GetListing(directory);
            }
            //list all directory contents
            else
            {
                listItems = this._ftpClient.GetListing(directory, FluentFTP.FtpListOption.Recursive);
            }

            // A null listing is turned into an empty script array, so scripts can always read
            // .length.
            if (listItems == null)
            {
                return Array.Empty<FileInfo>().ConvertToJsArray();
            }

            var returnList = new List<IScriptObject>();
            // Only plain files are returned. Directories and links are left out even in a
            // recursive listing.
            foreach (var item in listItems.Where(i => i.Type == FtpObjectType.File))
            {
                var myFileInfo = new FileInfo(item);
                //including filtering
                if (myFileInfo is ISupportConvertToJavaScriptObject myFileInfoConvertToScriptObject)
                {
                    var scriptObject = myFileInfoConvertToScriptObject.ToJavaScriptObject();
                    if (filterAction != null)
                    {
                        // The filter sees the same script object that is returned, so it can test
                        // any property a script can read, such as name, path, date or size.
                        if (!filterAction(scriptObject))
                        {
                            continue;
                        }
                    }
                    returnList.Add(scriptObject);

                }
            }
            // The result is a script array of FileInfo-shaped objects, not a .NET array.
            return returnList.ToArray().ConvertToJsArray();
        }


        /// <summary>
        /// Liefert den eingestellten Ausgangs-Pfad auf dem Server.
        /// </summary>
        /// <return>Ausgangs - Serverpfad.</return>
        public string getWorkingDirectory()
        {
            // This returns the configured path made absolute, or "/" when none was set. It is not
            // queried from the server.
            return this._workingDirectory;
        }

        /// <summary>
        /// Lässt den FTPProvider einen Verbindungsaufbau versuchen.
        /// </summary>
        public void test()
        {
            // This connects and changes into the working directory. A wrong host, bad credentials
            // or a missing path shows up as an exception.
            EnsureConnected();
        }

        public void Dispose()
        {
            // Disposing the client also ends the connection. After that, further calls on this
            // provider should not be relied on.
            _ftpClient?.Dispose();
        }
    }
}
