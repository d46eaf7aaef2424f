using System;
using System.IO;

public static class CryptoHelp
{
    // The MD5 of the rest of the stream, in lower-case hex.
    public static string MD5(Stream stream)
    {
        using (var md5 = System.Security.Cryptography.MD5.Create())
        {
            return Convert.ToHexStringLower(md5.ComputeHash(stream));
        }
    }

    public static string MD5(byte[] bytes, int offset, int count)
    {
        using (var md5 = System.Security.Cryptography.MD5.Create())
        {
            return Convert.ToHexStringLower(md5.ComputeHash(bytes, offset, count));
        }
    }
}
