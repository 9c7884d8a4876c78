using Calvalor.Scripting.SDKCore;
using Calvalor.Scripting.SDKCore.Interfaces;
using FluentFTP;
using Microsoft.ClearScript.JavaScript;

namespace calvalor.SDK.FTP.Classes.Ftp
{
    /// <summary>
    /// State of a running FTP transfer, handed to a script's progressAction.
    /// </summary>
    public class FtpProgressInfo : ISupportConvertToJavaScriptObject
    {
        public string localPath { get; }

        public string remotePath { get; }

        /// <summary>
        /// Percent done (0 - 100), or -1 when FluentFTP cannot tell.
        /// </summary>
        public double progress { get; }

        public long transferredBytes { get; }

        /// <summary>
        /// Bytes per second.
        /// </summary>
        public double transferSpeed { get; }

        [SDKIgnore]
        public FtpProgressInfo(FtpProgress progress)
        {
            this.localPath = progress.LocalPath;
            this.remotePath = progress.RemotePath;
            this.progress = progress.Progress;
            this.transferredBytes = progress.TransferredBytes;
            this.transferSpeed = progress.TransferSpeed;
        }

        [SDKIgnore]
        public IJavaScriptObject ToJavaScriptObject()
        {
            var context = Microsoft.ClearScript.ScriptEngine.Current.HostData as IScriptEngineJavaScriptObjectConstructor;
            if (context is null)
                throw new InvalidOperationException("Das HostData-Objekt ist nicht vom Typ IScriptEngineJavaScriptObjectConstructor.");

            return context.ConstructJsObject("FtpProgressInfo", "FtpProgressInfo", this);
        }
    }
}
