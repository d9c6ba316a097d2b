/*
 * Saves and loads files as raw bytes or UTF-8 text, with an optional reversible encoding that XORs
 * each byte with the byte of the character '3' and then reverses the byte order. Writers encode
 * only when asked. Readers decide from the first byte alone whether to decode, so no flag is
 * passed when reading. Saving, reading, renaming and removing catch exceptions and log them
 * through Debug.LogError instead of throwing, and reads report a missing file or a failure by
 * returning null. The private helpers join path parts with '/'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

namespace CytaVan.Common.Utils
{
	public class IOSystem
	{
        public IOSystem()
        {
        }
        /// <summary>
        /// Checks the joined path; when fileName is null or empty, path alone is checked.
        /// </summary>
        public static bool IsFileExist(string path, string fileName)
        {
            var filepath = FullFileName(path, fileName);
            var newFilePath = FileName(path, fileName);

            var saveFile = new FileInfo(filepath);
            return saveFile.Exists;
        }
        
        /// <summary>
        /// Creates or overwrites the file. With isNeedCrypt the bytes written are a new XORed and
        /// reversed array, so the caller's array is left as it was; otherwise data itself is
        /// written. Failures are only logged, so the caller cannot tell whether the write happened.
        /// </summary>
        public static void SaveBytes(string path, string fileName, ref byte[] data, bool replaceIfExist=false, bool isNeedCrypt=false)
        {
            var filepath = FullFileName(path, fileName);
            var newFilePath = FileName(path, fileName);
            
            var dataToWrite = isNeedCrypt ? ReverseBytesArray(ref data) : data;

            try
            {
                if (replaceIfExist)
                {
                    File.Delete(filepath);
                }
                
                using (var fileStream = File.Create(filepath))
                {
                    fileStream.Write(dataToWrite, 0, dataToWrite.Length);
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("IOSystem::SaveToFile Exception " + exception);
            }
        }

        /// <summary>
        /// Like SaveBytes, but stringToSave is UTF-8 encoded first; it must not be null, because
        /// GetBytes runs before the try block and its exception reaches the caller. With
        /// isNeedCrypt, text ending in '}' is stored starting with 'N' (0x7D XOR 0x33 is 0x4E), and
        /// ReadStrings uses that first byte to decode it.
        /// </summary>
        public static void SaveStrings(string path, string fileName, string stringToSave, bool replaceIfExist = false, bool isNeedCrypt=false)
        {
            var filepath = FullFileName(path, fileName);
            var newFilePath = FileName(path, fileName);

            var dataAsBytes = System.Text.Encoding.UTF8.GetBytes(stringToSave);
            byte[] dataToWrite = isNeedCrypt ? ReverseBytesArray(ref dataAsBytes) : dataAsBytes;

            try
            {
                if (replaceIfExist)
                {
                    File.Delete(filepath);   
                }
                
                using (var fileStream = File.Create(filepath))
                {
                    fileStream.Write(dataToWrite, 0, dataToWrite.Length);
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("IOSystem::SaveToFile Exception " + exception);
            }
        }
        
        /// <summary>
        /// Joins with '/', so ("saves", "a.txt") gives "saves/a.txt". A null or empty fileName
        /// yields path unchanged, which lets callers pass a complete path as path.
        /// </summary>
        static string FullFileName(string path, string fileName)
		{
            return string.IsNullOrEmpty(fileName) ? path : string.Format("{0}/{1}", path, fileName);
        }
		
        /// <summary>
        /// Keeps only the last segment of the joined path, e.g. "saves/a.txt" gives "a.txt".
        /// </summary>
        static string FileName(string path, string fileName)
        {
            return Path.GetFileName( string.IsNullOrEmpty(fileName) ? path : string.Format("{0}/{1}", path, fileName));
        }
		
        /// <summary>
        /// The trailing '/' makes MakeRelativeUri treat persistentDataPath as a directory, so
        /// "/data" with "/data/saves" and "a.txt" gives "saves/a.txt". The joined path must be
        /// absolute, since the Uri constructor throws on relative strings.
        /// </summary>
        static string RelativePath(string path, string fileName)
		{
            var fileuri = new Uri(FullFileName(path, fileName));
            var referenceUri = new Uri(Application.persistentDataPath + "/");
            return referenceUri.MakeRelativeUri(fileuri).ToString();
        }

        /// <summary>
        /// Reads the whole file into a new array, then decodes it if the first byte marks an
        /// encoding. Returns null when the file is missing or reading throws. An empty file gives
        /// an empty array, returned without decoding.
        /// </summary>
        public static byte[] ReadBytes(string path, string fileName)
        {
            var filepath = FullFileName(path, fileName);
            var newFilePath = FileName(path, fileName);
             
            byte[] dataAsBytes = null;

            try
            {
                if (dataAsBytes == null && new FileInfo(filepath).Exists)
                {
                    using (var fileStream = File.Open(filepath, FileMode.Open))
                    {
                        dataAsBytes = new byte[fileStream.Length];
                        fileStream.Read(dataAsBytes, 0, (int)fileStream.Length);
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("IOSystem::ReadFile(string path, string fileName) Exception " + exception);
                return null;
            }
            
            //reverse array if it needs
            if (dataAsBytes != null && dataAsBytes.Length > 0)
            {
                // A first byte of 'n' or 'N' means XOR and reverse, and '}' means reverse only;
                // any other first byte returns the data as read. Only this byte is tested, so
                // unencoded content that happens to begin with one of these characters is
                // transformed as well.
                if (IsEncrypted(dataAsBytes[0]) || IsReverse(dataAsBytes[0]))
                {
                    return ReverseBytesArray(ref dataAsBytes, IsEncrypted(dataAsBytes[0]));
                }
            }

            return dataAsBytes;
        }

        /// <summary>
        /// Reads and decodes like ReadBytes, then turns the bytes into UTF-8 text. Returns null for
        /// a missing file or a read exception, and an empty string for an empty file.
        /// </summary>
        public static string ReadStrings(string path, string fileName)
        {
            var filepath = FullFileName(path, fileName);
            var newFilePath = FileName(path, fileName);
             
            byte[] dataAsBytes = null;

            try
            {
                if (dataAsBytes == null && new FileInfo(filepath).Exists)
                {
                    using (var fileStream = File.Open(filepath, FileMode.Open))
                    {
                        dataAsBytes = new byte[fileStream.Length];
                        fileStream.Read(dataAsBytes, 0, (int)fileStream.Length);
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("IOSystem::ReadFile(string path, string fileName) Exception " + exception);
                return null;
            }
            
            //reverse array if it needs
            var prepearedArray = dataAsBytes;
            if (dataAsBytes != null && dataAsBytes.Length > 0)
            {
                if (IsEncrypted(dataAsBytes[0]) || IsReverse(dataAsBytes[0]))
                {
                    prepearedArray = ReverseBytesArray(ref dataAsBytes, IsEncrypted(dataAsBytes[0]));
                }
            }

            if (prepearedArray == null)
            {
                return null;
            }
            
            string dataAsString = System.Text.Encoding.UTF8.GetString(prepearedArray);
            return dataAsString;
        }

        /// <summary>
        /// Renames within the same directory. File.Move throws if the source is missing or the
        /// target already exists, and here that is only logged.
        /// </summary>
        public static void RenameFile(string path, string fileName, string newFileName)
        {
            var oldname = path + "/" + fileName;
            var newname = path + "/" + newFileName;
            try
            {
                File.Move(oldname, newname);
            }
            catch (Exception exception)
            {
                Debug.LogError("IOSystem::RenameFile Exception " + exception);
            }
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so only errors such as a missing
        /// directory or a locked file reach the log.
        /// </summary>
        public static void RemoveFile(string path, string fileName)
        {
            var FileName = path + "/" + fileName;
            try
            {
                Debug.Log("FileName: " + FileName);
                File.Delete(FileName);
            }
            catch (Exception exception)
            {
                Debug.LogError("IOSystem::RemoveFile Exception " + exception);
            }
        }
        
        /// <summary>
        /// Also creates any missing parent directories and does nothing if the directory exists;
        /// exceptions are not caught here.
        /// </summary>
        public static  void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
        
        public static bool DirectoryExist(string path)
        {
            return Directory.Exists(path);
        }
        
        /// <summary>
        /// True only for 'n' or 'N', the first bytes that select XOR decoding in ReverseBytesArray.
        /// </summary>
        private static bool IsEncrypted(byte ch)
        {
            if (Convert.ToByte('}') == ch)
            {
                return false;
            }
            
            if (Convert.ToByte('n') == ch || Convert.ToByte('N') == ch)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for '}', 'n' and 'N', the first bytes that trigger reversal at all.
        /// </summary>
        private static bool IsReverse(byte ch)
        {
            if (ch == '}')
            {
                return true;
            }
            
            if (ch == 'n' || ch == 'N')
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a new array, optionally XORing each byte with the byte of '3', then reversing the
        /// order. XOR with a fixed key undoes itself, so one call both encodes and decodes; e.g.
        /// {0x41, 0x7D} becomes {0x4E, 0x72}. The ref argument is never reassigned.
        /// </summary>
        private static byte[] ReverseBytesArray(ref byte[] originalArray, bool needXor = true)
        {
            var list = new List<byte>();
            var key = Convert.ToByte('3');
            for (int index = 0; index < originalArray.Length; index++)
            {
                if (needXor)
                {
                    list.Add((byte) (originalArray[index] ^ key));
                }
                else
                {
                    list.Add(originalArray[index]);
                }
            }

            list.Reverse();

            return list.ToArray();
        }
    }
}
