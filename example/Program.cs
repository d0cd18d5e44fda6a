/*
 * Runs a one-file demo of ZaltalinParser with a fresh random 256-bit key and 128-bit IV, writing
 * FILE.enc, FILE.iv and FILE.dec beside the source.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
namespace com.bratanix
{
    // Encrypts the file named on the command line, decrypts it back with both ZaltalinShow forms,
    // round-trips its bytes in memory, and prints what each call gave.
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- FILE");
                return 1;
            }
            ZaltalinParser parser = new ZaltalinParser();
            // The key is never saved, so the .enc file from this run cannot be decrypted by a
            // later run.
            byte[] key = RandomNumberGenerator.GetBytes(32);
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            string src = args[0], enc = src + ".enc", ivfile = src + ".iv", dec = src + ".dec";
            byte[] original = File.ReadAllBytes(src);
            File.WriteAllBytes(ivfile, iv);
            Console.WriteLine("ZaltalinHide -> " + enc + ": " + parser.ZaltalinHide(src, enc, key, iv));
            Console.WriteLine("ZaltalinShow, IV bytes -> " + dec + ": " + parser.ZaltalinShow(enc, dec, key, iv)
                + ", equals original: " + Same(dec, original));
            // Deleting the first output means the next equality check passes only if the IV-file
            // call writes dec itself.
            File.Delete(dec);
            Console.WriteLine("ZaltalinShow, IV file " + ivfile + " -> " + dec + ": " + parser.ZaltalinShow(enc, dec, key, ivfile)
                + ", equals original: " + Same(dec, original));
            byte[] shown = parser.ZaltalinMemShow(parser.ZaltalinMemHide(original, key, iv), key, iv);
            // A null from ZaltalinMemShow prints false instead of making SequenceEqual throw.
            Console.WriteLine("ZaltalinMemHide/ZaltalinMemShow, equals original: " + (shown != null && shown.SequenceEqual(original)));
            return 0;
        }
        static bool Same(string file, byte[] original)
        {
            // A missing output counts as a mismatch, not an exception.
            return File.Exists(file) && File.ReadAllBytes(file).SequenceEqual(original);
        }
    }
}
