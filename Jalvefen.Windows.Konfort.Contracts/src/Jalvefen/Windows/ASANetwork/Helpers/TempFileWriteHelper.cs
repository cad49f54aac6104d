using System.IO;

namespace Jalvefen.Windows.ASANetwork.Helpers
{
    /// <summary>
    /// Creates the parent folder when missing, then overwrites any existing file at the path with
    /// the given text.
    /// </summary>
    public static class TempFileWriteHelper
    {
        public static void WriteFile(string filePath, string content)
        {
            // create dir if it's not exist
            var dirName = Path.GetDirectoryName(filePath);
            // A bare file name yields an empty directory name: the file goes to the current folder.
            if (!string.IsNullOrEmpty(dirName) && !Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            File.WriteAllText(filePath, content);
        }
    }
}
