using System;
using System.Runtime.InteropServices;
using System.Security;

namespace WelraFenFramework.Extensions
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// The clear text of a secure string; null gives an empty string.
        /// </summary>
        public static string ToPlainString(this SecureString secureString)
        {
            if (secureString == null || secureString.Length == 0) return string.Empty;
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        public static SecureString ToSecureString(this string plainString)
        {
            var secureString = new SecureString();
            foreach (var c in plainString ?? string.Empty) secureString.AppendChar(c);
            secureString.MakeReadOnly();
            return secureString;
        }
    }
}
