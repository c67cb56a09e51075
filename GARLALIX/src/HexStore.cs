using System.Collections.Generic;
using System.IO;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Lookup of firmware images by version string such as "7.0.16"; each image is read from the
    /// Firmware folder of the data folder.
    /// </summary>
    class HexStore
    {
        public static Dictionary<string, string> Keys = new Dictionary<string, string>()
        {
            { "7.0.16", "TT_7.0.16.bin" }
        };

        /// <summary>
        /// Returns null both for an unknown id and for an image that is not installed.
        /// </summary>
        public byte[] GetArray(string id)
        {
            if (!Keys.ContainsKey(id))
                return null;
            string path = Path.Combine(Repository.DataFolder, "Firmware", Keys[id]);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
