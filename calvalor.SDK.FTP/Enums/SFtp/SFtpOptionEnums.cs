namespace calvalor.SDK.FTP.Enums.SFtp
{
    /// <summary>
    /// Which part of a directory tree listFilesAsync returns.
    /// </summary>
    public enum SFtpListOption
    {
        topDirectoryOnly,
        allDirectories
    }

    /// <summary>
    /// Whether an upload, copy or move may replace an existing remote file.
    /// </summary>
    public enum SFtpRemoteExistsOption
    {
        overwrite,
        skip
    }

    /// <summary>
    /// What a download does when the local file exists.
    /// </summary>
    public enum SFtpLocalExistsOption
    {
        overwrite,
        resume,
        skip
    }
}
