/*
 * Packs every file under a folder into one archive file and unpacks it again, and separately
 * inverts every byte of a file. Zip calls the recursive Scan to build a text index of "relative
 * path,length" entries joined by '|'. It writes a 10-byte ASCII length header, the Base64 of that
 * index, and then the raw bytes of each file in index order. UnZip reads the header and index back
 * and copies exactly each listed length from the stream, so the index order and the data order
 * must match. Failures are reported through the shared static Error string.
 */
using System;
using System.IO;

namespace ZenbeRo
{
    public class HexFile
    {
        /// <summary>
        /// Shared by Zip and UnZip, which clear it at the start of each call and set it on failure;
        /// XorFile never touches it and writes to the console instead.
        /// </summary>
        public static string Error;

        public static bool XorFile(string InptuFile, string OutputFile)
        {
            try
            {
                // 读取文件内容
                byte[] fileData = File.ReadAllBytes(InptuFile);

                // 进行异或操作
                for (int i = 0; i < fileData.Length; i++)
                {
                    // XOR with 255 flips all eight bits, for example 0x41 becomes 0xBE, so running
                    // XorFile again on the output restores the input.
                    fileData[i] = (byte)(fileData[i] ^ 255);
                }

                // 将处理后的数据写回文件
                File.WriteAllBytes(OutputFile, fileData);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error processing file: {ex.Message}");
                return false;
            }
        }
        public static bool Zip(string FilePath, string Folder)
        {
            Error = "";
            if (!Directory.Exists(Folder))
            {
                Error = "目标文件夹丢失！";
                return false;
            }
            // The old archive is removed first because File.OpenWrite opens an existing file
            // without truncating it; a failed delete is ignored.
            if (File.Exists(FilePath))
            {
                try
                {
                    File.Delete(FilePath);
                }
                catch
                {

                }
            }
            try
            {
                // A trailing directory separator is required because the relative paths are
                // appended to Folder directly.
                if (Folder.LastIndexOf(Path.DirectorySeparatorChar) != Folder.Length - 1)
                    Folder += Path.DirectorySeparatorChar;
                // 扫描所有文件及文件大小
                string FileInfo = Scan(Folder, "");
                // 去除尾部收尾数据
                if (FileInfo.Length > 0) FileInfo = FileInfo.Substring(0, FileInfo.Length - 1);
                // 将文件信息转换为读取指针配置信息
                byte[] FileInfoBytes = System.Text.Encoding.Default.GetBytes(Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(FileInfo)));
                // 保留头部长度为10字节，固定为数字
                byte[] FileInfoLength = System.Text.Encoding.ASCII.GetBytes(FileInfoBytes.Length.ToString());
                byte[] addr = new byte[10];
                Array.Copy(FileInfoLength, 0, addr, addr.Length - FileInfoLength.Length, FileInfoLength.Length);
                using Stream fso = File.OpenWrite(FilePath);
                BinaryWriter w = new BinaryWriter(fso);
                w.Write(addr, 0, addr.Length);
                w.Write(FileInfoBytes, 0, FileInfoBytes.Length);
                string[] DataFiles = FileInfo.Split('|', StringSplitOptions.RemoveEmptyEntries);
                foreach (string DataFile in DataFiles)
                {
                    string[] _DataFile = DataFile.Split(',');
                    string sfso = Folder + _DataFile[0];
                    long FileSize = Convert.ToInt64(_DataFile[1]);
                    using Stream wfso = File.OpenRead(sfso);
                    BinaryReader r = new BinaryReader(wfso);
                    byte[] bytes = new byte[8192];
                    // The copy goes in whole 8192-byte chunks plus a remainder, for example 20000
                    // bytes gives k = 2 chunks and v = 3616 remaining bytes.
                    long k = FileSize / bytes.Length;
                    int v = Convert.ToInt32(FileSize % bytes.Length);
                    for (int i = 0; i < k; i++)
                    {
                        // ReadBytes can return fewer bytes than asked at end of stream, and only
                        // the returned count is written.
                        bytes = r.ReadBytes(bytes.Length);
                        w.Write(bytes, 0, bytes.Length);
                        w.Flush();
                    }
                    if (v > 0)
                    {
                        bytes = r.ReadBytes(v);
                        w.Write(bytes, 0, bytes.Length);
                        w.Flush();
                    }
                    r.Close();
                    wfso.Close();
                }
                w.Close();
                fso.Close();
                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// ParentFolder stays the root with its trailing separator, and Folder is the relative
        /// prefix; files of a folder are listed before its subfolders are recursed into.
        /// </summary>
        private static string Scan(string ParentFolder, string Folder)
        {
            string Paths = "";
            DirectoryInfo dir = new DirectoryInfo(ParentFolder + Folder);
            foreach (FileInfo fi in dir.GetFiles())
            {
                // Each entry records the file length at scan time, and Zip later copies exactly
                // that many bytes.
                Paths += Folder + fi.Name + "," + fi.Length.ToString() + "|";
            }
            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                // Subfolder paths build on the relative prefix with a trailing directory separator,
                // so paths stay relative to the root folder.
                Paths += Scan(ParentFolder, Folder + di.Name + Path.DirectorySeparatorChar);
            }
            return Paths;
        }
        public static bool UnZip(string FilePath, string Folder)
        {
            Error = "";
            if (!File.Exists(FilePath))
            {
                Error = "目标包不存在！";
                return false;
            }
            if (!Directory.Exists(Folder)) Directory.CreateDirectory(Folder);
            try
            {
                if (Folder.LastIndexOf(Path.DirectorySeparatorChar) != Folder.Length - 1)
                    Folder += Path.DirectorySeparatorChar;
                // The full path of the target folder, ending in a separator, is the prefix that
                // every extracted file must start with.
                string BaseFolder = Path.GetFullPath(Folder);
                // 读取文件配置
                // 读取需要对象
                using Stream fso = File.OpenRead(FilePath);
                // 创建文件读取
                BinaryReader r = new BinaryReader(fso);
                // 读取数据
                byte[] FileSizeBytes = r.ReadBytes(10);
                // 转换成数字
                string FileSizeText = System.Text.Encoding.ASCII.GetString(FileSizeBytes).Replace("\0", "").Trim();
                // 获取数值型大小
                int FileSize = Convert.ToInt32(FileSizeText);
                // 读取文件配置数据
                byte[] FileInfoBytes = r.ReadBytes(FileSize);
                // 转换成文本数据
                string FileInfos = System.Text.Encoding.Default.GetString(Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(FileInfoBytes)));

                // An archive made from an empty folder has an empty index and yields false here.
                if (FileInfos.Length == 0) return false;
                string[] DataFiles = FileInfos.Split('|');
                bool AllWritten = true;
                for (int i = 0; i < DataFiles.Length; i++)
                {
                    // A failure on one entry is logged, the rest of its data is skipped and the loop
                    // moves on. UnZip then returns false.
                    long Start = r.BaseStream.Position, FilSize = 0;
                    try
                    {
                        string[] _DataFile = DataFiles[i].Split(',');
                        FileInfo tfso = new FileInfo(Folder + _DataFile[0]);
                        FilSize = Convert.ToInt64(_DataFile[1]);
                        // Entries whose resolved path, for example one using "..", lands outside
                        // the target folder have their data skipped by seeking so the stream stays
                        // aligned with the next entry; the comparison ignores case.
                        if (!tfso.FullName.StartsWith(BaseFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            // 路径不在目标文件夹内，跳过该文件数据
                            r.BaseStream.Seek(FilSize, SeekOrigin.Current);
                            Error = "文件路径超出目标文件夹：" + _DataFile[0];
                            Console.WriteLine(Error);
                            continue;
                        }
                        if (!Directory.Exists(tfso.DirectoryName)) Directory.CreateDirectory(tfso.DirectoryName);
                        if (tfso.Exists)
                        {
                            try
                            {
                                tfso.Delete();
                            }
                            catch
                            {

                            }
                        }
                        using Stream wfso = File.OpenWrite(tfso.FullName);
                        BinaryWriter w = new BinaryWriter(wfso);
                        byte[] bytes = new byte[8192];
                        long k = FilSize / bytes.Length;
                        int v = Convert.ToInt32(FilSize % bytes.Length);
                        for (int ii = 0; ii < k; ii++)
                        {
                            bytes = r.ReadBytes(bytes.Length);
                            w.Write(bytes, 0, bytes.Length);
                            w.Flush();
                        }
                        if (v > 0)
                        {
                            bytes = r.ReadBytes(v);
                            w.Write(bytes, 0, bytes.Length);
                            w.Flush();
                        }
                        w.Close();
                        wfso.Close();
                    }
                    catch (Exception ex)
                    {
                        // If the length could not be parsed, FilSize is still 0 and the stream
                        // returns to Start; otherwise it moves past this entry's data even after a
                        // partial copy.
                        r.BaseStream.Seek(Start + FilSize, SeekOrigin.Begin);
                        AllWritten = false;
                        Error = ex.Message;
                        Console.WriteLine(ex.Message);
                    }
                }
                // 关闭读取
                r.Close();
                // True unless an entry threw, since entries skipped for falling outside the folder
                // do not clear AllWritten.
                return AllWritten;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }
    }
}
