/*
 * Checks that the FTP SDK's module registration adds exactly seven constructor types to the map
 * that scripts see. A V8 script then builds an SFTP provider and an FTP provider from those types
 * and reads their working directories.
 */
using calvalor.SDK.FTP.Internal.Factory;
using Calvalor.Scripting.SDKCore.Hosting;

namespace calvalor.SDK.FTP.Tests;

public class RegistrationTests
{
    [V8Fact(sftp: true)]
    public void ModuleContext_HoldsTheTypesScriptsConstructWith()
    {
        using var engine = Program.CreateEngine();
        var map = new Dictionary<string, object>();
        // The second dictionary is passed in empty.
        ScriptRunner.HostInvoke(engine, () => SDKFactory.AppendModuleContext(map, new Dictionary<string, object>()));
        // The keys are sorted ordinally so the check does not depend on the dictionary's order.
        // With ordinal sorting, "FTPProvider_Type" comes before "FileInfo_Type" because uppercase
        // 'T' sorts below lowercase 'i'.
        Assert.Equal(["FTPConnectionSettings_Type", "FTPProvider_Type", "FileInfo_Type", "FtpProgressInfo_Type",
            "SFTPConnectionSettings_Type", "SFTPProvider_Type", "SFtpProgressInfo_Type"], map.Keys.Order(StringComparer.Ordinal));

        var result = ScriptRunner.Run(engine, $$"""
            const settings = new SFTPConnectionSettings_Type();
            settings.host = "{{SftpServer.Host}}"; settings.port = {{SftpServer.Port}};
            settings.username = "{{SftpServer.User}}"; settings.password = "{{SftpServer.Password}}"; settings.path = "data";
            const provider = new SFTPProvider_Type(settings);
            await provider.testAsync();
            const ftpSettings = new FTPConnectionSettings_Type();
            ftpSettings.host = "127.0.0.1";
            const ftp = new FTPProvider_Type(ftpSettings);
            return provider.getWorkingDirectory() + " " + ftp.getWorkingDirectory();
            """);
        // The SFTP provider, connected with path "data", reports "/data". The FTP provider is
        // never connected and, with no path set, reports "/".
        Assert.Equal("/data /", result);
    }
}
