/*
 * Computes a 16-bit CRC over a byte array using a 256-entry lookup table that the constructor
 * builds once from the polynomial constant. Checksum calls only read that table and the starting
 * value, so one instance can be reused across inputs.
 */
using System;
using System.Text;

namespace Bralavia.Database
{
    public class Crc16Ccitt
    {
        const ushort poly = 4129;
        ushort[] table = new ushort[256];
        ushort initialValue = 0;

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The index is the register's high byte XORed with the next data byte, so it is
                // always 0 to 255; the cast truncates the int shift result back to 16 bits.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            // The byte order of the result follows the platform endianness used by BitConverter.
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            ushort temp, a;

            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                // Each entry is the register after shifting byte i through eight
                // polynomial-division steps from zero, so entry 0 stays 0.
                a = (ushort)(i << 8);

                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }

                table[i] = temp;
            }

        }

    }
}
