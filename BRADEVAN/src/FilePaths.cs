using System;
using System.IO;

namespace BRADEVAN
{
    public static class FilePaths
    {
        private static readonly string dataDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prep n Temp 7");

        /// <summary>Folder of the item and category images (the "img" entries of a settings export), without a trailing separator.</summary>
        public static string ImageDirPath
        {
            get { return Path.Combine(dataDirPath, "img"); }
        }
    }
}
