/*
 * Presents an RbInteger as a named game value. Reading or writing Value goes straight to the
 * wrapped RbInteger, so an edit in the grid changes the decoded data itself. The two-argument
 * constructor leaves Group unset; because it has a setter, it can be assigned later.
 */
using RpgMakerSaveEdit.Editing;

namespace RpgMakerSaveEdit.Vx
{
    /// <summary>
    /// Makes RbInteger usable to display as IGameValue.
    /// </summary>
    public class RbIntegerProxy : IGameValue<int>
    {
        public RbIntegerProxy(string name, RbInteger proxiedValue)
        {
            Name = name;
            ProxiedValue = proxiedValue;
        }

        public RbIntegerProxy(string name, GameValueGrouping group, RbInteger proxiedValue)
        {
            Name = name;
            Group = group;
            ProxiedValue = proxiedValue;
        }

        public string Name { get; }

        public GameValueGrouping Group { get; set; }

        public int Value { get => ProxiedValue.Value; set => ProxiedValue.Value = value; }

        public RbInteger ProxiedValue { get; }
    }
}
