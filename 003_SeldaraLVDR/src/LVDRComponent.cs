using System;
using System.Security.Cryptography;
using System.Text;

namespace Seldara.LVDR {
  public class LVDRComponent {
    static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Seldara.LVDR.LVDRComponent"));

    /// <summary>
    /// Encrypts a password for the database. The same text always gives the same result, so a
    /// stored password can be compared with Encrypt(password). Every caller passes flag false.
    /// </summary>
    public static string Encrypt(string text, bool flag = false) {
      return Convert.ToBase64String(Crypt(Encoding.UTF8.GetBytes(text), true));
    }

    public static string Decrypt(string text, bool flag = false) {
      return Encoding.UTF8.GetString(Crypt(Convert.FromBase64String(text), false));
    }

    static byte[] Crypt(byte[] data, bool encrypt) {
      using (Aes aes = Aes.Create()) {
        aes.Key = key;
        aes.IV = new byte[16];
        using (ICryptoTransform t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
          return t.TransformFinalBlock(data, 0, data.Length);
      }
    }
  }
}
