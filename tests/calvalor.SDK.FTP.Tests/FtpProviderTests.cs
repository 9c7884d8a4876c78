/*
 * Runs the FTP provider against a real FTP server from a shared fixture whose root folder is on
 * disk, so tests can check uploads and deletions by reading files directly. Each test instance
 * gets its own temporary local folder, removed in Dispose. The tests cover calls with no options
 * or an OptionsObject, a configured base path, the remote and local exists options, and argument
 * checks on blank paths. A final test drives a script engine that calls every operation with
 * script-side option objects and progress callbacks.
 */
using System.Text.Json;
using calvalor.SDK.FTP.Classes.Ftp;
using Calvalor.Scripting.SDKCore.Hosting;

namespace calvalor.SDK.FTP.Tests;

/// <summary>FTPProvider's C#-side paths (options null or a plain options object) against a real FTP server.</summary>
public class FtpProviderTests(FtpServerFixture server) : IClassFixture<FtpServerFixture>, IDisposable
{
    readonly string _local = Directory.CreateTempSubdirectory("ftp003-local-").FullName;

    public void Dispose() => Directory.Delete(_local, true);

    /// <summary>
    /// Logs in anonymously to the fixture's port; path, when given, sets the base folder for
    /// relative paths.
    /// </summary>
    FTPProvider Provider(string path = null) => new(new FTPConnectionSettings
    {
        host = "127.0.0.1", port = server.Port, username = "anonymous", password = "test@example.org", path = path
    });

    /// <summary>
    /// Writes the file only when text is given; otherwise it just returns the path, for reuse or as
    /// a download target.
    /// </summary>
    string Local(string name, string text = null)
    {
        var file = Path.Combine(_local, name);
        if (text != null)
            File.WriteAllText(file, text);
        return file;
    }

    /// <summary>
    /// Maps a server path onto the fixture's root folder on disk.
    /// </summary>
    string Remote(string path) => Path.Combine(server.Root, path);

    [Fact]
    public void FileJobs_WithoutOptions()
    {
        using var ftp = Provider();
        ftp.test();
        Assert.Equal("/", ftp.getWorkingDirectory());
        Assert.True(ftp.createDirectory("jobs/in"));
        // Upload targets are given as a folder and a file name here and as one combined path
        // elsewhere; "jobs/in" was created just before.
        ftp.uploadFile(Local("a.txt", "alpha"), "jobs/in", "a.txt");
        Assert.Equal("alpha", File.ReadAllText(Remote("jobs/in/a.txt")));
        Assert.True(ftp.fileExists("jobs/in/a.txt"));
        Assert.False(ftp.fileExists("jobs/in", "none.txt"));

        // jobs/out is never created by the test, so copying into it must create the target folder.
        ftp.copyFile("jobs/in/a.txt", "jobs/out/b.txt");
        ftp.moveFile("jobs/in", "a.txt", "jobs/out", "c.txt");
        Assert.False(File.Exists(Remote("jobs/in/a.txt")));
        ftp.downloadFile("jobs/out", "c.txt", Local("c.txt"));
        Assert.Equal("alpha", File.ReadAllText(Local("c.txt")));
        Assert.Equal("alpha", File.ReadAllText(Remote("jobs/out/b.txt")));

        ftp.deleteFile("jobs/out", "b.txt");
        Assert.False(File.Exists(Remote("jobs/out/b.txt")));
        ftp.uploadFileBytes(ScriptBytes.Of("bytes"), "jobs/in", "b.bin");
        Assert.Equal("bytes", File.ReadAllText(Remote("jobs/in/b.bin")));
        // Deleting "jobs" must remove the folder together with the files still in it.
        ftp.deleteDirectory("jobs");
        Assert.False(Directory.Exists(Remote("jobs")));
    }

    [Fact]
    public void RelativePaths_ResolveAgainstConfiguredPath()
    {
        Directory.CreateDirectory(Remote("base"));
        File.WriteAllText(Remote("base/x.txt"), "x");
        using var ftp = Provider("base");
        // With base path "base", the working directory is "/base" and relative names resolve
        // inside it; an absent base folder makes test() throw.
        Assert.Equal("/base", ftp.getWorkingDirectory());
        Assert.True(ftp.fileExists("x.txt"));
        ftp.uploadFile(Local("y.txt", "y"), "y.txt");
        Assert.True(File.Exists(Remote("base/y.txt")));
        Assert.ThrowsAny<Exception>(() => Provider("missing").test());
    }

    [Theory]
    [InlineData("skip", "old")]
    [InlineData("overwrite", "new")]
    public void RemoteExistsOption_SkipsOrOverwrites(string option, string expected)
    {
        using var ftp = Provider();
        var dir = "exists-" + option;
        // Seeds up, copy and move targets with "old" and the source with "new"; Local without text
        // reuses a file written just before.
        ftp.uploadFile(Local("old.txt", "old"), dir + "/up.txt");
        ftp.uploadFile(Local("old.txt"), dir + "/copy.txt");
        ftp.uploadFile(Local("old.txt"), dir + "/move.txt");
        ftp.uploadFile(Local("new.txt", "new"), dir + "/src.txt");
        // "skip" must leave every target at "old" and the source in place; "overwrite" replaces
        // the targets with "new" and the move removes the source.
        var options = new OptionsObject(new() { ["remoteExistsOption"] = option });
        ftp.uploadFile(Local("new.txt"), dir + "/up.txt", options);
        ftp.copyFile(dir + "/src.txt", dir + "/copy.txt", options);
        // FluentFTP's MoveFile answers a skipped move with false, which the provider reports as a failure.
        if (option == "skip")
            Assert.Throws<Exception>(() => ftp.moveFile(dir + "/src.txt", dir + "/move.txt", options));
        else
            ftp.moveFile(dir + "/src.txt", dir + "/move.txt", options);
        Assert.Equal(option == "skip", File.Exists(Remote(dir + "/src.txt")));
        foreach (var name in new[] { "up.txt", "copy.txt", "move.txt" })
            Assert.Equal(expected, File.ReadAllText(Remote(dir + "/" + name)));
    }

