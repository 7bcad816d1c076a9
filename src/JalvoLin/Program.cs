/*
 * Extracts a zip archive found next to the running executable into a fixed folder on drive C and
 * reports on the console whether every entry was written. Main locates the archive, calls
 * UnZipFiles only when it exists, then waits for console input. UnZipFiles reads entries one at a
 * time and checks each target with IsInsideFolder before creating directories or writing files. An
 * exception on one entry is printed and turns the result false, but extraction goes on with the
 * next entry.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Reflection;

namespace JalvoLin
{
   class Program
    {
        static void Main(string[] args)
        {
            string filepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            filepath = Path.Combine(filepath, "x64.zip");
            // When the archive is absent, nothing is printed and the program ends at once.
            if (File.Exists(filepath))
            {
                if (UnZipFiles(filepath, @"C:\Ixvivel Preparation Tool"))
                    Console.WriteLine(Environment.NewLine + "Patch applied successfully!");
                else
                    Console.WriteLine(Environment.NewLine + "Patch failed!");
                // Holds the console window open until input arrives, so the result message can be
                // read.
                Console.Read();           
            }
        }
        /// <summary>
        /// Extracts the zip file into the output folder
        /// </summary>
        /// <param name="inpZipFile">Input: Zip File</param>
        /// <param name="opFolder">Extracted directory path</param>
        /// <returns>Whether no entry failed</returns>
        private static bool UnZipFiles(string inpZipFile, string opFolder)
        {
            Console.WriteLine(Environment.NewLine);
            Console.WriteLine("---------------------Patch for IXVIVEL Bizfinx Preparation Tool--------------------");
            Console.WriteLine(Environment.NewLine);
            int bufferSize = 4096;
            FileStream fileStream = new FileStream(inpZipFile, FileMode.Open, FileAccess.Read);
            ZipInputStream zipInputStream = new ZipInputStream(fileStream);
            ZipEntry zipEntry = null;
            bool applied = true;

            // The target root is created first so the path checks and writes below have a base to
            // resolve against.
            bool folderExist = Directory.Exists(opFolder);
            if (!folderExist)
            {
                Directory.CreateDirectory(opFolder);
            }
            // GetNextEntry moves the stream to the next entry's data, so Read below returns only
            // that entry's bytes.
            while ((zipEntry = zipInputStream.GetNextEntry()) != null)
            {
                try
                {
                    string entryName = zipEntry.Name.Replace('/', Path.DirectorySeparatorChar);
                    string filepath = opFolder;

                    // Entries whose names resolve outside opFolder are skipped: under C:\A, the
                    // name "../x.dll" resolves to C:\x.dll, which does not start with "C:\A\".
                    if (!IsInsideFolder(opFolder, filepath + Path.DirectorySeparatorChar + entryName))
                    {
                        Console.WriteLine(zipEntry.Name + " skipped.");
                        continue;
                    }

                    if (zipEntry.IsDirectory)
                    {
                        filepath += Path.DirectorySeparatorChar + entryName;
                        bool directoryExist = Directory.Exists(filepath);
                       
                        if (!directoryExist)
                        {
                            Directory.CreateDirectory(filepath);
                            Console.WriteLine("x64 directory created.");
                        }
                      
                    }
                    else if (zipEntry.IsFile)
                    {
                        filepath += Path.DirectorySeparatorChar + entryName;
                        // Parent folders are made here because an archive may list a file without,
                        // or before, its directory entry.
                        if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                        }
                        FileStream fileStreamOut = new FileStream(filepath, FileMode.Create, FileAccess.Write);

                        int bytesRead;
                        byte[] buffer = new byte[bufferSize];
                        do
                        {
                            // Read returns 0 at the end of the current entry; that last pass
                            // writes zero bytes and ends the loop.
                            bytesRead = zipInputStream.Read(buffer, 0, buffer.Length);
                            fileStreamOut.Write(buffer, 0, bytesRead);
                        } while (bytesRead > 0);
                        fileStreamOut.Close();
                        fileStreamOut.Dispose();
                    }
                   
                    
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    applied = false;
                    continue;
                }
                // Only reached for entries that were neither skipped nor failed, since both paths
                // use continue.
                if (zipEntry.IsFile)
                    Console.WriteLine(zipEntry.ToString() + " copied.");
            }
            
            zipInputStream.Close();
            fileStream.Close();
            return applied;
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Trimming and re-adding the separator turns both "C:\A" and "C:\A\" into "C:\A\", so
            // a sibling such as C:\AB\f cannot match by prefix; case is ignored as on Windows
            // paths.
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
