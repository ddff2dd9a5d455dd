using System;
using System.Security.Cryptography;
using System.Text;

namespace DorroVik
{
    /// <summary>The hash that the update service is sent with a request: MD5 of the code, in upper-case hex.</summary>
    public static class Hash
    {
        public static string GetMD5Hash(int code)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(code.ToString()))).Replace("-", "");
        }
    }
}
