namespace calvalor.SDK.FTP.Classes.Ftp
{
    /// <summary>
    /// Connection data of an FTP/FTPS server, handed to the FTPProvider constructor.
    /// </summary>
    public class FTPConnectionSettings
    {
        public string host { get; set; }

        public int port { get; set; } = 21;

        public string username { get; set; }

        public string password { get; set; }

        /// <summary>
        /// Directory on the server that relative paths resolve against; blank means "/".
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// Timeouts in milliseconds.
        /// </summary>
        public int readTimeout { get; set; } = 15000;

        public int connectTimeout { get; set; } = 15000;

        /// <summary>
        /// true: plain PASV data connections; false: active data connections, FluentFTP picks EPRT or PORT.
        /// </summary>
        public bool passive { get; set; }
    }
}
