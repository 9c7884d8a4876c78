/*
 * Integration tests for SFTPProvider against a live SFTP server. Each test instance gets its own
 * local temp folder and a uniquely named server folder. InitializeAsync creates that server folder
 * through a separate SSH.NET client, and DisposeAsync deletes it recursively. Providers use the
 * server folder as their base, so provider paths are relative to it, while paths given to _raw
 * must start with _base. The tests cover file jobs, the exists options, blank-argument errors and
 * the same operations driven from a V8 script.
 */
using calvalor.SDK.FTP.Classes.SFtp;
using System.Text.Json;
using Calvalor.Scripting.SDKCore.Hosting;
using Renci.SshNet;

namespace calvalor.SDK.FTP.Tests;

/// <summary>SFTPProvider's C#-side paths against the sshd that test.sh starts.</summary>
public class SftpProviderTests : IAsyncLifetime
{
    readonly string _local = Directory.CreateTempSubdirectory("sftp003-local-").FullName;
    /// <summary>
    /// The first eight hex digits of a "N"-format GUID give a name such as t003-1a2b3c4d. Runs
    /// therefore never share a server folder.
    /// </summary>
    readonly string _base = "t003-" + Guid.NewGuid().ToString("N")[..8];
    // Arranges and inspects the server directly; paths are relative to the login directory, like the provider's.
    readonly SftpClient _raw = new(SftpServer.Host, SftpServer.Port, SftpServer.User, SftpServer.Password);

    /// <summary>
    /// The path setting becomes the provider's base folder. Every test disposes its provider with
    /// using.
    /// </summary>
    public static SFTPProvider Provider(string path) => new(new SFTPConnectionSettings
    {
        host = SftpServer.Host, port = SftpServer.Port, username = SftpServer.User, password = SftpServer.Password, path = path
    });

    /// <summary>
    /// Text is written only when given. Local("c.txt") just names a download target, and
    /// Local("a.txt") without text reuses the file written earlier.
    /// </summary>
    string Local(string name, string text = null)
    {
        var file = Path.Combine(_local, name);
        if (text != null)
            File.WriteAllText(file, text);
        return file;
    }

    public Task InitializeAsync()
    {
        // The connect happens only when a server answers, so setup does not throw on machines
        // without one.
        if (SftpServer.Listening())
        {
            _raw.Connect();
            _raw.CreateDirectory(_base);
        }
        return Task.CompletedTask;
    }

    public Task DisposeAsync()
    {
        // Listings include "." and "..", which are filtered out so the recursion does not revisit
        // the folder or climb to its parent. Contents are deleted before the folder itself is
        // removed.
        void Remove(string dir)
        {
            foreach (var f in _raw.ListDirectory(dir).Where(f => f.Name is not ("." or "..")))
                if (f.IsDirectory) Remove(f.FullName); else f.Delete();
            _raw.DeleteDirectory(dir);
        }
        // When no connection was made, only the local temp folder is cleaned up.
        if (_raw.IsConnected)
            Remove(_base);
        _raw.Dispose();
        Directory.Delete(_local, true);
        return Task.CompletedTask;
    }

    [SftpFact]
    public async Task FileJobs_WithoutOptions_StayBelowBaseFolder()
    {
        using var sftp = Provider(_base);
        await sftp.testAsync();
        // The working directory is "/" plus the base folder, for example "/t003-1a2b3c4d".
        Assert.Equal("/" + _base, sftp.getWorkingDirectory());
        await sftp.createDirectoryAsync("in");
        // Most operations come in two forms, a directory plus a file name, or one combined path.
        // The test uses both forms.
        await sftp.uploadFileAsync(Local("a.txt", "alpha"), "in", "a.txt");
        Assert.True(_raw.Exists($"{_base}/in/a.txt"));
        Assert.True(await sftp.fileExistsAsync("in", "a.txt"));

        await sftp.createDirectoryAsync("out");
        await sftp.copyFileAsync("in/a.txt", "out/b.txt");
        // The four-argument move takes in/a.txt to out/c.txt. The path form of fileExistsAsync
        // then confirms the source is gone.
        await sftp.moveFileAsync("in", "a.txt", "out", "c.txt");
        Assert.False(await sftp.fileExistsAsync("in/a.txt"));
        await sftp.downloadFileAsync("out", "c.txt", Local("c.txt"));
        Assert.Equal("alpha", File.ReadAllText(Local("c.txt")));
        await sftp.downloadFileAsync("out/b.txt", Local("b.txt"));
        Assert.Equal("alpha", File.ReadAllText(Local("b.txt")));

        // ScriptBytes zeroes its memory once the direct-access callback returns. The server
        // holding "bytes" shows the upload copied the data inside the callback.
        await sftp.uploadFileBytesAsync(ScriptBytes.Of("bytes"), "out", "d.bin");
        Assert.Equal("bytes", _raw.ReadAllText($"{_base}/out/d.bin"));
        await sftp.deleteFileAsync("out", "b.txt");
        Assert.False(await sftp.fileExistsAsync("out/b.txt"));
        await sftp.deleteDirectoryAsync("in");
        // fileExistsAsync also returns false for the removed directory, not only for files.
        Assert.False(await sftp.fileExistsAsync("in"));

        // ".." segments are dropped, so a path cannot leave the base folder.
        await sftp.uploadFileAsync(Local("a.txt"), "../../escape.txt");
        // Both ".." segments are dropped, so "../../escape.txt" lands directly under _base. The
        // second check shows nothing was written in the login directory above it.
        Assert.True(_raw.Exists($"{_base}/escape.txt"));
        Assert.False(_raw.Exists("escape.txt"));
        await sftp.moveFileAsync("escape.txt", "top.txt");
        Assert.True(await sftp.fileExistsAsync("top.txt"));
    }

