using Calvalor.Scripting.SDKCore;
using Calvalor.Scripting.SDKCore.Interfaces;
using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;

namespace calvalor.SDK.FTP.Classes.SFtp
{
    /// <summary>
    /// State of a running SFTP transfer, handed to a script's progressAction.
    /// </summary>
    public class SFtpProgressInfo
    {
        public string localPath { get; }

        public string remotePath { get; }

        public double transferredBytes { get; }

        public double size { get; }

        /// <summary>
        /// Percent done (0 - 100); 100 for an empty file.
        /// </summary>
        public double progress { get; }

        [SDKIgnore]
        public SFtpProgressInfo(string localPath, string remotePath, ulong transferredBytes, ulong size)
        {
            this.localPath = localPath;
            this.remotePath = remotePath;
            this.transferredBytes = transferredBytes;
            this.size = size;
            this.progress = size == 0 ? 100 : transferredBytes * 100.0 / size;
        }

        /// <summary>
        /// Takes the engine explicitly, because SSH.NET reports progress from a worker thread.
        /// </summary>
        [SDKIgnore]
        public IJavaScriptObject ToJavaScriptObject(ScriptEngine scriptEngine)
        {
            var context = scriptEngine.HostData as IScriptEngineJavaScriptObjectConstructor;
            if (context is null)
                throw new InvalidOperationException("Das HostData-Objekt ist nicht vom Typ IScriptEngineJavaScriptObjectConstructor.");

            return context.ConstructJsObject("SFtpProgressInfo", "SFtpProgressInfo", this);
        }
    }
}
