/*
 * Chooses the save-game reader by file extension, ignoring case: .rmmzsave and .rpgsave go to the
 * Mv readers, while .rvdata, .rvdata2 and .rxdata go to the Vx ones. A null extension or any other
 * extension throws NotSupportedException.
 */
using Mv = RpgMakerSaveEdit.Mv;
using Vx = RpgMakerSaveEdit.Vx;

using System;
using System.Diagnostics.CodeAnalysis;

namespace RpgMakerSaveEdit
{
	public static class SavedGameFactory
	{
		public static SavedGame Create(IFile file)
		{
			var extension = file.Extension?.ToLowerInvariant();
			switch (extension)
			{
				case ".rmmzsave":
					return Mv.MzSavedGame.Create(file);
				case ".rpgsave":
					return Mv.MvSavedGame.Create(file);
				case ".rvdata":
					return Vx.VxSavedGame.Create(file);
				case ".rvdata2":
					return Vx.VxAceSavedGame.Create(file);
				case ".rxdata":
					return Vx.XpSavedGame.Create(file);
				default:
					throw new NotSupportedException($"Can't edit files of type {extension}.");
			}
		}
	}
}
