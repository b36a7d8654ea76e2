/*
 * The folder that holds cc300.Dat: cc300 under the user's application data folder.
 */
using System;
using System.IO;

namespace cc300.Model
{
    public static class Path
    {
        /// <summary>
        /// Ends in a separator; the folder is created when missing.
        /// </summary>
        public static string Get()
        {
            string dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "cc300");
            Directory.CreateDirectory(dir);
            return dir + System.IO.Path.DirectorySeparatorChar;
        }
    }
}
