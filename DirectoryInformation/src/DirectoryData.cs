using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DirectoryInformation
{
    public class DirectoryData
    {
        public struct DirectoryAttributes
        {
            public enum SizeType { Byte, Kilobyte, Megabyte, Gigabyte, Terabyte, Petabyte };

            public int fileCount;
            public int directoryCount;
            long directorySize;

            /// <summary>
            /// Chooses the largest unit the size strictly exceeds; exactly 1024 bytes stays Byte,
            /// 1025 becomes Kilobyte.
            /// </summary>
            void SetSizeType()
            {
                if (directorySize > Math.Pow(1024, 5))
                {
                    sizeType = SizeType.Petabyte;
                }
                else if (directorySize > Math.Pow(1024, 4)) 
                {
                    sizeType = SizeType.Terabyte;
                }
                else if (directorySize > Math.Pow(1024, 3))
                {
                    sizeType = SizeType.Gigabyte;
                }
                else if (directorySize > Math.Pow(1024, 2))
                {
                    sizeType = SizeType.Megabyte;
                }
                else if (directorySize > 1024)
                {
                    sizeType = SizeType.Kilobyte;
                }
                else
                {
                    sizeType = SizeType.Byte;
                }
            }

            /// <summary>
            /// Assign the size through this property so sizeType is recomputed; writing
            /// directorySize directly would leave the unit stale.
            /// </summary>
            public long DirectorySize { 
                get { 
                    return directorySize; 
                } set{ 
                    directorySize = value;
                    SetSizeType();
                } 
            }

            public List<string> files;
            public List<string> directories;
            SizeType sizeType;
            public SizeType GetSizeType { get { return sizeType; } }

            /// <summary>
            /// Each step divides by 1024 with integer truncation, e.g. 1,572,864 bytes gives 1536
            /// KB and 1 MB.
            /// </summary>
            public long GetKilobyteSize() { return directorySize / 1024; }
            public long GetMegabyteSize() { return GetKilobyteSize() / 1024; }
            public long GetGigabyteSize() { return GetMegabyteSize() / 1024; }
            public long GetTerabyteSize() { return GetGigabyteSize() / 1024; }
            public long GetPetabyteSize() { return GetTerabyteSize() / 1024; }

            /// <summary>
            /// Returns the size in the unit given by GetSizeType, truncated to a whole number.
            /// </summary>
            public long GetSize()
            {
                if (sizeType == SizeType.Petabyte)
                {
                    return GetPetabyteSize();
                }
                else if (sizeType == SizeType.Terabyte)
                {
                    return GetTerabyteSize();
                }
                else if (sizeType == SizeType.Gigabyte)
                {
                    return GetGigabyteSize();
                }
                else if (sizeType == SizeType.Megabyte)
                {
                    return GetMegabyteSize();
                }
                else if (sizeType == SizeType.Kilobyte)
                {
                    return GetKilobyteSize();
                }
                else
                {
                    return directorySize;
                }
            }
        }

        public static bool IsSubDirectory(string path, string subPath)
        {
            // subPath must be strictly longer than path, so a folder is never reported as inside
            // itself.
            if (Directory.Exists(path) && Directory.Exists(subPath) && subPath.Length > path.Length)
            {
                // Segments are compared exactly, so "C:\\Data" is not a parent of "C:\\Database";
                // the comparison is case-sensitive.
                string[] mainPath = path.Split(Path.DirectorySeparatorChar);
                string[] mainSubPath = subPath.Split(Path.DirectorySeparatorChar);

                for (int i = 0; i < mainPath.Length; i++)
                {
                    if (mainPath[i] != mainSubPath[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recursively copy entire directories fromm an array of string directories to a single destination path that contains the same subfolders and filenames
        /// </summary>
        /// <param name="directories">Directories to copy (that contains subfolders and filenames)</param>
        /// <param name="destinationPath">Destination to put the copied directories and its contents in</param>
        public static void BulkCopyDirectory(string[] directories, string destinationPath)
        {
            for (int i = 0; i < directories.Length; i++)
            {
                CopyDirectory(directories[i], destinationPath);
            }
        }

        /// <summary>
        /// Copy the directory and its contents into several destination paths
        /// </summary>
        /// <param name="directory">Directory to copy</param>
        /// <param name="destinationPaths">Destinations to copy the directory to</param>
        public static void BulkCopyDirectory(string directory, string[] destinationPaths)
        {
            for (int i = 0; i < destinationPaths.Length; i++)
            {
                CopyDirectory(directory, destinationPaths[i]);
            }
        }

        /// <summary>
        /// Copy all files and its subfolders and all its contents from current path into a destination path.
        /// </summary>
        /// <param name="currentPath">Directory currently on on the local computer</param>
        /// <param name="destinationPath">Path of external media. Copied files will be the same as currentPath, just on external media</param>
        public static void CopyDirectory(string currentPath, string destinationPath)
        {
            // Paths over 248 characters show a warning and are skipped; nothing under them is
            // copied.
            if (currentPath.Length > 248 || destinationPath.Length > 248)
            {
                MessageBox.Show("'" + currentPath + "' could not be transferred to '" + destinationPath + "', because one of the paths is too long. You will have to manually transfer " +
                    "this file or shorten the filename in order for Backup Utility to backup the file for you.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A file is copied into destinationPath itself; File.Copy is called without overwrite,
            // so an existing target file raises an IOException.
            if (File.Exists(currentPath))
            {
                // CreateDirectory does nothing if the folder already exists, so repeated calls for
                // sibling files are harmless.
                Directory.CreateDirectory(destinationPath);
                File.Copy(currentPath, destinationPath + Path.DirectorySeparatorChar + Path.GetFileName(currentPath));
            }
            else
            {
                if (Directory.Exists(currentPath))
                {

                    string[] directories = Directory.GetDirectories(currentPath);
                    string[] files = Directory.GetFiles(currentPath);

                    List<string> paths = new List<string>(directories.Length);
                    paths.AddRange(directories);
                    paths.AddRange(files);

                    // Each child is copied into the new folder by BulkCopyDirectory, which
                    // recurses back into CopyDirectory for subfolders and files alike.
                    int lastIndex = currentPath.LastIndexOf(Path.DirectorySeparatorChar);
                    // Keeps the last path segment with its leading separator, e.g.
                    // "/Data/Photos" gives "/Photos", so the copy lands in
                    // destinationPath/Photos rather than directly in destinationPath.
                    destinationPath = destinationPath + currentPath.Substring(lastIndex, currentPath.Length - lastIndex);

                    BulkCopyDirectory(paths.ToArray(), destinationPath);
                }
            }
        }

        /// <summary>
        /// Get several directory attributes based on a list of directory paths
        /// </summary>
        /// <param name="directoryList">List of paths of directories on the local computer</param>
        /// <returns>All attributes found of the directories in the provided list</returns>
        public static DirectoryData.DirectoryAttributes GetDirectoryInformation(ref List<string> directoryList)
        {
            DirectoryAttributes attributes = new DirectoryAttributes();
            attributes.files = new List<string>();
            attributes.directories = new List<string>();

            foreach (string directory in directoryList)
            {
                // Paths of 248 characters or more are skipped, so their files and sizes are not
                // included in the totals.
                if (directory.Length < 248)
                {
                    DirectoryAttributes subAttributes = GetDirectoryInformation(directory);
                    attributes.fileCount += subAttributes.fileCount;
                    attributes.directoryCount += subAttributes.directoryCount;
                    attributes.files.AddRange(subAttributes.files);
                    // Adding through the property recomputes sizeType after every addition, so
                    // GetSize stays in step with the running total.
                    attributes.DirectorySize += subAttributes.DirectorySize;

                    attributes.directories.AddRange(subAttributes.directories);
                }
            }
            return attributes;
        }

        /// <summary>
        /// Get several directory attributes based on a path to a directory
        /// </summary>
        /// <param name="directory">path of directory on local computer</param>
        /// <returns>All attributes of the directory found</returns>
        public static DirectoryData.DirectoryAttributes GetDirectoryInformation(string directory)
        {
            // An over-long path returns empty files and directories lists and zero counts, so a
            // caller can add them like any other folder's.
            if (directory.Length > 248)
            {
                return new DirectoryAttributes { files = new List<string>(), directories = new List<string>() };
            }
            DirectoryAttributes attributes = new DirectoryAttributes();

            attributes.files = new List<string>();
            attributes.directories = new List<string>();

            // A missing directory returns empty lists and zero counts.
            if (!Directory.Exists(directory))
            {
                return attributes;
            }
            attributes.directories.AddRange(Directory.GetDirectories(directory));
            attributes.directoryCount += attributes.directories.Count;
            // Only files directly in this folder are summed here; subfolder sizes are added in the
            // loop below.
            attributes.DirectorySize += GetDirectorySize(directory);

            int dirCount = attributes.directoryCount;

            // dirCount is read before the loop because directories grows as subfolders are
            // appended; only the first dirCount entries (the direct children) are visited here.
            for (int i = 0; i < dirCount; i++)
            {
                // Recurses into each direct subfolder; deeper descendants come back in
                // subAttributes and are appended to directories only after the first dirCount
                // entries.
                DirectoryAttributes subAttributes = GetDirectoryInformation(attributes.directories[i]);

                attributes.fileCount += subAttributes.fileCount;
                attributes.DirectorySize += subAttributes.DirectorySize;
                attributes.directoryCount += subAttributes.directoryCount;

                attributes.files.AddRange(subAttributes.files);
                attributes.directories.AddRange(subAttributes.directories);
            }
            attributes.files.AddRange(Directory.GetFiles(directory));
            // fileCount is reset to the list length, so files from every level are counted once
            // even though subfolder counts were added above.
            attributes.fileCount = attributes.files.Count;
            return attributes;
        }

        /// <summary>
        /// Get the total size of the files directly inside a directory
        /// </summary>
        /// <param name="path">path of directory</param>
        /// <returns>size in bytes</returns>
        public static long GetDirectorySize(string path)
        {
            long size = 0;

            string[] files = Directory.GetFiles(path);
            for (int i = 0; i < files.Length; i++)
            {
                // Files whose full path is 248 characters or longer are left out of the size.
                if (files[i].Length < 248)
                {
                    size += new FileInfo(files[i]).Length;
                }
            }

            return size;
        }

        /// <summary>
        /// Gets the desired path to be used in storage in order for the external backup media to be compared with newly added directories to prevent overwriting other directories
        /// that happened to have the same names
        /// </summary>
        /// <param name="path">Path of the directory currently on the local computer</param>
        /// <param name="subPath">path of the directory on the external backup media to be compared to the given pat</param>
        /// <returns>New path to be used to store on the extermal media</returns>
        public static string GetSubFolderPath(string path, string subPath)
        {
            string subFolderResult = "";

            int index = 0;
            int totalIndex = 0;

            string[] subPathSplit = subPath.Split(Path.DirectorySeparatorChar);
            string[] pathSplit = path.Split(Path.DirectorySeparatorChar);
            // Counts how many leading segments subPath and path share; path must have at least as
            // many segments as subPath.
            for (int i = 0; i < subPathSplit.Length; i++)
            {
                if (subPathSplit[i] != pathSplit[i])
                {
                    break;
                }
                totalIndex = i;
            }
            // subPath is used only if all of its segments match the start of path and more than
            // one segment matched; otherwise subFolderResult stays empty.
            if (totalIndex > index && totalIndex == (subPathSplit.Length - 1))
            {
                index = totalIndex;

                subFolderResult = subPath;
            }
            int lastIndex = subFolderResult.LastIndexOf(Path.DirectorySeparatorChar);
            // Joins the last segment of subPath with the rest of path, e.g. path "C:\\A\\B\\C" and
            // subPath "C:\\A\\B" give "\\B\\C".
            return subFolderResult.Substring(lastIndex, subFolderResult.Length - lastIndex) +
                Path.DirectorySeparatorChar + path.Substring(subFolderResult.Length + 1, (path.Length - (subFolderResult.Length + 1)));
        }
    }
}
