/*
 * Implements the RC4 (ARCFOUR) stream cipher on an ArcfourContext that all three methods share.
 * arcfour_init builds the 256-byte permutation from the key, arcfour_byte steps it to give one
 * keystream byte, and arcfour_encrypt XORs a buffer with successive keystream bytes. Init must
 * come first, and every call advances the context, so decrypting means re-initialising with the
 * same key and repeating the call sequence.
 */
namespace obberio
{
    class ArcfourCipher
    {
        //*************************
        public void arcfour_init(ref ArcfourContext ctx, ref byte[]key, int key_len)
        {
            uint i;
            uint j;
            uint k;
            uint tmp;
            ctx.IndexI = 0;
            ctx.IndexJ = 0;
            byte[] state = ctx.state;
            int index = 0;
            while(index < 256){
                state[index] = (byte)index;
                index++;
            }
            j = 0;
            k = 0;
            index =0;
            while (index < 256){
                tmp = state[index];
                // The key is reused cyclically through j, so key_len must be at least 1 and no
                // larger than key.Length.
                k = (k + key[j] + tmp) & 0xff;
    			
                i = state[k];
                state[k] = (byte)tmp;
                state[index] = (byte)i;
    			
                j = j + 1;
                if (j >= key_len) {
                    j = 0;
                }
                index++;
            }
        }
        //*************************
        public byte arcfour_byte(ref ArcfourContext ctx)
        {
            uint x;
            uint y;
            uint sx, sy;
            byte[] state = ctx.state;
            x = (ctx.IndexI + 1) & 0xff;
            sx = state[x];
            y = (sx + ctx.IndexJ) & 0xff;
            sy = state[y];
            //次回の呼び出しに向けて値を退避  
            ctx.IndexI = x;
            ctx.IndexJ = y;
            state[y] = (byte)sx;
            state[x] = (byte)sy;
            // The swaps go through the local alias, so they change ctx.state itself and carry over
            // to the next call.
            return (state[(sx + sy) & 0xff]);
        }
        //*************************
        public byte[] arcfour_encrypt(ref ArcfourContext ctx, ref byte[] src, int len)
        {
            uint i;
            byte[] dst = new byte[len];
            for (i = 0; i < len; i++) {
                dst[i] = (byte)(src[i] ^ arcfour_byte(ref ctx));
            }
            return dst;
        }

    }
}
