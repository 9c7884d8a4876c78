/*
 * Holds the option bags for the SFTP provider's list, upload, download, move and copy calls, built
 * the same way as the FTP ones. Property initializers hold the defaults, a constructor reads named
 * properties from a script object with those defaults as fallbacks, and a static GetOption returns
 * a default instance for a null script object. The enums come from Enums.SFtp, and the progress
 * callbacks are described as taking SFtpProgressInfo. No class here has a verify option, and byte
 * downloads take only a progress callback.
 */
using System;
using Calvalor.Scripting.SDKCore.Extensions;
using calvalor.SDK.FTP.Classes.SFtp;

namespace calvalor.SDK.FTP.Options.SFtp
{
    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class SFtpListFileOptions
    {

        /// <summary>
        /// Defaults to topDirectoryOnly when the script leaves listOption out.
        /// </summary>
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.SFtp.SFtpListOption), true)]
        public Enums.SFtp.SFtpListOption listOption { get; set; } = Enums.SFtp.SFtpListOption.topDirectoryOnly;

        /// <summary>
        /// Declared dynamic here, where the FTP list options use object, and it holds whatever
        /// GetScriptObjectProperty returns. The attribute describes it as a function from FileInfo
        /// to bool, and null means no filter.
        /// </summary>
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Func<Classes.FileInfo, bool>), true)]
        public dynamic filter { get; set; } = null;

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpListFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpListFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            // The initializer value is already set when the body runs, so it serves as the
            // fallback.
            this.listOption = scriptObject.GetProperty<Enums.SFtp.SFtpListOption>("listOption", this.listOption);
            this.filter = scriptObject.GetScriptObjectProperty("filter");
        }

        internal static SFtpListFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            // GetOption always returns an instance, and an absent options argument gives the
            // defaults.
            if (scriptObject is null)
                return new SFtpListFileOptions();
            return new SFtpListFileOptions(scriptObject);
        }
    }

    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class SFtpUploadFileOptions
    {
        /// <summary>
        /// Stays null unless the script passes a callback.
        /// </summary>
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Action<SFtpProgressInfo>), true)]
        public dynamic progressAction { get; set; }

        /// <summary>
        /// Overwrite is used whenever the script omits remoteExistsOption.
        /// </summary>
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.SFtp.SFtpRemoteExistsOption), true)]
        public Enums.SFtp.SFtpRemoteExistsOption remoteExistsOption { get; set; } = Enums.SFtp.SFtpRemoteExistsOption.overwrite;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpUploadFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpUploadFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            this.remoteExistsOption = scriptObject.GetProperty<Enums.SFtp.SFtpRemoteExistsOption>("remoteExistsOption", this.remoteExistsOption);
            this.progressAction = scriptObject.GetScriptObjectProperty("progressAction");
        }

        internal static SFtpUploadFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new SFtpUploadFileOptions();
            return new SFtpUploadFileOptions(scriptObject);
        }
    }

    /// <summary>
    /// Has the same fields and defaults as SFtpUploadFileOptions, as a separate type for byte
    /// uploads.
    /// </summary>
    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class SFtpUploadFileBytesOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Action<SFtpProgressInfo>), true)]
        public dynamic progressAction { get; set; }

        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.SFtp.SFtpRemoteExistsOption), true)]
        public Enums.SFtp.SFtpRemoteExistsOption remoteExistsOption { get; set; } = Enums.SFtp.SFtpRemoteExistsOption.overwrite;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpUploadFileBytesOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpUploadFileBytesOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            this.remoteExistsOption = scriptObject.GetProperty<Enums.SFtp.SFtpRemoteExistsOption>("remoteExistsOption", this.remoteExistsOption);
            this.progressAction = scriptObject.GetScriptObjectProperty("progressAction");
        }

        internal static SFtpUploadFileBytesOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new SFtpUploadFileBytesOptions();
            return new SFtpUploadFileBytesOptions(scriptObject);
        }
    }

    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class SFtpDownloadFileOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Action<SFtpProgressInfo>), true)]
        public dynamic? progressAction { get; set; }

        /// <summary>
        /// Applies to the local target file and defaults to overwrite.
        /// </summary>
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.SFtp.SFtpLocalExistsOption), true)]
        public Enums.SFtp.SFtpLocalExistsOption localExistsOption { get; set; } = Enums.SFtp.SFtpLocalExistsOption.overwrite;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpDownloadFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpDownloadFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            this.localExistsOption = scriptObject.GetProperty<Enums.SFtp.SFtpLocalExistsOption>("localExistsOption", this.localExistsOption);
            this.progressAction = scriptObject.GetScriptObjectProperty("progressAction");
        }

        internal static SFtpDownloadFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new SFtpDownloadFileOptions();
            return new SFtpDownloadFileOptions(scriptObject);
        }
    }

    /// <summary>
    /// Holds only the progress callback, with no restart or stop positions unlike the FTP
    /// byte-download options.
    /// </summary>
    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class SFtpDownloadFileBytesOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Action<SFtpProgressInfo>), true)]
        public dynamic? progressAction { get; set; }


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpDownloadFileBytesOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpDownloadFileBytesOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            // Only progressAction is read, and any other property on the script object is ignored.
            this.progressAction = scriptObject.GetScriptObjectProperty("progressAction");
        }

        internal static SFtpDownloadFileBytesOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new SFtpDownloadFileBytesOptions();
            return new SFtpDownloadFileBytesOptions(scriptObject);
        }
    }

    /// <summary>
    /// The move and copy options share one shape: only remoteExistsOption, which defaults to
    /// overwrite.
    /// </summary>
    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class SFtpMoveFileOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.SFtp.SFtpRemoteExistsOption), true)]
        public Enums.SFtp.SFtpRemoteExistsOption remoteExistsOption { get; set; } = Enums.SFtp.SFtpRemoteExistsOption.overwrite;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpMoveFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpMoveFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            // Falls back to the initializer value, so a script object without remoteExistsOption
            // keeps overwrite.
            this.remoteExistsOption = scriptObject.GetProperty<Enums.SFtp.SFtpRemoteExistsOption>("remoteExistsOption", this.remoteExistsOption);
        }

        internal static SFtpMoveFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new SFtpMoveFileOptions();
            return new SFtpMoveFileOptions(scriptObject);
        }
    }

    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class SFtpCopyFileOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.SFtp.SFtpRemoteExistsOption), true)]
        public Enums.SFtp.SFtpRemoteExistsOption remoteExistsOption { get; set; } = Enums.SFtp.SFtpRemoteExistsOption.overwrite;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpCopyFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public SFtpCopyFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            this.remoteExistsOption = scriptObject.GetProperty<Enums.SFtp.SFtpRemoteExistsOption>("remoteExistsOption", this.remoteExistsOption);
        }

        internal static SFtpCopyFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            // As with every GetOption here, null yields a default instance rather than null.
            if (scriptObject is null)
                return new SFtpCopyFileOptions();
            return new SFtpCopyFileOptions(scriptObject);
        }
    }
}
