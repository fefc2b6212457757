using RpgMakerSaveEdit.Editing;

using System.Collections.Generic;

namespace RpgMakerSaveEdit
{
	/// <summary>
	/// Base for each save format; Save writes the edited values back to File.
	/// </summary>
	public abstract class SavedGame
    {
        public IFile File { get; }

        /// <summary>
        /// Gets whether the variables are editable for this kind of saved game.
        /// </summary>
        public abstract bool CanEditVariables { get; }

        protected SavedGame(IFile file)
        {
            File = file;
        }

		public abstract void Save();

        public abstract IReadOnlyList<IGameValue<int>> GetParty();

        /// <summary>
        /// Gets the game's variables, if the saved game supports editing variables.
        /// </summary>
        /// <remarks>
        /// You should call <see cref="CanEditVariables"/> to check if variables can be edited before calling this method.
        /// </remarks>
        public abstract GameVariables GetVariables();

		/// <summary>
		/// Problems are added to errorMessagesOut instead of thrown, so a partly readable save
		/// still lists its items.
		/// </summary>
		public abstract IReadOnlyList<IGameValue<int>> GetItems(IList<string> errorMessagesOut);
	}
}
