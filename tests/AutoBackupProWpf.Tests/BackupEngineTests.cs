/*
 * xUnit tests that call BackupEngine.Run on real folders under a fresh temp directory. They check
 * that the copied trees and their timestamps match, that encrypted output decrypts with the
 * password, and that a missing source fails before anything is written. xUnit builds a new
 * instance for each test, so each test gets its own root, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AutoBackupProWpf;
using Xunit;

public class BackupEngineTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "backup-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose() => Directory.Delete(root, true);

    private string Write(string relative, string text)
    {
        var path = Path.Combine(root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void BacksUpEachSourceTreeIntoOneNewSnapshot()
    {
        Write("Docs/a.txt", "alpha");
        var nested = Write("Docs/sub/deep/b.txt", "bravo!");
        // A fixed past timestamp shows that the copy takes the source's write time rather than the
        // copy time.
        File.SetLastWriteTimeUtc(nested, new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc));
        Write("Photos/c.jpg", "charlie");
        // An empty folder checks that directories are recreated even when they contain no files.
        Directory.CreateDirectory(Path.Combine(root, "Photos", "empty"));
        var dest = Path.Combine(root, "dest");

        var job = BackupEngine.Run(new[] { Path.Combine(root, "Docs"), Path.Combine(root, "Photos") }, dest, null, null);

        Assert.Equal(dest, Path.GetDirectoryName(job.DestinationPath));
        // Both sources land inside one timestamped snapshot folder.
        Assert.Single(Directory.GetDirectories(dest));
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(job.DestinationPath, "Docs", "a.txt")));
        var copy = Path.Combine(job.DestinationPath, "Docs", "sub", "deep", "b.txt");
        Assert.Equal("bravo!", File.ReadAllText(copy));
        Assert.Equal(File.GetLastWriteTimeUtc(nested), File.GetLastWriteTimeUtc(copy));
        Assert.Equal("charlie", File.ReadAllText(Path.Combine(job.DestinationPath, "Photos", "c.jpg")));
        Assert.True(Directory.Exists(Path.Combine(job.DestinationPath, "Photos", "empty")));
        Assert.Equal(3, job.TotalFiles);
        // The UTF-8 lengths of "alpha", "bravo!" and "charlie".
        Assert.Equal(5 + 6 + 7, job.SizeBytes);
        Assert.Equal(0, job.LinkedFiles);
    }

    [Fact]
    public void EncryptsEveryFileSoThePasswordDecryptsIt()
    {
        Write("Secret/plan.txt", "the plain text of the plan");
        Write("Secret/inner/note.txt", "a second note");
        var job = BackupEngine.Run(new[] { Path.Combine(root, "Secret") }, Path.Combine(root, "dest"), "pa55word", null);

        foreach (var name in new[] { "plan.txt", Path.Combine("inner", "note.txt") })
        {
            var data = File.ReadAllBytes(Path.Combine(job.DestinationPath, "Secret", name));
            var plain = File.ReadAllText(Path.Combine(root, "Secret", name));
            // The layout is magic in bytes 0 to 4, salt in 4 to 20, IV in 20 to 36 and ciphertext
            // after that, as sliced below.
            Assert.Equal(BackupEngine.AesMagic, data.Take(4));
            Assert.DoesNotContain(plain, Encoding.UTF8.GetString(data));

            using var aes = Aes.Create();
            // This re-derives the 32-byte key with the same PBKDF2 settings, using the salt stored
            // in the file.
            aes.Key = Rfc2898DeriveBytes.Pbkdf2("pa55word", data[4..20], 100000, HashAlgorithmName.SHA256, 32);
            Assert.Equal(plain, Encoding.UTF8.GetString(aes.DecryptCbc(data[36..], data[20..36])));
        }
        Assert.Equal(2, job.TotalFiles);
    }

    [Fact]
    public void MissingSourceFolderFailsBeforeAnythingIsWritten()
    {
        Write("Docs/a.txt", "alpha");
        var dest = Path.Combine(root, "dest");

        var error = Assert.Throws<DirectoryNotFoundException>(() =>
            BackupEngine.Run(new[] { Path.Combine(root, "Docs"), Path.Combine(root, "Gone") }, dest, null, null));

        Assert.Contains("Gone", error.Message);
        // Every source is checked before the snapshot folder is created, so the destination stays
        // absent.
        Assert.False(Directory.Exists(dest));
    }
}
