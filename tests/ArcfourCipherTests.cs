/*
 * Checks Samples.Arcfour against fixed RC4 output for key "Key" and text "Plaintext", and that a
 * second pass with the same key restores the text.
 */
using System.Text;
using Xunit;

namespace obberio.Tests
{
    public class ArcfourCipherTests
    {
        [Fact]
        public void MatchesPublishedVectorAndDecryptsWithSameKey()
        {
            byte[] plain = Encoding.ASCII.GetBytes("Plaintext");
            byte[] encrypted = Samples.Arcfour("Key", plain);
            Assert.Equal(new byte[] { 0xBB, 0xF3, 0x16, 0xE8, 0xD9, 0x40, 0xAF, 0x0A, 0xD3 }, encrypted);
            Assert.Equal(plain, Samples.Arcfour("Key", encrypted));
        }
    }
}