    [Fact]
    public void LocalExistsSkip_KeepsLocalFile()
    {
        using var ftp = Provider();
        File.WriteAllText(Remote("dl.txt"), "server");
        // With "skip" the existing local text stays; the later call without options overwrites it
        // with the server's copy.
        ftp.downloadFile("dl.txt", Local("dl.txt", "local"), new OptionsObject(new() { ["localExistsOption"] = "skip" }));
        Assert.Equal("local", File.ReadAllText(Local("dl.txt")));
        ftp.downloadFile("dl.txt", Local("dl.txt"));
        Assert.Equal("server", File.ReadAllText(Local("dl.txt")));
    }

    [Fact]
    public void BlankPaths_ThrowArgumentNullException()
    {
        using var ftp = Provider();
        // Checks the parameter name and the start of the message of the ArgumentNullException each
        // call throws.
        void Check(Action call, string param, string message)
        {
            var e = Assert.Throws<ArgumentNullException>(call);
            Assert.Equal(param, e.ParamName);
            Assert.StartsWith(message, e.Message);
        }
        Check(() => ftp.uploadFile(" ", "x.txt"), "localPath", "Es wurde kein lokaler Dateipfad angegeben");
        Check(() => ftp.downloadFile("", Local("x")), "remotePath", "Es wurde kein Server - Dateipfad angegeben");
        Check(() => ftp.copyFile("a.txt", null), "targetFilePath", "Es wurde kein Server - Zielpfad angegeben");
        Check(() => ftp.moveFile(" ", "b.txt"), "sourceFilePath", "Es wurde kein Server - Quellpfad angegeben");
        Check(() => ftp.deleteDirectory(""), "directoryPath", "Es wurde kein Server - Verzeichnis angegeben");
    }

    [V8Fact]
    public void ScriptJob_RunsEveryOperation()
    {
        File.WriteAllText(Local("a.txt"), "alpha");
        using var engine = Program.CreateEngine();
        using var ftp = Provider();
        engine.AddHostObject("ftpProvider", ftp);
        // LOCAL gives the script the local temp folder.
        engine.Script.LOCAL = _local;
        // listFiles without options lists only the top level (a.txt, not sub), while
        // allDirectories with a filter finds b.bin in sub. The skip upload keeps "hi". Range 1 to
        // 3 of "alpha" yields "lp", the bytes at positions 1 and 2.
        var json = (string)ScriptRunner.Run(engine, """
            const progress = [];
            const onProgress = { progressAction: info => progress.push(info.progress) };
            const text = b => String.fromCharCode(...b);
            ftpProvider.test();
            ftpProvider.uploadFile(LOCAL + "/a.txt", "s/in/a.txt", onProgress);
            ftpProvider.uploadFileBytes(new Uint8Array([104, 105]), "s/in/sub", "b.bin", onProgress);
            ftpProvider.uploadFileBytes(new Uint8Array([1]), "s/in/sub/b.bin", { remoteExistsOption: "skip" });
            const top = ftpProvider.listFiles("s/in").map(f => f.fileName);
            const all = ftpProvider.listFiles("s/in", { listOption: "allDirectories", filter: f => f.extension === ".bin" });
            ftpProvider.downloadFile("s/in/a.txt", LOCAL + "/d.txt");
            const bytes = text(ftpProvider.downloadFileBytes("s/in/sub/b.bin"));
            const range = text(ftpProvider.downloadFileBytes("s/in", "a.txt", { restartPosition: 1, stopPosition: 3 }));
            ftpProvider.copyFile("s/in/a.txt", "s/out/c.txt");
            ftpProvider.moveFile("s/out/c.txt", "s/out/m.txt");
            const created = ftpProvider.createDirectory("s/new");
            ftpProvider.deleteDirectory("s/new");
            ftpProvider.deleteFile("s/in/a.txt");
            let error = "";
            try { ftpProvider.deleteFile(" "); } catch (e) { error = e.message; }
            return JSON.stringify({ progress: progress.length, top, all: all.map(f => f.fileName), bytes, range, created,
                moved: ftpProvider.fileExists("s/out/m.txt"), gone: ftpProvider.fileExists("s/in/a.txt"), dir: ftpProvider.getWorkingDirectory(), error });
            """);
        var r = JsonDocument.Parse(json).RootElement;
        Assert.NotEqual(0, r.GetProperty("progress").GetInt32());
        Assert.Equal("[\"a.txt\"]", r.GetProperty("top").GetRawText());
        Assert.Equal("[\"b.bin\"]", r.GetProperty("all").GetRawText());
        Assert.Equal("alpha", File.ReadAllText(Local("d.txt")));
        Assert.Equal("hi", r.GetProperty("bytes").GetString());
        Assert.Equal("lp", r.GetProperty("range").GetString());
        Assert.True(r.GetProperty("created").GetBoolean());
        Assert.True(r.GetProperty("moved").GetBoolean());
        Assert.False(r.GetProperty("gone").GetBoolean());
        // Working in subfolders leaves the working directory at "/".
        Assert.Equal("/", r.GetProperty("dir").GetString());
        // The argument error thrown in C# reaches the script as an error whose message contains
        // the German text.
        Assert.Contains("Es wurde kein Server - Dateipfad angegeben", r.GetProperty("error").GetString());
        Assert.False(Directory.Exists(Remote("s/new")));
    }
}
