using System;
using System.IO;

namespace IISConfigHelper
{
    internal static class DotnetManaged
    {
        /// <summary>
        /// True when the file is a PE image whose CLI header directory (entry 14 of the optional
        /// header's data directories) is set, which only managed images have. Files that are not PE
        /// images, or too short to be one, give false.
        /// </summary>
        public static bool IsManagedFromPE(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new BinaryReader(fs))
            {
                if (fs.Length < 0x40 || reader.ReadUInt16() != 0x5A4D) // "MZ"
                    return false;

                fs.Position = 0x3C;
                uint peOffset = reader.ReadUInt32();
                // Signature (4), COFF header (20) and the optional header's magic (2) must fit.
                if (peOffset + 26 > fs.Length)
                    return false;

                fs.Position = peOffset;
                if (reader.ReadUInt32() != 0x00004550) // "PE\0\0"
                    return false;

                fs.Position = peOffset + 24;
                ushort magic = reader.ReadUInt16();
                // PE32 (0x10B) and PE32+ (0x20B) differ in where NumberOfRvaAndSizes and the
                // directories start.
                long rvaCountOffset;
                if (magic == 0x10B)
                    rvaCountOffset = peOffset + 24 + 92;
                else if (magic == 0x20B)
                    rvaCountOffset = peOffset + 24 + 108;
                else
                    return false;

                const int ComDescriptorIndex = 14;
                long cliDirectoryOffset = rvaCountOffset + 4 + ComDescriptorIndex * 8;
                if (cliDirectoryOffset + 8 > fs.Length)
                    return false;

                fs.Position = rvaCountOffset;
                if (reader.ReadUInt32() <= ComDescriptorIndex)
                    return false;

                fs.Position = cliDirectoryOffset;
                uint rva = reader.ReadUInt32();
                uint size = reader.ReadUInt32();
                return rva != 0 && size != 0;
            }
        }
    }
}
