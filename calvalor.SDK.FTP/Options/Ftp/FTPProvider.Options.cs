/*
 * Holds the option bags that scripts pass to the FTP provider's list, upload, download, directory,
 * move and copy calls. Each class keeps its defaults in property initializers. A constructor reads
 * named properties from a script object and falls back to those defaults, and a static GetOption
 * returns a default instance when the script object is null. Callbacks such as filter and
 * progressAction keep whatever GetScriptObjectProperty returns, and their SDKPropertyType
 * attributes only describe the signatures to the SDK.
 */
using Calvalor.Scripting.SDKCore.Extensions;
using calvalor.SDK.FTP.Classes.Ftp;
using Microsoft.ClearScript;

namespace calvalor.SDK.FTP.Options.Ftp
{

    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class FtpListFileOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.Ftp.FtpListOption), true)]
        public Enums.Ftp.FtpListOption listOption { get; set; } = Enums.Ftp.FtpListOption.topDirectoryOnly;

        /// <summary>
        /// Declared as object so it can hold a script function, which the attribute describes as
        /// taking a FileInfo and returning bool. Null means no filter was given.
        /// </summary>
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Func<Classes.FileInfo, bool>), true)]
        public object filter { get; set; } = null;

        /// <summary>
        /// Leaves every property at its initializer value, and GetOption uses it when the script
        /// passes no options object.
        /// </summary>
        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpListFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpListFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            // The initializers have already run when the constructor body starts, so passing
            // this.listOption as the fallback keeps topDirectoryOnly for a script object that has
            // no listOption.
            this.listOption = scriptObject.GetProperty<Enums.Ftp.FtpListOption>("listOption", this.listOption);
            // The filter gets no fallback argument, so the returned value replaces the null
            // initializer as it is.
            this.filter = scriptObject.GetScriptObjectProperty("filter");
        }

        internal static FtpListFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            // A null script object gives the defaults, so callers of GetOption always receive an
            // instance.
            if (scriptObject is null)
                return new FtpListFileOptions();
            return new FtpListFileOptions(scriptObject);
        }
    }

    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class FtpUploadFileOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Action<FtpProgressInfo>), true)]
        public dynamic progressAction { get; set; }

        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.Ftp.FtpRemoteExistsOption), true)]
        public Enums.Ftp.FtpRemoteExistsOption remoteExistsOption { get; set; } = Enums.Ftp.FtpRemoteExistsOption.overwrite;

        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.Ftp.FtpVerifyOption), true)]
        public Enums.Ftp.FtpVerifyOption verifyOption { get; set; } = Enums.Ftp.FtpVerifyOption.none;

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpUploadFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpUploadFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            // Both enums fall back to their initializer values, in the same way as in
            // FtpListFileOptions.
            this.remoteExistsOption = scriptObject.GetProperty<Enums.Ftp.FtpRemoteExistsOption>("remoteExistsOption", this.remoteExistsOption);
            this.verifyOption = scriptObject.GetProperty<Enums.Ftp.FtpVerifyOption>("verifyOption", this.verifyOption);
            this.progressAction = scriptObject.GetScriptObjectProperty("progressAction");
        }

        internal static FtpUploadFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new FtpUploadFileOptions();
            return new FtpUploadFileOptions(scriptObject);
        }
    }

    /// <summary>
    /// Options for uploading byte content, with the same remoteExistsOption and progressAction
    /// handling as FtpUploadFileOptions but no verifyOption.
    /// </summary>
    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class FtpUploadFileBytesOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Action<FtpProgressInfo>), true)]
        public dynamic progressAction { get; set; }

        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.Ftp.FtpRemoteExistsOption), true)]
        public Enums.Ftp.FtpRemoteExistsOption remoteExistsOption { get; set; } = Enums.Ftp.FtpRemoteExistsOption.overwrite;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpUploadFileBytesOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpUploadFileBytesOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            this.remoteExistsOption = scriptObject.GetProperty<Enums.Ftp.FtpRemoteExistsOption>("remoteExistsOption", this.remoteExistsOption);
            this.progressAction = scriptObject.GetScriptObjectProperty("progressAction");
        }

        internal static FtpUploadFileBytesOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new FtpUploadFileBytesOptions();
            return new FtpUploadFileBytesOptions(scriptObject);
        }
    }



    /// <summary>
    /// Options for downloading to a local file. localExistsOption applies to the local target,
    /// defaults to overwrite, and verifyOption defaults to none.
    /// </summary>
    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class FtpDownloadFileOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Action<FtpProgressInfo>), true)]
        public dynamic? progressAction { get; set; }


        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.Ftp.FtpLocalExistsOption), true)]
        public Enums.Ftp.FtpLocalExistsOption localExistsOption { get; set; } = Enums.Ftp.FtpLocalExistsOption.overwrite;

        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.Ftp.FtpVerifyOption), true)]
        public Enums.Ftp.FtpVerifyOption verifyOption { get; set; } = Enums.Ftp.FtpVerifyOption.none;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpDownloadFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpDownloadFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            this.localExistsOption = scriptObject.GetProperty<Enums.Ftp.FtpLocalExistsOption>("localExistsOption", this.localExistsOption);
            this.verifyOption = scriptObject.GetProperty<Enums.Ftp.FtpVerifyOption>("verifyOption", this.verifyOption);
            this.progressAction = scriptObject.GetScriptObjectProperty("progressAction");
        }

        internal static FtpDownloadFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            // Null gives overwrite, no verification and no progress callback.
            if (scriptObject is null)
                return new FtpDownloadFileOptions();
            return new FtpDownloadFileOptions(scriptObject);
        }
    }

    /// <summary>
    /// Options for downloading into bytes. Besides the progress callback they carry two positions
    /// that both start at 0, and the provider that reads them decides what 0 means.
    /// </summary>
    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class FtpDownloadFileBytesOptions
    {
        public long restartPosition { get; set; } = 0;

        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Action<FtpProgressInfo>), true)]
        public dynamic? progressAction { get; set; }

        public long stopPosition { get; set; } = 0;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpDownloadFileBytesOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpDownloadFileBytesOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            // GetLongProperty returns a nullable long, and .Value depends on it falling back to
            // the passed default, because a null result would throw InvalidOperationException. A
            // script value of 100 gives a restartPosition of 100, and a missing one keeps 0.
            this.restartPosition = scriptObject.GetLongProperty("restartPosition", this.restartPosition).Value;
            this.progressAction = scriptObject.GetScriptObjectProperty("progressAction");
            // Read the same way as restartPosition, with 0 as the default.
            this.stopPosition = scriptObject.GetLongProperty("stopPosition", this.stopPosition).Value;
        }

        internal static FtpDownloadFileBytesOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new FtpDownloadFileBytesOptions();
            return new FtpDownloadFileBytesOptions(scriptObject);
        }
    }


    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class FtpCreateDirectoryOptions
    {
        /// <summary>
        /// Defaults to true, so a script object without force still yields true.
        /// </summary>
        public bool force { get; set; } = true;

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpCreateDirectoryOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpCreateDirectoryOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            // Follows the same nullable pattern as the position reads, so .Value throws
            // InvalidOperationException if GetBoolProperty returns null.
            this.force = scriptObject.GetBoolProperty("force", this.force).Value;
        }

        internal static FtpCreateDirectoryOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new FtpCreateDirectoryOptions();
            return new FtpCreateDirectoryOptions(scriptObject);
        }
    }

    /// <summary>
    /// The move and copy options share one shape: only remoteExistsOption, which defaults to
    /// overwrite and is read with the same fallback.
    /// </summary>
    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class FtpMoveFileOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.Ftp.FtpRemoteExistsOption), true)]
        public Enums.Ftp.FtpRemoteExistsOption remoteExistsOption { get; set; } = Enums.Ftp.FtpRemoteExistsOption.overwrite;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpMoveFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpMoveFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            this.remoteExistsOption = scriptObject.GetProperty<Enums.Ftp.FtpRemoteExistsOption>("remoteExistsOption", this.remoteExistsOption);
        }

        internal static FtpMoveFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new FtpMoveFileOptions();
            return new FtpMoveFileOptions(scriptObject);
        }
    }

    [Calvalor.Scripting.SDKCore.SDKInterface(null, Inline = true)]
    public class FtpCopyFileOptions
    {
        [Calvalor.Scripting.SDKCore.SDKPropertyType(typeof(Enums.Ftp.FtpRemoteExistsOption), true)]
        public Enums.Ftp.FtpRemoteExistsOption remoteExistsOption { get; set; } = Enums.Ftp.FtpRemoteExistsOption.overwrite;


        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpCopyFileOptions()
        {
            
        }

        [Calvalor.Scripting.SDKCore.SDKIgnore]
        public FtpCopyFileOptions(Microsoft.ClearScript.IScriptObject scriptObject)
        {
            this.remoteExistsOption = scriptObject.GetProperty<Enums.Ftp.FtpRemoteExistsOption>("remoteExistsOption", this.remoteExistsOption);
        }

        /// <summary>
        /// As with every GetOption in this file, a null script object yields a default instance.
        /// </summary>
        internal static FtpCopyFileOptions GetOption(Microsoft.ClearScript.IScriptObject? scriptObject)
        {
            if (scriptObject is null)
                return new FtpCopyFileOptions();
            return new FtpCopyFileOptions(scriptObject);
        }
    }
}
