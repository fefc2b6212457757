/*
 * Byte range of a value that was read: the position where its entry starts and the position just
 * after it ends.
 */
namespace RpgMakerSaveEdit.Vx
{
    public class Offset
    {
        public Offset(long startPosition, long endPosition)
        {
            StartPosition = startPosition;
            EndPosition = endPosition;
        }

        public long StartPosition { get; }

        public long EndPosition { get; }
    }
}