    [SftpFact]
    public async Task RemoteExistsOption_SkipsOrOverwrites()
    {
        using var sftp = Provider(_base);
        // Three files are placed in the base folder: "old" in old.txt, and "new" in src.txt and
        // src2.txt.
        foreach (var (name, text) in new[] { ("old.txt", "old"), ("src.txt", "new"), ("src2.txt", "new") })
            await sftp.uploadFileAsync(Local(name, text), name);
        var skip = new OptionsObject(new() { ["remoteExistsOption"] = "skip" });
        // With skip, moving onto the existing old.txt does nothing: the source stays and the
        // target keeps "old".
        await sftp.moveFileAsync("src.txt", "old.txt", skip);
        Assert.True(_raw.Exists($"{_base}/src.txt"));
        Assert.Equal("old", _raw.ReadAllText($"{_base}/old.txt"));
        // Without overwrite the upload opens the target with "create new", which the server refuses.
        await Assert.ThrowsAnyAsync<Exception>(() => sftp.copyFileAsync("src.txt", "old.txt", skip));
        // The refused copy leaves the target's content unchanged.
        Assert.Equal("old", _raw.ReadAllText($"{_base}/old.txt"));

        await sftp.copyFileAsync("src.txt", "old.txt", new OptionsObject(new() { ["remoteExistsOption"] = "overwrite" }));
        Assert.Equal("new", _raw.ReadAllText($"{_base}/old.txt"));
        // A move without options onto the existing src.txt still completes, and the source
        // src2.txt is gone afterwards.
        await sftp.moveFileAsync("src2.txt", "src.txt");
        Assert.False(_raw.Exists($"{_base}/src2.txt"));
    }

    [SftpFact]
    public async Task LocalExistsOption_SkipsResumesOrOverwrites()
    {
        using var sftp = Provider(_base);
        await sftp.uploadFileAsync(Local("s.txt", "server"), "s.txt");
        var local = Local("l.txt", "serv");
        // With skip, the existing local file keeps its four bytes "serv".
        await sftp.downloadFileAsync("s.txt", local, new OptionsObject(new() { ["localExistsOption"] = "skip" }));
        Assert.Equal("serv", File.ReadAllText(local));
        // Resume fetches only what lies past the local file's length.
        await sftp.downloadFileAsync("s.txt", local, new OptionsObject(new() { ["localExistsOption"] = "resume" }));
        // The local file holds 4 bytes and the server file 6, so resume appends only "er", giving
        // "server".
        Assert.Equal("server", File.ReadAllText(local));
        // Local rewrites the file to "local" first. A resume would have produced "localr", so
        // "server" shows the default download overwrites.
        await sftp.downloadFileAsync("s.txt", Local("l.txt", "local"));
        Assert.Equal("server", File.ReadAllText(local));
    }

