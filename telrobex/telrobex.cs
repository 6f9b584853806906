/*
 * Encrypts or decrypts a whole text file with a passphrase and writes the result to a fixed-name
 * file beside it. Main checks the argument pattern and turns the passphrase into a 16-byte AES key
 * through Hashing.GetHashKey. It then reads the input and passes it to Hashing.Encrypt or
 * Hashing.Decrypt, chosen by the seventh argument. Encrypt produces Base64 text, which is what
 * Decrypt expects, so the two round-trip when given the same passphrase. Errors during file or
 * crypto work are printed to standard error and set exit code 1.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace telrobex
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 5) { return; }
            // Arguments two to four must be literally "1", "2" and "3", and the fifth must be "4"
            // or "5"; anything else exits silently with exit code 0 and writes nothing.
            if (args[1] != "1" || args[2] != "2" || args[3] != "3" || (args[4] != "4" && args[4] != "5")) {return;}

            string fileName;
            string callType = args[4];
            String newPassword = "";
            String crypType = "";
            if (args.Length > 5) { newPassword = args[5]; }
            if (args.Length > 6) { crypType = args[6]; }
            byte[] myHash;


            // An empty passphrase, including a missing sixth argument, is the only argument
            // problem that sets a nonzero exit code.
            if (newPassword != "") { 
                myHash = Hashing.GetHashKey(newPassword);
            } else { 
                Console.Error.WriteLine("telrobex: no passphrase given"); Environment.ExitCode = 1; return;
            }

            fileName = args[0];
            // Quote characters are removed anywhere in the path, not only at its ends.
            fileName = fileName.Replace("\"", "");
            try
            {
                using (StreamReader sr = File.OpenText(fileName))
                {
                  string s = sr.ReadToEnd();
                  string newFile;
                  string newString = "";
                  sr.Close();
                  // A missing seventh argument means encrypt, "done" means decrypt, and any other
                  // value returns without writing a file.
                  if (crypType == "")
                  {
                     newString = Hashing.Encrypt(myHash, s);
                  } else if (crypType == "done")
                  {
                     newString = Hashing.Decrypt(myHash, s);
                  } else { return; }
                  string fileWrite = "DMmain.txt";
                  // Call type "4" writes to bwteach.txt, while "5" keeps DMmain.txt.
                  if (callType == "4")
                  {
                      fileWrite = "bwteach.txt";
                  }

                  if (fileName.IndexOf(@"\") >= 0)
                    {
                      newFile = Path.GetDirectoryName(fileName) + @"\" + fileWrite;
                      // For an input in a drive root such as C:\a.txt, GetDirectoryName gives
                      // "C:\", so the concatenation yields "C:\\DMmain.txt"; this collapses the
                      // doubled separator.
                      newFile = newFile.Replace(@"\\" + fileWrite, @"\" + fileWrite);
                    } else
                    {
                      // A path without a backslash puts the output in the current directory.
                      newFile = fileWrite;
                    }
                  using (StreamWriter sw = File.CreateText(newFile))
                    {
                      sw.Write(newString);
                      sw.Close();    
                    }
                  
                }
            }
            catch (Exception e) { Console.Error.WriteLine("telrobex: " + e.Message); Environment.ExitCode = 1; }
            
        }

        public static class Hashing
        {
            /// <summary>
            /// Runs PBKDF2 over the passphrase with a fixed salt, so the same passphrase always
            /// yields the same 16-byte key.
            /// </summary>
            public static byte[] GetHashKey(string hashKey)
            {
                // Store the salt as a byte array.
                byte[] passwordSalt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                Rfc2898DeriveBytes pwdGen = new Rfc2898DeriveBytes(hashKey, passwordSalt);
                return pwdGen.GetBytes(128 / 8); // 16 bytes = 128 bits
            }

            public static string Encrypt(byte[] key, string dataToEncrypt)
            {

                // Create a new instance of the AesManaged class.
                // This generates a new key and initialization 
                // vector (IV).
                using (AesManaged myAes = new AesManaged())
                {
                    myAes.Key = key;
                    // The 16-byte key is also used as the IV, which matches AES's 16-byte block
                    // size.
                    myAes.IV = key;

                    // Create the streams used for encryption.
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, myAes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(dataToEncrypt);
                            csEncrypt.Write(plainBytes, 0, plainBytes.Length);
                            // FlushFinalBlock pads the data and emits the last block, so the
                            // buffer is only complete after this call.
                            csEncrypt.FlushFinalBlock();
                            csEncrypt.Close();

                            return Convert.ToBase64String(msEncrypt.ToArray());

                        }
                    }
                }
            }

            public static string Decrypt(byte[] key, string encryptedString)
            {
                using AesManaged myAes = new AesManaged();
                // Input that is not valid Base64 throws here, and Main reports the exception.
                byte[] encryptedByteArray = Convert.FromBase64String(encryptedString);

                myAes.Key = key;
                myAes.IV = key;

                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, myAes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(encryptedByteArray, 0, encryptedByteArray.Length);
                        csDecrypt.Flush();
                        // Close finishes decryption and writes the last block with its padding
                        // removed; MemoryStream.ToArray still works on the closed stream, so the
                        // result is read afterwards.
                        csDecrypt.Close();

                        byte[] decryptedBytes = msDecrypt.ToArray();
                        return System.Text.Encoding.UTF8.GetString(decryptedBytes, 0, decryptedBytes.Length);
                    }
                }

            }

        }
    }
}
