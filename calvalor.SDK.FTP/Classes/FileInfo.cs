/*
 * Holds the path, name, extension, dates and size of one remote file, filled from either an FTP
 * listing item or an SFTP file entry, and hands it to script code. Each constructor sets every
 * field once, and the dates and size have no setter. ToJavaScriptObject wraps the instance through
 * whichever script engine is current when it is called.
 */
using Calvalor.Scripting.SDKCore;
using Calvalor.Scripting.SDKCore.Enums;
using Calvalor.Scripting.SDKCore.Helper;
using Calvalor.Scripting.SDKCore.Interfaces;
using FluentFTP;
using Microsoft.ClearScript.JavaScript;
using Renci.SshNet.Sftp;

namespace calvalor.SDK.FTP.Classes
{
    [SDKClass(null, null, SDKInitializationType.OnStart, SDKAvailability.Always, true, true, null, true, false)]
    public class FileInfo : ISupportConvertToJavaScriptObject
    {

        public string path { get; set; }

        public string fileName { get; set; }

        public string fileNameWithoutExtension { get; set; }

        public string extension { get; set; }

        /// <summary>
        /// Holds the value DateTimeHelper.ToJsDate returns, not a DateTime, while the attribute
        /// describes it to the SDK as a DateTime.
        /// </summary>
        [SDKPropertyType(typeof(DateTime))]
        public object creationDate { get; }

        [SDKPropertyType(typeof(DateTime))]
        public object modificationDate { get; }

        public long size { get; }

        [SDKIgnore]
        public FileInfo(FtpListItem item)
        {
            // Keeps the full remote name, whereas the SFTP constructor makes the path relative to
            // the working directory.
            this.path = item.FullName;
            this.fileName = item.Name;
            // A name such as "report.tar.gz" gives ".gz" here and "report.tar" below.
            this.extension = System.IO.Path.GetExtension(this.fileName);
            this.fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(this.fileName);
            this.creationDate = DateTimeHelper.ToJsDate(item.Created);
            this.modificationDate = DateTimeHelper.ToJsDate(item.Modified);
            this.size = item.Size;
        }

        [SDKIgnore]
        public FileInfo(SftpFile item, string workingDirectory)
        {
            this.path = item.FullName;

            // The comparison is exact and ends at a "/". For workingDirectory "/home/u" and
            // "/home/u/in/a.txt", the path becomes "in/a.txt"; "/home/u2/a.txt" stays as it is.
            var prefix = workingDirectory.TrimEnd('/') + "/";
            if (this.path.StartsWith(prefix, StringComparison.Ordinal))
            {
                this.path = this.path.Substring(prefix.Length);
            }

            this.fileName = item.Name;
            // Path reads only the part after the last separator, so the full name gives the same
            // result as the bare name.
            this.extension = System.IO.Path.GetExtension(item.FullName);
            this.fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(item.FullName);
            // The SFTP entry supplies no creation time here, so every SFTP-built instance carries
            // the converted DateTime.MinValue.
            this.creationDate = DateTimeHelper.ToJsDate(DateTime.MinValue);
            this.modificationDate = DateTimeHelper.ToJsDate(item.Attributes.LastWriteTime);
            this.size = item.Attributes.Size;
        }

        [SDKIgnore]
        public IJavaScriptObject ToJavaScriptObject()
        {
            // The cast returns null for a null or foreign HostData, and the check below then
            // throws InvalidOperationException.
            var context = Microsoft.ClearScript.ScriptEngine.Current.HostData as IScriptEngineJavaScriptObjectConstructor;
            if (context is null)
                throw new InvalidOperationException("Das HostData-Objekt ist nicht vom Typ IScriptEngineJavaScriptObjectConstructor.");

            return context.ConstructJsObject("FileInfo", "FileInfo", this);
        }
    }
}
