using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace AutoBackupProWpf
{
    // The file work of a backup: copy, hard-link against the previous snapshot, or encrypt.
    public static class BackupEngine
    {
        public static readonly byte[] AesMagic = new byte[] { 65, 66, 80, 69 };

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateHardLink(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);

        /// <summary>
        /// Backs the source folders up into a new snapshot folder under destinationRoot. A null
        /// password copies plain, linking files unchanged since the previous snapshot (null for
        /// none); a password encrypts every file anew.
        /// </summary>
        public static BackupJob Run(IList<string> sourcePaths, string destinationRoot, string password, BackupJob previous)
        {
            foreach (var src in sourcePaths)
                if (!Directory.Exists(src)) throw new DirectoryNotFoundException("Source folder not found: " + src);

            var job = new BackupJob { DestinationPath = Path.Combine(destinationRoot, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")) };
            foreach (var src in sourcePaths)
            {
                // A drive root such as C:\ has no folder name, so it is named by its letter.
                var name = Path.GetFileName(src.TrimEnd('\\', '/'));
                if (name.Length == 0) name = src.Substring(0, 1);
                Directory.CreateDirectory(Path.Combine(job.DestinationPath, name));
                foreach (var dir in Directory.GetDirectories(src, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(Path.Combine(job.DestinationPath, name, Relative(src, dir)));

                foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
                {
                    var rel = Path.Combine(name, Relative(src, file));
                    var target = Path.Combine(job.DestinationPath, rel);
                    var old = previous == null ? null : Path.Combine(previous.DestinationPath, rel);
                    var info = new FileInfo(file);
                    job.TotalFiles++;
                    job.SizeBytes += info.Length;

                    if (password != null) Encrypt(file, target, password);
                    else if (old != null && Unchanged(info, old) && CreateHardLink(target, old, IntPtr.Zero)) job.LinkedFiles++;
                    else File.Copy(file, target);
                    File.SetLastWriteTimeUtc(target, info.LastWriteTimeUtc);
                }
            }
            return job;
        }

        private static string Relative(string root, string path) => path.Substring(root.Length).TrimStart('\\', '/');

        private static bool Unchanged(FileInfo source, string previousCopy)
        {
            var old = new FileInfo(previousCopy);
            return old.Exists && old.Length == source.Length && old.LastWriteTimeUtc == source.LastWriteTimeUtc;
        }

        // Writes AesMagic, a random salt and IV, then the AES-256-CBC ciphertext; the key is PBKDF2-SHA256 of the password.
        private static void Encrypt(string source, string target, string password)
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            using (var kdf = new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256))
            using (var aes = Aes.Create())
            {
                aes.Key = kdf.GetBytes(32);
                aes.GenerateIV();
                using (var output = File.Create(target))
                {
                    output.Write(AesMagic, 0, AesMagic.Length);
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    using (var input = File.OpenRead(source))
                        input.CopyTo(crypto);
                }
            }
        }
    }
}
