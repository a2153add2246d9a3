using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace SelroTro.Ogolne
{
    /// <summary>
    /// Encrypted setting values (e.g. the shop API login and password, AppSettings xpApiUzytkownik / xpApiHaslo):
    /// AES-256-CBC of the UTF-8 text with the key from AppSettings "SzyfrowanieKlucz" (32 bytes, base64); a value is
    /// base64 of the 16-byte IV followed by the cipher text.
    /// </summary>
    public class SzyfrowanieDeszyfrowanie
    {
        static byte[] Klucz()
        {
            string k = ConfigurationManager.AppSettings.Get("SzyfrowanieKlucz");
            if (string.IsNullOrEmpty(k))
                throw new ConfigurationErrorsException("Brak klucza szyfrowania (appSettings SzyfrowanieKlucz)");
            return Convert.FromBase64String(k);
        }

        public string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            byte[] data = Convert.FromBase64String(value);
            using (var aes = Aes.Create())
            {
                aes.Key = Klucz();
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (var d = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(d.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
