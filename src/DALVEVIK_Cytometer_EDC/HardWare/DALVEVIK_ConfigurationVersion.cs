/*
 * The version of a hardware configuration. Two versions are equal when all three fields are.
 */
using System;

namespace DALVEVIK_Cytometer_EDC.HardWare
{
    public class DALVEVIK_ConfigurationVersion
    {
        public int VersionFieldA { get; set; }

        public int VersionFieldB { get; set; }

        public string VersionData { get; set; }

        /// <summary>
        /// VersionData is compared ordinally, so versions that differ only in letter case are
        /// unequal, while two null VersionData values count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DALVEVIK_ConfigurationVersion other
                && VersionFieldA == other.VersionFieldA
                && VersionFieldB == other.VersionFieldB
                && string.Equals(VersionData, other.VersionData, StringComparison.Ordinal);
        }

        /// <summary>
        /// Hashes the same three fields that Equals compares, so equal versions hash alike in
        /// dictionaries and sets.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(VersionFieldA, VersionFieldB, VersionData);
        }
    }
}
