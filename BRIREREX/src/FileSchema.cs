/*
 * Holds three bytes, a timestamp and a long, set through the full constructor or through public
 * setters after an empty construction.
 */
using System;

namespace BRIREREX
{
    [Serializable]
    public class FileSchema
    {
        public byte Alpha { get; set; }
        public byte Beta { get; set; }
        public byte Gamma { get; set; }
        public DateTime Delta { get; set; }
        public long Lambda { get; set; }

        public FileSchema(byte alpha, byte beta, byte gamma, DateTime delta, long lambda)
        {
            Alpha = alpha;
            Beta = beta;
            Gamma = gamma;
            Delta = delta;
            Lambda = lambda;
        }

        /// <summary>
        /// Leaves every property at its default: zero bytes, DateTime.MinValue and zero.
        /// </summary>
        public FileSchema() { }
    }
}
