/*
 * Contract for a named, grouped game value that editors read and write.
 */
namespace RpgMakerSaveEdit.Editing
{
    public interface IGameValue<TValue>
    {
        string Name { get; }
        GameValueGrouping Group { get; }
        TValue Value { get; set; }
    }
}
