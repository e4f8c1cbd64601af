// Stand-in for the picture export of Syncfusion.SfChart.XForms.SfChart: writes a blank (white)
// RGB PNG of a given size, as nothing is drawn without a renderer.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// Writes the PNG into memory as the signature, an IHDR chunk (width, height, 8-bit RGB), one
    /// IDAT chunk holding every row zlib-compressed (filter byte 0, then white pixels), and an
    /// empty IEND; each chunk ends with a CRC-32 over its type and data.
    /// </summary>
    internal static class BlankPng
    {
        static readonly uint[] CrcTable = MakeCrcTable();

        /// <summary>A white width x height PNG, positioned at its start.</summary>
        internal static Stream Create(int width, int height)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8; // bits per sample
            header[9] = 2; // colour type: RGB
            WriteChunk(png, "IHDR", header);

            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                // Each row: filter type 0, then three white bytes per pixel.
                var row = new byte[1 + 3 * width];
                for (int i = 1; i < row.Length; i++)
                    row[i] = 255;
                for (int y = 0; y < height; y++)
                    zlib.Write(row, 0, row.Length);
            }
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);

            png.Position = 0;
            return png;
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var lengthBytes = new byte[4];
            WriteBigEndian(lengthBytes, 0, (uint)data.Length);
            png.Write(lengthBytes, 0, 4);

            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            png.Write(typeBytes, 0, 4);
            png.Write(data, 0, data.Length);

            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeBytes)
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data)
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFF);
            png.Write(crcBytes, 0, 4);
        }

        static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
