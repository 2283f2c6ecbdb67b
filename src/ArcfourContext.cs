/*
 * RC4 keystream state: two indices and a 256-byte permutation.
 */
namespace obberio
{
    class ArcfourContext
    {
        public uint IndexI;
        public uint IndexJ;
        public byte[] state;

        public ArcfourContext()
        {
            state = new byte[256];
        }
    }
}
