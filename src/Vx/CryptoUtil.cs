/*
 * XORs the bytes in place with the key's bytes, lowest byte first. After every four bytes the key
 * becomes key*7+3, so running the same call again with the same key restores the data.
 */
namespace RpgMakerSaveEdit.Vx
{
    public static class CryptoUtil
    {

        public static void XorBytes(byte[] bytes, int localKey)
        {
            var j = 0;
            for (var i = 0; i < bytes.Length; ++i)
            {
                if (j == 4)
                {
                    j = 0;
                    localKey *= 7;
                    localKey += 3;
                }
                bytes[i] ^= (byte)(localKey >> (j * 8));
                j++;
            }
        }
    }
}
