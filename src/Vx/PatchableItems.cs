/*
 * Pairs decoded items with the byte range they were read from, exposing that range as
 * StartPosition and EndPosition for IPatchableRbValue.
 */
using RpgMakerSaveEdit.Editing;

namespace RpgMakerSaveEdit.Vx
{
    public class PatchableItems : IPatchableRbValue
    {
        public PatchableItems(Offset originalOffset, RpgItems items)
        {
            OriginalOffset = originalOffset;
            Items = items;
        }

        public Offset OriginalOffset { get; }

        public RpgItems Items { get; }

        public long StartPosition => OriginalOffset.StartPosition;

        public long EndPosition => OriginalOffset.EndPosition;
    }
}
