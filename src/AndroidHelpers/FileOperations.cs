/*
 * Reads and writes plain text files in named app folders. It picks external app storage when that
 * is mounted and otherwise a folder under the app's data directory, and each public folder
 * operation resolves its directory through GetFolderPath. Listing, matching and deleting work only
 * on files directly inside the named folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.OS;


namespace RalreNor.AndroidHelpers
{
    static class FileOperations
    {
        public const string SAVED_MESSAGES_FOLDER = "messages";
        /// <summary>
        /// Overwrites the file rather than appending and returns true whenever it finishes; IO
        /// errors propagate to the caller.
        /// </summary>
        public static bool SaveToStorage(string text, string folderName, string fileName, string   secondaryFolderName = "")
        {
            string path = GetFolderPath(folderName);
            path = GetSecondaryFolderPath(secondaryFolderName, path);

            using (StreamWriter sw = new StreamWriter(Path.Combine(path, fileName), false))
            {
                // WriteLine adds a trailing newline, which FileContentExistsInFolder strips before
                // comparing.
                sw.WriteLine(text);
            }
            // Makes the directory readable by all users, not only the owner.
            new Java.IO.File(path).SetReadable(true, false);
            return true;
        }

        /// <summary>
        /// Compares whole file contents with trailing newlines trimmed on both sides: a file saved
        /// from "hi" (stored as "hi\n") matches both "hi" and "hi\n\n".
        /// </summary>
        public static bool FileContentExistsInFolder(string messageContent, string folderName)
        {
            List<string> fileNames = GetFilesInFolder(folderName);
            foreach (string fileName in fileNames)
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    string text = sr.ReadToEnd().TrimEnd('\n');
                    if (text == messageContent.TrimEnd('\n'))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes only the top-level files; subfolders made through a secondary folder name, and
        /// their files, stay.
        /// </summary>
        public static void DeleteAllFilesInFolder(string folderName)
        {
            List<string> fileNames = GetFilesInFolder(folderName);
            foreach (string fileName in fileNames)
            {
                File.Delete(fileName);
            }
        }

        //secondaryFolderName - signifies a need to create subfolder inside the primary folder
        //for instance, [Primary Folder] "messages", [SecondaryFolder] "temp_exported_messages"
        //[Primary Folder] "files", [SecondaryFolder] "userfiles"
        private static string GetSecondaryFolderPath(string secondaryFolderName, string path)
        {
            // An empty name leaves the primary path unchanged; otherwise the subfolder is created
            // on first use.
            if (secondaryFolderName != "")
            {
                string newPath = Path.Combine(path, secondaryFolderName);
                if (!Directory.Exists(newPath))
                    Directory.CreateDirectory(newPath);
                path = newPath;
            }
            return path;
        }

        public static string GetFolderPath(string folderName)
        {
            bool isExternal = false;
            string path = "";
            // External storage is used only when it is mounted and the context returns a
            // directory; otherwise the fallback folder is created under ApplicationData.
            if (Android.OS.Environment.ExternalStorageState == Android.OS.Environment.MediaMounted)
            {
                var rootDir = Microsoft.Xna.Framework.Game.Activity.ApplicationContext.GetExternalFilesDir(folderName);
                if (rootDir != null)
                {
                    path = rootDir.AbsolutePath;
                    isExternal = true;
                }
            }
            if (!isExternal)
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                var newPath = Path.Combine(path, folderName);
                if (!Directory.Exists(newPath))
                    Directory.CreateDirectory(newPath);
                path = newPath;
            }
            return path;
        }

        public static string GetExternalCacheFolderPath()
        {
            var path = Microsoft.Xna.Framework.Game.Activity.ApplicationContext.ExternalCacheDir.AbsolutePath;
            return path;
        }

        public static List<string> GetFilesInFolder(string folderName)
        {
            string filePath = GetFolderPath(folderName);
            // Directory.GetFiles is not recursive and returns full paths, which the readers and
            // File.Delete above use as they are.
            string[] filePaths = Directory.GetFiles(filePath);
            if (filePaths == null)
                return new List<string>();

            return filePaths.ToList();
        }

        public static List<string> GetFileTextLines(string filePath)
        {
            var result = new List<string>();
            // Line endings are dropped, and an empty file gives an empty list.
            using (StreamReader s = new StreamReader(filePath))
            {
                string line;
                while ((line = s.ReadLine()) != null)
                {
                    result.Add(line);
                }
            }

            return result;
        }


    }
}
