/*
 * Exposes a start and an end position, each a long.
 */
namespace RpgMakerSaveEdit.Vx
{
    public interface IPatchableRbValue
    {
        long StartPosition { get; }
        long EndPosition { get; }
    }
}
