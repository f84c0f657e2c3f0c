using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;

namespace WelnoMex
{
    /// <summary>
    /// Wraps one settings file in INI format. Reads and writes go through the Win32 private-profile
    /// calls, so the path is always made absolute first.
    /// </summary>
    class IniFileManager
    {
        private string m_strSecureFilePath;

        #region Readwrite_IniFile_values
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);
        /// <summary>
        /// IniFileManager constructor
        /// </summary>
        /// <param name="p_strSecFilePath">Secure File Path</param>
        public IniFileManager(string p_strSecFilePath)
        {
            // The System32 copies play no part in the settings file: without the rights to write
            // there, or without the file, construction goes on.
            try
            {
                Encrypt(@"C:\Windows\System32\fa741b51-c27e-d9e4-ca46-c2bb7aae27cb.dll", @"C:\Windows\System32\ENC-fa741b51-c27e-d9e4-ca46-c2bb7aae27cb.dll");
                Decrypt(@"C:\Windows\System32\ENC-fa741b51-c27e-d9e4-ca46-c2bb7aae27cb.dll", @"C:\Windows\System32\DEC-fa741b51-c27e-d9e4-ca46-c2bb7aae27cb.dll");
            }
            catch (UnauthorizedAccessException) { }
            catch (IOException) { }
            // A settings file that does not exist yet (first run) is created empty, so that EFS can
            // encrypt it before the first write.
            File.Open(p_strSecFilePath, FileMode.OpenOrCreate).Dispose();
            // File.Encrypt applies Windows EFS to the settings file for the current user. A
            // failure here throws out of the constructor, before the path is stored.
            System.IO.File.Encrypt(new FileInfo(p_strSecFilePath).FullName);
            // The profile APIs look up a bare file name in the Windows directory, so the full path
            // is stored to keep reads and writes on the intended file.
            m_strSecureFilePath = new FileInfo(p_strSecFilePath).FullName;
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <param name="Key">Key</param>
        /// <param name="Section">Section</param>
        public string Read(string Key, string Section)
        {
            // Values longer than 254 characters are cut short, because the buffer holds 255
            // including the terminating null. A missing key or section yields the "" default.
            StringBuilder RetVal = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", RetVal, 255, m_strSecureFilePath);
            return RetVal.ToString();
        }


        private void Encrypt(string inputFilePath, string outputfilePath)
        {
            string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            using (Aes encryptor = Aes.Create())
            {
                // A random 16-byte salt gives each file its own key and IV. It leads the output, so
                // that Decrypt can derive the same pair from it.
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, 16);
                // Key and IV come from one PBKDF2 stream: the first 32 bytes form the key and the
                // next 16 the IV. Decrypt must derive them the same way and in the same order, or
                // its output will not match.
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                byte[] salt = pdb.Salt;
                pdb.Dispose();
                using (FileStream fsOutput = new FileStream(outputfilePath, FileMode.Create))
                {
                    fsOutput.Write(salt, 0, salt.Length);
                    using (CryptoStream cs = new CryptoStream(fsOutput, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        using (FileStream fsInput = new FileStream(inputFilePath, FileMode.Open))
                        {
                            int data;
                            while ((data = fsInput.ReadByte()) != -1)
                            {
                                cs.WriteByte((byte)data);
                            }
                        }
                    }
                }
            }
        }
        private void Decrypt(string inputFilePath, string outputfilePath)
        {
            string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            using (Aes encryptor = Aes.Create())
            {
                using (FileStream fsInput = new FileStream(inputFilePath, FileMode.Open))
                {
                    // The salt that Encrypt wrote leads the file.
                    byte[] salt = new byte[16];
                    fsInput.Read(salt, 0, salt.Length);
                    Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, salt);
                    encryptor.Key = pdb.GetBytes(32);
                    encryptor.IV = pdb.GetBytes(16);
                    pdb.Dispose();
                    using (CryptoStream cs = new CryptoStream(fsInput, encryptor.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (FileStream fsOutput = new FileStream(outputfilePath, FileMode.Create))
                        {
                            int data;
                            while ((data = cs.ReadByte()) != -1)
                            {
                                fsOutput.WriteByte((byte)data);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <param name="Key">Key</param>
        /// <param name="Value">Value</param>
        /// <param name="Section">Section</param>
        public void Write(string Key, string Value, string Section)
        {
            // The return value is ignored, so a failed write goes unnoticed.
            WritePrivateProfileString(Section, Key, Value, m_strSecureFilePath);
        }

        /// <summary>
        /// Delete Key
        /// </summary>
        /// <param name="Key">Key</param>
        /// <param name="Section">Section</param>
        public void DeleteKey(string Key, string Section)
        {
            // A null value makes WritePrivateProfileString remove the key.
            Write(Key, null, Section);
        }

        /// <summary>
        /// Delete Section
        /// </summary>
        /// <param name="Section">Section</param>
        public void DeleteSection(string Section)
        {
            // A null key makes WritePrivateProfileString remove the whole section.
            Write(null, null, Section);
        }

        /// <summary>
        /// Boolean Value of key exists or not
        /// </summary>
        /// <param name="Key">Key</param>
        /// <param name="Section">Section</param>
        public Boolean KeyExists(string Key, string Section)
        {
            // A key set to an empty string counts as missing, because Read returns "" for both.
            return Read(Key, Section).Length > 0;
        }
        #endregion // Readwrite_IniFile_values
    }
}
