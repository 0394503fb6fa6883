/*
 * Writes and reads zip archives with SharpZipLib. ZipFile walks each given file or folder
 * recursively into one archive, keeping folder paths relative to each item's parent folder.
 * UnZipFile extracts entries below a folder, skips any entry whose resolved path leaves that
 * folder (checked by IsInsideFolder), and logs failures through FileWriteClass. The private
 * Compress overloads write flat archives keyed by file name only and pause between files, and
 * Decompress deletes the archive on failure. Most exceptions end in empty or logging catch blocks,
 * so callers learn of failure only by its effects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using System.Threading;

namespace Belvotra.IxveLin.Update
{
    public class FileCompression
    {

        /// <summary>
        /// 压缩文件到目标文件夹中
        /// </summary>
        /// <param name="fileNames">要压缩的多个文件</param>
        /// <param name="GzipFileName">目标文件</param>
        private static void Compress(string[] fileNames, string GzipFileName)
        {
            // Same as the three-argument overload with no progress callback.
            Compress(fileNames, GzipFileName, null);
        }

        private static void Compress(string[] fileNames, string GzipFileName, Action ProgressAct)
        {
            // 9 is SharpZipLib's highest compression level, which is the slowest.
            int CompressionLevel = 9;
            // Milliseconds to pause after each file is written.
            int SleepTimer=100;
            using (ZipOutputStream s = new ZipOutputStream(File.Create(GzipFileName)))
            {
                try
                {
                    s.SetLevel(CompressionLevel);
                    foreach (string fileName in fileNames)
                    {
                        FileInfo f = new FileInfo(fileName);
                        FileStream fls = null;
                        try
                        {
                            // A file that cannot be opened, for example because it is locked, is
                            // skipped. Progress is still reported so the callback count matches
                            // the number of inputs.
                            fls = f.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        }
                        catch (Exception)
                        {
                            //无法访问，被占用等情况
                            if (ProgressAct != null)
                                ProgressAct();
                            continue;
                        }
                        byte[] buffer = new byte[2048];
                        int size = 2048;
                        // Folder structure is dropped, so the entry name is just the file name.
                        ZipEntry entry = new ZipEntry(Path.GetFileName(f.Name));
                        // Uses the earlier of the creation and write times. A file copied after
                        // editing has a newer creation time, so its write time is used.
                        entry.DateTime = f.CreationTime > f.LastWriteTime ? f.LastWriteTime : f.CreationTime;
                        s.PutNextEntry(entry);
                        while (true)
                        {
                            // size is reused as the request length, so after a short read the
                            // later reads ask for at most that many bytes. The loop ends only when
                            // Read returns 0.
                            size = fls.Read(buffer, 0, size);
                            if (size > 0)
                                s.Write(buffer, 0, size);
                            else
                                break;
                        }
                        fls.Close();
                        // Pauses once per file written. Skipped files do not pause.
                        Thread.Sleep(SleepTimer);
                        if (ProgressAct != null)
                            ProgressAct();
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    // Finish writes the zip central directory. It sits in finally so the archive
                    // is completed even after an error that the empty catch above swallowed.
                    s.Finish();
                    s.Close();
                }
            }
        }


        /// <summary>
        /// 压缩文件到目标文件夹中
        /// </summary>
        /// <param name="fileNames">要压缩的多个文件</param>
        /// <param name="GzipFileName">目标文件</param>
        /// <param name="CompressionLevel">压缩率 1 - 9</param>
        /// <param name="SleepTimer">睡眠时间/millisecond</param>
        private static void Compress(List<FileInfo> fileNames, string GzipFileName, int CompressionLevel, int SleepTimer)
        {
            // Same flat-archive logic as the string-array overload, but the caller chooses the
            // level and pause, and there is no progress callback.
            using (ZipOutputStream s = new ZipOutputStream(File.Create(GzipFileName)))
            {
                try
                {
                    s.SetLevel(CompressionLevel);
                    foreach (FileInfo f in fileNames)
                    {
                        FileStream fls = null;
                        try
                        {
                            fls = f.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        }
                        catch (Exception)
                        {
                            //无法访问，被占用等情况
                            continue;
                        }
                        byte[] buffer = new byte[2048];
                        int size = 2048;

                        ZipEntry entry = new ZipEntry(Path.GetFileName(f.Name));
                        entry.DateTime = f.CreationTime > f.LastWriteTime ? f.LastWriteTime : f.CreationTime;
                        s.PutNextEntry(entry);

                        while (true)
                        {
                            size = fls.Read(buffer, 0, size);
                            if (size > 0)
                                s.Write(buffer, 0, size);
                            else
                                break;
                        }
                        fls.Close();
                        Thread.Sleep(SleepTimer);
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    s.Finish();
                    s.Close();
                }
            }
        }





        /// <summary>
        /// 压缩文件到目标文件夹中
        /// </summary>
        /// <param name="files">需要压缩的文件（夹）</param>
        /// <param name="strZip">目标文件包</param>
        public static void ZipFile(string[] files, string strZip,Action ProgressAct)
        {
            try
            {
                // An empty array returns before File.Create, so no archive file is made.
                if (files.Length < 1)
                    return;

                // One output stream is shared by every recursive call, so all items land in the
                // same archive.
                ZipOutputStream s = new ZipOutputStream(File.Create(strZip));
                s.SetLevel(9); // 压缩质量和压缩速度的平衡点
                foreach (string file in files)
                {
                    // Passes the top-level item as the base path, so entries below a folder keep
                    // its name as their first path part.
                    ZipFile(file, s,file);
                    if (ProgressAct != null)
                        ProgressAct();
                }
                s.Finish();
                s.Close();
            }
            catch { }
        }

        /// <summary>
        /// 递归压缩文件夹的内部方法
        /// </summary>
        /// <param name="strFile"></param>
        /// <param name="s"></param>
        /// <param name="staticPath"></param>
        private static void ZipFile(string strFile, ZipOutputStream s, string staticPath)
        {
            // A failure on one file or folder is swallowed here, so the loop in the public ZipFile
            // moves on to the next item.
            try
            {
                Crc32 crc = new Crc32();
                if (Directory.Exists(strFile))
                {
                    // Returns both files and subfolders. Recursion keeps the same base path so
                    // nested names stay relative to it. An empty folder adds no entry.
                    string[] filenames = Directory.GetFileSystemEntries(strFile);
                    foreach (string file in filenames)// 递归文件夹
                        ZipFile(file, s, staticPath);
                }
                else // 当前是文件
                {
                    System.IO.FileStream fs = File.OpenRead(strFile);
                    // The whole file is read into memory, sized by its length.
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    // Cuts up to the last directory separator of the base path, e.g. base C:\a\pkg
                    // and file C:\a\pkg\b\x.dll give pkg\b\x.dll.
                    string tempfile = strFile.Substring(staticPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    ZipEntry entry = new ZipEntry(tempfile);

                    // The entry is stamped with the time of zipping, not the file's own times.
                    entry.DateTime = DateTime.Now;
                    entry.Size = fs.Length;
                    fs.Close();
                    // The CRC and size are computed from the full buffer and set before
                    // PutNextEntry, so they are stored with the entry.
                    crc.Reset();
                    crc.Update(buffer);
                    entry.Crc = crc.Value;
                    s.PutNextEntry(entry);

                    s.Write(buffer, 0, buffer.Length);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// 解压
        /// </summary>
        /// <param name="GzipFile"></param>
        /// <param name="targetPath"></param>
        private static void Decompress(string GzipFile, string targetPath)
        {
            // Errors here fall to the catch below, which deletes the source archive.
            try
            {
                string targetDir = targetPath;
                if (!Directory.Exists(targetDir))
                    Directory.CreateDirectory(targetDir);

                // A trailing backslash lets entry names be joined directly. For example, C:\out
                // plus a/b.txt gives C:\out\a/b.txt.
                if (!targetDir.EndsWith("\\"))
                    targetDir = targetDir + "\\";

                byte[] data = new byte[2048];
                int size = 2048;
                ZipEntry theEntry = null;
                using (ZipInputStream s = new ZipInputStream(File.OpenRead(GzipFile)))
                {
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        // Skips entries such as ..\x.txt whose full path would resolve outside the
                        // target folder.
                        if (!IsInsideFolder(targetDir, targetDir + theEntry.Name))
                            continue;
                        if (theEntry.IsDirectory)//遇到文件夹不进行解压
                        {
                            if (!Directory.Exists(targetDir + theEntry.Name))
                                Directory.CreateDirectory(targetDir + theEntry.Name);
                        }
                        else
                        {
                            // A non-folder entry with an empty name is skipped.
                            if (theEntry.Name != String.Empty)
                            {
                                // Parent folders may not appear as their own entries, so they are
                                // created before the file.
                                Directory.CreateDirectory(Path.GetDirectoryName(targetDir + theEntry.Name));//文件夹不一定单独列出
                                using (FileStream streamWriter = File.Create(targetDir + theEntry.Name))
                                {
                                    while (true)
                                    {
                                        size = s.Read(data, 0, data.Length);
                                        if (size > 0)
                                        {
                                            streamWriter.Write(data, 0, size);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    streamWriter.Close();
                                }
                            }
                        }
                    }
                    s.Close();
                }
            }
            catch (Exception)
            {
                // Any failure, including an unreadable archive, deletes the archive file.
                File.Delete(GzipFile);
            }
        }

        /// <summary>
        /// 解压
        /// </summary>
        /// <param name="targetFile"></param>
        /// <param name="fileDir"></param>
        public static void UnZipFile(string targetFile, string fileDir)
        {
            try
            {
                // A missing archive returns silently and writes nothing. The path is trimmed
                // before each use.
                if (!File.Exists(targetFile.Trim()))
                    return;
                // The stream is opened outside the inner try, so the inner catch can still close
                // it.
                ZipInputStream s = new ZipInputStream(File.OpenRead(targetFile.Trim()));
                ZipEntry theEntry;

                try
                {

                    // A trailing backslash makes fileDir + entry name a path inside the folder.
                    if (!fileDir.EndsWith("\\"))
                        fileDir += "\\";
                    string entryPath = fileDir;

                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        // Same containment check as in Decompress. Escaping entries are skipped
                        // without logging.
                        if (!IsInsideFolder(fileDir, fileDir + theEntry.Name))
                            continue;
                        if (theEntry.IsDirectory)//遇到文件夹不进行解压
                        {
                            // entryPath is recomputed for each entry, so no value carries over
                            // between iterations.
                            entryPath = fileDir + theEntry.Name;
                            if (!Directory.Exists(entryPath))
                            {
                                Directory.CreateDirectory(entryPath);
                            }
                        }
                        else
                        {
                            string name = theEntry.Name;

                            // Creates the entry's parent folder first, since archives do not have
                            // to list folders before the files in them; a name without a directory
                            // separator ('/' or '\\') gives fileDir itself.
                            entryPath = fileDir + name.Substring(0, name.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) + 1);
                            if (!Directory.Exists(entryPath))
                            {
                                Directory.CreateDirectory(entryPath);
                            }

                            // Full target path of the file, for example fileDir C:\out\ and name
                            // b/x.dll give C:\out\b/x.dll.
                            entryPath = fileDir + name;

                            if (!string.IsNullOrWhiteSpace(entryPath))
                            {
                                // A failed write is logged and extraction continues with the next
                                // entry.
                                try
                                {
                                    FileStream streamWriter = File.Create(entryPath);

                                    int size = 2048;
                                    byte[] data = new byte[size];
                                    while (true)
                                    {
                                        size = s.Read(data, 0, data.Length);
                                        if (size > 0)
                                            streamWriter.Write(data, 0, size);
                                        else
                                            break;
                                    }
                                    streamWriter.Close();
                                }
                                catch (Exception e)
                                {
                                    // Each log record carries the time, the failing path, the
                                    // message and the stack trace.
                                    FileWriteClass.AddError(string.Format("{0}==更新程序== while ==\r\n-->{1}\r\n-->{2}\r\n--->{3}\r\n\r\n)", DateTime.Now, entryPath, e.Message, e.StackTrace));
                                }
                            }
                        }
                    }
                    s.Close();
                }
                catch (Exception exception)
                {
                    // Failure reading the archive itself is logged, the stream is closed and the
                    // archive is deleted.
                    FileWriteClass.AddError(string.Format("{0}==更新程序==\r\n-->{1}\r\n--->{2}\r\n\r\n)", DateTime.Now, exception.Message, exception.StackTrace));
                    s.Close();
                    File.Delete(targetFile);
                }

            }
            catch { }

        }

        /// <summary>
        /// Resolves both paths to absolute form and checks the path starts with the base folder.
        /// The trailing separator stops C:\out from matching C:\outside\x. The comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

    }
}
