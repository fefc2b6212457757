using System.Text;

namespace RpgMakerSaveEdit
{
	public static class Encoding
    {
		/// <summary>
		/// UTF-8 encoding that doesn't prepend a BOM and doesn't throw on invalid bytes.
		/// </summary>
        public static System.Text.Encoding Utf8 { get; } = new UTF8Encoding(false, false);

        /// <summary>
        /// Characters outside ASCII become '?' when encoding or decoding.
        /// </summary>
        public static System.Text.Encoding Ascii { get; } = new ASCIIEncoding();
    }
}
