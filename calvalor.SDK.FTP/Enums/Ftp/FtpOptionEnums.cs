namespace calvalor.SDK.FTP.Enums.Ftp
{
    /// <summary>
    /// Which part of a directory tree listFiles returns.
    /// </summary>
    public enum FtpListOption
    {
        topDirectoryOnly,
        allDirectories
    }

    /// <summary>
    /// What an upload, copy or move does when the remote file exists. The values are FluentFTP's FtpRemoteExists.
    /// </summary>
    public enum FtpRemoteExistsOption
    {
        noCheck = (int)FluentFTP.FtpRemoteExists.NoCheck,
        skip = (int)FluentFTP.FtpRemoteExists.Skip,
        overwrite = (int)FluentFTP.FtpRemoteExists.Overwrite,
        resume = (int)FluentFTP.FtpRemoteExists.Resume,
        addToEnd = (int)FluentFTP.FtpRemoteExists.AddToEnd
    }

    /// <summary>
    /// What a download does when the local file exists. The values are FluentFTP's FtpLocalExists.
    /// </summary>
    public enum FtpLocalExistsOption
    {
        overwrite = (int)FluentFTP.FtpLocalExists.Overwrite,
        skip = (int)FluentFTP.FtpLocalExists.Skip,
        resume = (int)FluentFTP.FtpLocalExists.Resume
    }

    /// <summary>
    /// How a transfer is verified. The values are FluentFTP's FtpVerify flags.
    /// </summary>
    [Flags]
    public enum FtpVerifyOption
    {
        none = (int)FluentFTP.FtpVerify.None,
        retry = (int)FluentFTP.FtpVerify.Retry,
        delete = (int)FluentFTP.FtpVerify.Delete,
        @throw = (int)FluentFTP.FtpVerify.Throw
    }
}