    [SftpFact]
    public async Task BlankPaths_ThrowArgumentNullException()
    {
        using var sftp = Provider(_base);
        // ThrowsAsync requires exactly ArgumentNullException. StartsWith is used because .NET
        // appends the parameter name to that exception's message.
        async Task Check(Func<Task> call, string param, string message)
        {
            var e = await Assert.ThrowsAsync<ArgumentNullException>(call);
            Assert.Equal(param, e.ParamName);
            Assert.StartsWith(message, e.Message);
        }
        // The cases cover an empty string, whitespace and null, and each counts as a blank path.
        await Check(() => sftp.uploadFileAsync("", "x.txt"), "localPath", "Es wurde kein lokaler Dateipfad angegeben");
        await Check(() => sftp.downloadFileAsync(" ", Local("x")), "remotePath", "Es wurde kein Server - Dateipfad angegeben");
        await Check(() => sftp.moveFileAsync("a.txt", ""), "targetFilePath", "Es wurde kein Server - Zielpfad angegeben");
        await Check(() => sftp.fileExistsAsync(null), "filePath", "Es wurde kein Server - Dateipfad angegeben");
        await Check(() => sftp.createDirectoryAsync(" "), "directoryPath", "Es wurde kein Server - Verzeichnis angegeben");
    }

    [V8Fact(sftp: true)]
    public void ScriptJob_RunsEveryOperationAsync()
    {
        File.WriteAllText(Local("a.txt"), "alpha");
        using var engine = Program.CreateEngine();
        using var sftp = Provider(_base);
        // The provider is exposed to the script as sftpProvider, and the global LOCAL carries the
        // local temp folder. Results come back as one JSON string, which JsonDocument reads here.
        engine.AddHostObject("sftpProvider", sftp);
        engine.Script.LOCAL = _local;
        var json = (string)ScriptRunner.Run(engine, """
            const progress = [];
            const onProgress = { progressAction: info => progress.push(info.progress) };
            const text = b => String.fromCharCode(...b);
            await sftpProvider.testAsync();
            await sftpProvider.createDirectoryAsync("in");
            await sftpProvider.createDirectoryAsync("in/sub");
            await sftpProvider.uploadFileAsync(LOCAL + "/a.txt", "in/a.txt", onProgress);
            await sftpProvider.uploadFileBytesAsync(new Uint8Array([104, 105]), "in/sub", "b.bin", onProgress);
            const top = (await sftpProvider.listFilesAsync("in")).map(f => f.fileName);
            const all = await sftpProvider.listFilesAsync("in", { listOption: "allDirectories", filter: f => f.extension === ".bin" });
            await sftpProvider.downloadFileAsync("in/a.txt", LOCAL + "/d.txt", onProgress);
            const bytes = text(await sftpProvider.downloadFileBytesAsync("in/sub", "b.bin"));
            await sftpProvider.copyFileAsync("in/a.txt", "in/c.txt");
            await sftpProvider.moveFileAsync("in/c.txt", "out/m.txt");
            await sftpProvider.moveFileAsync("in/a.txt", "out/m.txt", { remoteExistsOption: "skip" });
            const climbed = await sftpProvider.fileExistsAsync("../../in/a.txt");
            await sftpProvider.deleteFileAsync("out/m.txt");
            await sftpProvider.deleteDirectoryAsync("out");
            let error = "";
            try { await sftpProvider.deleteFileAsync(""); } catch (e) { error = e.message; }
            return JSON.stringify({ progress: progress.length, top, all: all.map(f => f.path), bytes, climbed,
                out: await sftpProvider.fileExistsAsync("out"), dir: sftpProvider.getWorkingDirectory(), error });
            """);
        var r = JsonDocument.Parse(json).RootElement;
        // Only that progress callbacks fired is asserted, not how many.
        Assert.NotEqual(0, r.GetProperty("progress").GetInt32());
        // When "in" is listed it holds a.txt and the folder sub, but the top-level listing returns
        // only a.txt.
        Assert.Equal("[\"a.txt\"]", r.GetProperty("top").GetRawText());
        // The recursive listing, filtered to ".bin", returns paths from the login directory that
        // include the base folder, with no leading slash.
        Assert.Equal($"[\"{_base}/in/sub/b.bin\"]", r.GetProperty("all").GetRawText());
        Assert.Equal("alpha", File.ReadAllText(Local("d.txt")));
        // The two bytes uploaded from the Uint8Array come back through downloadFileBytesAsync and
        // fromCharCode as the asserted string.
        Assert.Equal("hi", r.GetProperty("bytes").GetString());
        // Here "../../in/a.txt" resolves to in/a.txt, which still exists because the skip move
        // found out/m.txt already there.
        Assert.True(r.GetProperty("climbed").GetBoolean());
        // The script never created "out". The first move to out/m.txt brought it into being, and
        // after deleting the file and the folder it no longer exists.
        Assert.False(r.GetProperty("out").GetBoolean());
        Assert.Equal("/" + _base, r.GetProperty("dir").GetString());
        // Contains is used because the message caught in the script may hold text around the
        // provider's message.
        Assert.Contains("Es wurde kein Server - Dateipfad angegeben", r.GetProperty("error").GetString());
    }
}
