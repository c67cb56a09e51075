using System.Collections.Generic;

namespace GARLALIX
{
    /// <summary>
    /// Lookup of byte arrays by version string such as "7.0.16".
    /// </summary>
    class HexStore
    {
        public static Dictionary<string, byte[]> Keys = new Dictionary<string, byte[]>()
        {
            { "7.0.16", null }
        };

        public byte[] arr7_0_16;

        /// <summary>
        /// Returns null both for an unknown id and for an id mapped to null.
        /// </summary>
        public byte[] GetArray(string id)
        {
            if (Keys.ContainsKey(id))
                return Keys[id];
            return null;
        }
    }
}
