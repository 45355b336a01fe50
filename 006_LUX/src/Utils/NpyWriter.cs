using System;
using System.Collections.Generic;
using System.Text;

namespace LUX.Utils
{
    /// <summary>
    /// Writes a NumPy .npy file in memory for a (N, 3) vertex array.
    /// Pure C# – no external dependencies. Produces a valid .npy 1.0 file
    /// readable by Python's numpy.load().
    /// </summary>
    public static class NpyWriter
    {
        private const byte MagicByte     = 0x93;           // 147
        private const string MagicText   = "NUMPY";
        private const int    PreambleLength = 10;            // 6 magic + 2 version + 2 HEADER_LEN
        private const int    Alignment   = 64;
        private const int    VertexComponents = 3;

        /// <summary>
        /// Builds a complete .npy file (header + raw data) for an (N, 3) vertex array.
        /// </summary>
        /// <param name="vertices">List of [x, y, z] arrays.</param>
        /// <param name="useFloat32">
        /// True  → dtype '&lt;f4' (float32, 4 bytes/value) – smaller, suitable for large models.
        /// False → dtype '&lt;f8' (float64, 8 bytes/value) – higher precision.
        /// </param>
        /// <returns>The complete .npy file as a byte array.</returns>
        public static byte[] WriteVertices(IReadOnlyList<double[]> vertices, bool useFloat32 = true)
        {
            // A null list throws. An empty list gives a valid file with shape (0, 3) that holds
            // only the header.
            if (vertices == null) throw new ArgumentNullException(nameof(vertices));

            int rowCount = vertices.Count;
            string descr = useFloat32 ? "<f4" : "<f8";
            int itemSize = useFloat32 ? 4 : 8;

            byte[] preamble = BuildPreamble(descr, rowCount);

            // Allocate output buffer: preamble + packed doubles/floats
            int dataBytes = checked(rowCount * VertexComponents * itemSize);
            // Example: 1000 float32 rows give a 128-byte preamble plus 1000*3*4 = 12000 data
            // bytes, 12128 bytes in all.
            byte[] output = new byte[preamble.Length + dataBytes];

            // Write preamble
            Buffer.BlockCopy(preamble, 0, output, 0, preamble.Length);
            int offset = preamble.Length;

            // Write vertex data (little-endian, C-order)
            for (int i = 0; i < rowCount; i++)
            {
                double[] v = vertices[i];
                // Components after z are ignored. A null or short row throws, so no partial file
                // is returned.
                if (v == null || v.Length < VertexComponents)
                    throw new ArgumentException($"Vertex at index {i} must have at least {VertexComponents} components (x, y, z).", nameof(vertices));

                for (int c = 0; c < VertexComponents; c++)
                {
                    // The float32 cast rounds each double to the nearest single. Magnitudes beyond
                    // the float range become infinity.
                    if (useFloat32)
                        offset = WriteLittleEndian(output, offset, (float)v[c]);
                    else
                        offset = WriteLittleEndian(output, offset, v[c]);
                }
            }

            return output;
        }

        // ---------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------

        /// <summary>
        /// Constructs the 64-byte-aligned .npy v1.0 preamble + header dict.
        ///
        /// Layout (per NEP 1):
        ///   [0]      0x93              (magic byte)
        ///   [1..5]   'N','U','M','P','Y'
        ///   [6]      0x01 (major version)
        ///   [7]      0x00 (minor version)
        ///   [8..9]   HEADER_LEN (uint16, little-endian)
        ///   [10..]   ASCII dict, space-padded to 64-byte total alignment, ending with '\n'
        /// </summary>
        private static byte[] BuildPreamble(string descr, int rowCount)
        {
            // Build the dict string (without padding)
            string dict = $"{{'descr': '{descr}', 'fortran_order': False, 'shape': ({rowCount}, {VertexComponents}), }}";

            // Total header size must be multiple of 64.
            // Preamble is 10 bytes; the dict+pad fills the rest.
            int unpaddedLen   = PreambleLength + dict.Length + 1; // +1 for trailing '\n'
            // Example: a 62-character dict gives 10 + 62 + 1 = 73. 73 % 64 = 9, so 55 spaces are
            // added, the header is 118 bytes and the preamble is 128.
            int remainder     = unpaddedLen % Alignment;
            int paddingNeeded = remainder == 0 ? 0 : (Alignment - remainder);

            // Build the padded header
            var sb = new StringBuilder(dict.Length + paddingNeeded + 1);
            sb.Append(dict);
            sb.Append(' ', paddingNeeded);
            sb.Append('\n');
            byte[] headerBytes = Encoding.ASCII.GetBytes(sb.ToString());

            // HEADER_LEN is a two-byte field in version 1.0, so the header cannot exceed 65535
            // bytes.
            if (headerBytes.Length > ushort.MaxValue)
                throw new InvalidOperationException($"NPY header length {headerBytes.Length} exceeds the version 1.0 limit of {ushort.MaxValue} bytes.");

            // Assemble preamble
            byte[] preamble = new byte[PreambleLength + headerBytes.Length];
            preamble[0] = MagicByte;
            Encoding.ASCII.GetBytes(MagicText, 0, MagicText.Length, preamble, 1);
            preamble[6] = 0x01; // major version
            preamble[7] = 0x00; // minor version
            // HEADER_LEN is stored low byte first, e.g. 118 is written as 0x76, 0x00.
            preamble[8] = (byte)(headerBytes.Length & 0xFF);
            preamble[9] = (byte)((headerBytes.Length >> 8) & 0xFF);
            Buffer.BlockCopy(headerBytes, 0, preamble, PreambleLength, headerBytes.Length);

            return preamble;
        }

        private static int WriteLittleEndian(byte[] buffer, int offset, float value)
        {
            return WriteLittleEndian(buffer, offset, BitConverter.GetBytes(value));
        }

        private static int WriteLittleEndian(byte[] buffer, int offset, double value)
        {
            return WriteLittleEndian(buffer, offset, BitConverter.GetBytes(value));
        }

        private static int WriteLittleEndian(byte[] buffer, int offset, byte[] bytes)
        {
            // BitConverter uses machine byte order. Reversing on big-endian hosts keeps the data
            // little-endian, as the '<' in descr declares. The array is reversed in place, which
            // is fine because callers pass only fresh GetBytes results.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
            // Returns the next write offset so that successive writes chain.
            return offset + bytes.Length;
        }
    }
}
