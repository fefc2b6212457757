/*
 * Calls CommitEdit twice so that both a pending cell edit and the row edit around it are
 * committed.
 */
using System.Windows.Controls;

namespace RpgMakerSaveEdit
{
	internal static class WpfExtensions
	{
		public static void ForceCommitEdit(this DataGrid dataGrid)
		{
			dataGrid.CommitEdit();
			dataGrid.CommitEdit();
		}
	}
}
