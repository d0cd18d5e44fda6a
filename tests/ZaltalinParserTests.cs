/*
 * xUnit tests compare ZaltalinParser with the platform AES, each test getting a fresh random key,
 * IV and temporary directory that Dispose deletes recursively. Reference computes the expected
 * ciphertext directly, as CBC with the shared IV or as ECB with PKCS7. Encrypted writes the
 * plaintext to a file and hides it, which is the starting point for the file tests.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;
namespace com.bratanix
{
    public class ZaltalinParserTests : IDisposable
    {
        readonly ZaltalinParser parser = new ZaltalinParser();
        readonly byte[] key = RandomNumberGenerator.GetBytes(32);
        readonly byte[] iv = RandomNumberGenerator.GetBytes(16);
        /// <summary>
        /// Twenty bytes is not a multiple of the 16-byte AES block, so PKCS7 pads it to 32 bytes of
        /// ciphertext.
        /// </summary>
        readonly byte[] plain = Encoding.UTF8.GetBytes("twenty bytes of text");
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }
        string Path(string name)
        {
            return System.IO.Path.Combine(dir, name);
        }
        byte[] Reference(CipherMode mode)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                // EncryptCbc also defaults to PKCS7, so both branches pad alike, and ECB takes no
                // IV.
                return mode == CipherMode.CBC ? aes.EncryptCbc(plain, iv) : aes.EncryptEcb(plain, PaddingMode.PKCS7);
            }
        }
        string Encrypted()
        {
            File.WriteAllBytes(Path("plain"), plain);
            Assert.True(parser.ZaltalinHide(Path("plain"), Path("enc"), key, iv));
            return Path("enc");
        }

        [Fact]
        public void MemHide_matches_reference_aes_in_the_given_mode()
        {
            Assert.Equal(Reference(CipherMode.CBC), parser.ZaltalinMemHide(plain, key, iv));
            Assert.Equal(Reference(CipherMode.ECB), parser.ZaltalinMemHide(plain, key, iv, CipherMode.ECB));
        }

        [Fact]
        public void MemHide_returns_null_for_empty_src_or_a_key_size_aes_refuses()
        {
            Assert.Null(parser.ZaltalinMemHide(new byte[0], key, iv));
            // Ten bytes is not an AES key size (16, 24 or 32), so null is expected rather than an
            // exception.
            Assert.Null(parser.ZaltalinMemHide(plain, new byte[10], iv));
        }

        [Fact]
        public void MemShow_round_trips_and_returns_null_for_a_wrong_key()
        {
            byte[] hidden = parser.ZaltalinMemHide(plain, key, iv);
            Assert.Equal(plain, parser.ZaltalinMemShow(hidden, key, iv));
            // A different key almost surely gives invalid padding, which the test expects to come
            // back as null.
            Assert.Null(parser.ZaltalinMemShow(hidden, RandomNumberGenerator.GetBytes(32), iv));
        }

        [Fact]
        public void Hide_writes_reference_ciphertext_and_fails_on_unreadable_src_or_unwritable_dst()
        {
            Assert.Equal(Reference(CipherMode.CBC), File.ReadAllBytes(Encrypted()));
            Assert.False(parser.ZaltalinHide(Path("missing"), Path("out"), key, iv));
            Assert.False(parser.ZaltalinHide(Path("plain"), Path("no/such/dir"), key, iv));
            // Writes to /dev/full always fail, so this link makes dst openable but unwritable, and
            // the next assertion expects the failed output gone.
            File.CreateSymbolicLink(Path("full"), "/dev/full");
            Assert.False(parser.ZaltalinHide(Path("plain"), Path("full"), key, iv));
            Assert.False(File.Exists(Path("full")));
        }

        [Fact]
        public void Show_with_iv_bytes_round_trips()
        {
            string enc = Encrypted();
            Assert.True(parser.ZaltalinShow(enc, Path("dec"), key, iv));
            Assert.Equal(plain, File.ReadAllBytes(Path("dec")));
        }

        [Fact]
        public void Show_with_iv_file_round_trips_and_leaves_dst_alone_for_an_iv_file_not_16_bytes()
        {
            string enc = Encrypted();
            File.WriteAllBytes(Path("iv"), iv);
            Assert.True(parser.ZaltalinShow(enc, Path("dec"), key, Path("iv")));
            Assert.Equal(plain, File.ReadAllBytes(Path("dec")));
            // One appended byte gives a 17-byte IV file, which must fail before dst is created.
            File.WriteAllBytes(Path("iv"), [.. iv, 0]);
            Assert.False(parser.ZaltalinShow(enc, Path("dec2"), key, Path("iv")));
            Assert.False(File.Exists(Path("dec2")));
        }
    }
}
