using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace JalvoLin.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// On Windows this path is rooted, so Path.Combine(folder, Target) returns Target itself
        /// and ignores folder; elsewhere it is a folder name under folder.
        /// </summary>
        private const string Target = @"C:\Ixvivel Preparation Tool";

        /// <summary>
        /// Writes x64.zip beside JalvoLin.dll (no names: no x64.zip), each file entry holding its own name,
        /// then starts the program in a fresh folder with its input closed
        /// </summary>
        /// <param name="entryNames">Entry names; one ending in '/' is a folder</param>
        /// <returns>The folder it ran in and what it printed</returns>
        private static (string Folder, string Output) Run(params string[] entryNames)
        {
            string zipPath = Path.Combine(AppContext.BaseDirectory, "x64.zip");
            // Clears the zip left by an earlier test, so a call with no names really runs without
            // one. xUnit runs the tests of one class one at a time, so the shared path does not
            // clash.
            File.Delete(zipPath);
            if (entryNames.Length > 0)
            {
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zipPath)))
                {
                    foreach (string entryName in entryNames)
                    {
                        zipOutputStream.PutNextEntry(new ZipEntry(entryName));
                        if (!entryName.EndsWith("/"))
                        {
                            // Each file holds its own name, so the assertions can tell which entry
                            // landed where.
                            byte[] bytes = Encoding.UTF8.GetBytes(entryName);
                            zipOutputStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
            string folder = Directory.CreateTempSubdirectory().FullName;
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "JalvoLin.dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                // Any console read in the program sees end of input instead of waiting.
                process.StandardInput.Close();
                // Reads all output before waiting; otherwise a full pipe could block the child
                // while this waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (folder, output);
            }
        }

        [Fact]
        public void ExtractsEveryEntryIntoTheToolFolder()
        {
            (string folder, string output) = Run("x64/", "x64/sub/b.txt", "readme.txt");

            Assert.Equal("x64/sub/b.txt", File.ReadAllText(Path.Combine(folder, Target, "x64", "sub", "b.txt")));
            Assert.Equal("readme.txt", File.ReadAllText(Path.Combine(folder, Target, "readme.txt")));
            Assert.Contains("x64/sub/b.txt copied.", output);
            Assert.Contains("readme.txt copied.", output);
            Assert.EndsWith("Patch applied successfully!" + Environment.NewLine, output);
        }

        [Fact]
        public void SkipsEntriesOutsideTheFolderAndGoesOnPastFailures()
        {
            (string folder, string output) = Run("../outside.txt", "x64/", "x64", "after.txt");

            Assert.Contains("../outside.txt skipped.", output);
            Assert.Empty(Directory.GetFiles(folder, "outside.txt", SearchOption.AllDirectories));
            Assert.Contains("System.UnauthorizedAccessException", output);
            Assert.DoesNotContain("x64 copied.", output);
            Assert.Equal("after.txt", File.ReadAllText(Path.Combine(folder, Target, "after.txt")));
            Assert.EndsWith("Patch failed!" + Environment.NewLine, output);
        }

        [Fact]
        public void DoesNothingWithoutAPatch()
        {
            (string folder, string output) = Run();

            Assert.Equal("", output);
            Assert.False(Directory.Exists(Path.Combine(folder, Target)));
        }
    }
}
