namespace calvalor.SDK.FTP.Classes.SFtp
{
    /// <summary>
    /// Connection data of an SFTP server (password login), handed to the SFTPProvider constructor.
    /// </summary>
    public class SFTPConnectionSettings
    {
        public string host { get; set; }

        /// <summary>
        /// Left empty, SSH.NET's default port 22 is used.
        /// </summary>
        public int? port { get; set; }

        public string username { get; set; }

        public string password { get; set; }

        /// <summary>
        /// Base folder every script path is resolved below; blank means the login directory.
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// Timeout of each SFTP operation in milliseconds.
        /// </summary>
        public int readTimeout { get; set; } = 30000;
    }
}
