// Uploads a text, lists, downloads and removes it on each provider the host set up.
const text = "hello from the 003 example";
const bytes = new Uint8Array([...text].map(c => c.charCodeAt(0)));
if (typeof ftpProvider !== "undefined") {
    ftpProvider.test();
    ftpProvider.uploadFileBytes(bytes, "demo/hello.txt", { progressAction: info => $info("ftp upload " + info.progress + "%") });
    for (const f of ftpProvider.listFiles("demo")) $info("ftp file: " + f.path + " (" + f.size + " bytes)");
    $info("ftp read back: " + String.fromCharCode(...ftpProvider.downloadFileBytes("demo/hello.txt")));
    ftpProvider.deleteDirectory("demo");
}
if (typeof sftpProvider !== "undefined") {
    await sftpProvider.testAsync();
    await sftpProvider.createDirectoryAsync("demo");
    await sftpProvider.uploadFileBytesAsync(bytes, "demo/hello.txt", { progressAction: info => $info("sftp upload " + info.progress + "%") });
    for (const f of await sftpProvider.listFilesAsync("demo")) $info("sftp file: " + f.path + " (" + f.size + " bytes)");
    $info("sftp read back: " + String.fromCharCode(...await sftpProvider.downloadFileBytesAsync("demo/hello.txt")));
    await sftpProvider.deleteFileAsync("demo/hello.txt");
    await sftpProvider.deleteDirectoryAsync("demo");
}
