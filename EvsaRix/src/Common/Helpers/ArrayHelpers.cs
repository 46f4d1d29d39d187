/*
 * Copies the rest of a stream, from its current position, into a byte array in 16 KB chunks, and
 * returns null if any read or write throws.
 */
using System;
using System.IO;

namespace EvsaRix.Common.Helpers
{
    public static class ArrayHelpers
    {
        public static byte[] ToByteArray(Stream input)
        {
            
            try
            {
                byte[] buffer = new byte[16 * 1024];
                using (MemoryStream ms = new MemoryStream())
                {
                    int read;
                    // Read returns 0 only at the end of the stream.
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    return ms.ToArray();
                }
            }
            catch(Exception ex)
            {
                return null;
            }
            
        }
    }
}
