using System;
using System.IO;
using System.Security.Cryptography;
namespace com.bratanix
{
    public class ZaltalinParser
    {
        byte[] DEF_KEY = new byte[]{0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /**
     * Some methods parameters do accept NULL as value.
     * Some cannot and meaningfull values must be used.
     * 
     * This snippet implements Rijndael encryption/decryption algorithm
     * (aka AES) in CBC mode.
     *
    */

        /**
         *  generic encryption(true)/decryption(false) procedure with file input
         *  retuns array of bytes
         *  src = source filename and path
         *  key, iv and mode are mandatory
     */
        private byte[] inner_file(bool encrypt, String src, byte[] key, byte[] iv, CipherMode mode)
        {
            // Any failure to open or read src is swallowed and reported as null.
            FileStream fs = null;
            byte[] out_bytes = null;
            try
            {
                fs = File.OpenRead(src);
                byte[] buff = new byte[fs.Length];
                // The whole file is read in a single call. A short read leaves out_bytes null
                // rather than processing partial data. The int cast limits the file to what fits
                // in an int.
                if (fs.Read(buff, 0, (int)(fs.Length)) == fs.Length)
                    out_bytes = inner(encrypt, buff, key, iv, mode);
            }
            catch
            {
                // NO NEED FOR SPECIAL HANDLING
            }
            finally
            {
                // ALWAYS RELEASE FILE HANDLE
                if (fs != null)
                    fs.Close();
            }
            return out_bytes;
        }
        /*
     *  generic encryption(true)/decryption(false) procedure with bytes input
     *  retuns array of encrypted/decrypted bytes
     *  src = array of bytes
     *  key, iv, and mode are mandatory
    */
        private byte[] inner(bool encrypt, byte[] src, byte[] key, byte[] iv, CipherMode mode)
        {
            bool success = false;
            byte[] out_bytes = null; //Default - If an error occurs the function returns null.
            // Null or empty src or key returns null, never an empty array. A null or wrongly sized
            // iv throws at the IV assignment and also ends in null.
            if (src != null && src.Length != 0 && key != null && key.Length != 0)
            {
                try
                {
                    using (AesManaged aesAlg = new AesManaged())
                    {
                        aesAlg.Mode = mode;
                        // KeySize is given in bits.
                        aesAlg.KeySize = key.Length * 8;
                        aesAlg.Key = key;
                        aesAlg.IV = iv;
                        // Create an encryptor or decryptor to perform the stream transform.
                        using (ICryptoTransform cryptor = encrypt ? aesAlg.CreateEncryptor() : aesAlg.CreateDecryptor())
                        {
                            // Create the streams used for encryption.
                            MemoryStream ms = encrypt ? new MemoryStream() : new MemoryStream(src);
                            // for encryption the ms is empty. all data come thru write calls.
                            // for decryption the ms is already filled with all data.
                            using (CryptoStream crypto_stream = new CryptoStream(ms, cryptor, encrypt ? CryptoStreamMode.Write : CryptoStreamMode.Read))
                            {
                                if (encrypt)
                                {
                                    crypto_stream.Write(src, 0, src.Length);
                                    // extremely important for the algorithm to encrypt all given data.
                                    crypto_stream.FlushFinalBlock();
                                    // FlushFinalBlock must run before ToArray, or the padded last
                                    // block is still held in the transform and missing from the
                                    // output.
                                    out_bytes = ms.ToArray();
                                }
                                else
                                {
                                    byte[] buff = new byte[src.Length];
                                    int total = 0, read;
                                    // Decrypted output is never longer than the ciphertext, so a
                                    // buffer of src.Length is enough. Read may return fewer bytes
                                    // than asked, so the loop keeps going until the buffer is full
                                    // or Read returns 0.
                                    while (total < buff.Length && (read = crypto_stream.Read(buff, total, buff.Length - total)) > 0)
                                        total += read;
                                    // Trims the padding space. For example, a 20-byte plaintext
                                    // under PKCS7 gives 32 bytes of ciphertext, so total ends at
                                    // 20 and the last 12 buffer bytes are dropped.
                                    out_bytes = new byte[total];
                                    Array.Copy(buff, out_bytes, total);
                                }
                            }
                        }
                    }
                    // success is set only after every using block has been disposed, so an
                    // exception raised during disposal still yields null.
                    success = true;
                }
                catch
                {
                    // NO NEED FOR SPECIFIC HANDLING
                    // WE WANT A QUIET FUNCTION .. ALWAYS CLEAN RESOURCES. 
                }
            }
            // The procedure retuns the encrypted/decrypted bytes on success and NULL on failure
            if (!success)
                return null;
            else
                return out_bytes;
        }
        /*MEM STRING ENCRYPTION*/
        /**
      * Memory bytes Encrypt method
      * Returns bytes on success, NULL instead
      * @param	src	Bytes to be encrypted
      * @param	key	Bytes of the encryption key
      * @param	iv	Bytes of the encryption initialization vector
      * @param	mode	the preferred encryption mode. Defaults to CBC
     */
        public byte[] ZaltalinMemHide(byte[] src, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            return inner(true, src, key, iv, mode);
        }
        /**
     * Memory bytes Decrypt method
     * Returns bytes on success, NULL instead
     * @param	src	Bytes to be decrypted
     * @param	key	Bytes of the decryption key
     * @param	iv	Bytes of the decryption inicialization vector
     * @param	mode	the preferred encryption mode. Defaults to CBC
     */
        public byte[] ZaltalinMemShow(byte[] src, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            return inner(false, src, key, iv, mode);
        }
        /*FILE ENCRYPTION*/
        /**
     * File Encrypt method
     * Returns True on success, False instead
     * @param	src	Source filename to be encrypted
     * @param	dst	Destination filename for encrypted text
     * @param	key	Bytes of the encryption key
     * @param	iv	Bytes of the encryption initialization vector
     * @param	mode	the preferred encryption mode. Defaults to CBC
     */
        public bool ZaltalinHide(string src, String dst, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            byte[] bdst = inner_file(true, src, key, iv, mode);
            // Return true on success, false instead
            return (bdst != null ? create_output_file(dst, bdst) : false);
        }
        /**
     * File Decrypt method
     * Returns True on success, False instead
     * @param	src	Source filename to be decrypted
     * @param	dst	Destination filename for decrypted text
     * @param	key	Bytes of the decryption key
     * @param	iv	Bytes of the decryption inicialization vector. Mandatory
     * @param	mode	the preferred encryption mode. Defaults to CBC
     */
        public bool ZaltalinShow(string src, string dst, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            // ZaltalinHide has no such upfront check. There, a bad argument surfaces as a null from
            // inner_file.
            if (String.IsNullOrEmpty(src) || String.IsNullOrEmpty(dst) || key == null || key.Length == 0 || iv == null || iv.Length == 0)
                return false;
            byte[] bdst = inner_file(false, src, key, iv, mode);
            // Return true on success, false instead
            return (bdst != null ? create_output_file(dst, bdst) : false);
        }
        public bool ZaltalinShow(string src, string dst, byte[] key, string ivfile, CipherMode mode = CipherMode.CBC)
        {
            FileStream fs = null;
            byte[] iv = new byte[16];
            if (String.IsNullOrEmpty(src) || String.IsNullOrEmpty(dst) || key == null || key.Length == 0 || String.IsNullOrEmpty(ivfile))
                return false;
            // Get the IV key info for the decryption from its respective file
            try
            {
                fs = File.OpenRead(ivfile);
                // The IV file must be exactly 16 bytes, one AES block. Any other length returns
                // false without touching src or dst.
                if (fs.Length == 16 && fs.Read(iv, 0, 16) == 16)
                {
                    byte[] bdst = inner_file(false, src, key, iv, mode);
                    // Return true on success, false instead
                    if (bdst != null)
                        return create_output_file(dst, bdst);
                }
            }
            catch
            {
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return false;
        }
        private static bool create_output_file(String dst, byte[] bdst)
        {
            FileStream fdst = null;
            bool success = false, create_ok = false;
            try
            {
                // File.Create overwrites an existing dst. create_ok records that the file now
                // exists on disk.
                fdst = File.Create(dst);
                create_ok = true;
                fdst.Write(bdst, 0, bdst.Length);
                // Close flushes the buffered bytes, so a failed write (a full disk) is caught here.
                fdst.Close();
                success = true;
            }
            catch
            {
                // Only a file this method created is deleted. If Create itself failed, whatever
                // was already at dst is left alone. The handle is closed first, as an open file
                // cannot be deleted on every system.
                if (create_ok)
                {
                    fdst.Close();
                    File.Delete(dst);
                }
            }
            finally
            {
                // ALWAYS RELEASE FILE HANDLE
                if (fdst != null)
                    fdst.Close();
            }
            return success;
        }
    }
}
