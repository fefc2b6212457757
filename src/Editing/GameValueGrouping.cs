namespace RpgMakerSaveEdit.Editing
{
    /// <summary>
    /// Used to group formatting of game values.
    /// </summary>
    public class GameValueGrouping
    {
        public GameValueGrouping(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Groups have no equality defined on Name, so they compare by reference.
        /// </summary>
        public string Name { get; private set; }
    }
}
