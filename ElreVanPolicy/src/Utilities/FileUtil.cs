/*
 * Recursively copies a folder tree, creating each destination folder and overwriting existing
 * files. Each folder's files are copied before its subfolders are descended into, so a failure
 * partway leaves the earlier copies in place.
 */
using ElreVan.Policy.Utilities;
using System.IO;

namespace ElreVan.Policy.Utilities
{
    public class FileUtil
    {
        public static void CopyFolder(string sourceFolderPath, string destinationFolderPath)
        {
            Tracer.LogEntrace(sourceFolderPath, destinationFolderPath);
            //create the destination folder
            Directory.CreateDirectory(destinationFolderPath);

            //copy all the files
            foreach (string file in Directory.GetFiles(sourceFolderPath))
                File.Copy(file, Path.Combine(destinationFolderPath, Path.GetFileName(file)), true);

            //call recursively for each directory
            foreach (string folder in Directory.GetDirectories(sourceFolderPath))
                CopyFolder(folder, Path.Combine(destinationFolderPath, new DirectoryInfo(folder).Name));
            Tracer.LogExit();
        }
    }
}
