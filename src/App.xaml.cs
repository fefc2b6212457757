/*
 * Opens the editor at startup. It first registers a handler that writes any unhandled exception to
 * the system event log. The save file is the first command-line argument if that names an existing
 * file; otherwise the user picks one in an open-file dialog. The main window is then built on that
 * file, and any error while loading goes to the error window.
 */
using RpgMakerSaveEdit.FileSystem;

using Microsoft.Win32;

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;

namespace RpgMakerSaveEdit
{
	[ExcludeFromCodeCoverage]
	public partial class App
	{
		private void OnStartup(object sender, StartupEventArgs e)
		{
			this.InitializeComponent();
            AppDomain.CurrentDomain.UnhandledException += LogException;

			string filePath;
			if (e.Args.Length > 0 && File.Exists(e.Args[0]))
			{
				filePath = e.Args[0];
			}
			else
			{
				var dialog = new OpenFileDialog()
				{
					Filter = "RPG Maker Save File|*.rpgsave;*.rmmzsave;*.rvdata;*.rvdata2;*.rxdata"
				};
				// ShowDialog returns a nullable bool, so both false and null count as a cancel,
				// and the application shuts down.
				if (dialog.ShowDialog() != true)
				{
					this.Shutdown();
					return;
				}
				filePath = dialog.FileName;
			}

            try
            {
                var file = new FileAdapter(filePath);
                var mainWindow = new MainWindow(file);
                mainWindow.Show();
            }
            catch (Exception exception)
            {
                ErrorLog.Write(exception);
            }
		}

        private static void LogException(object sender, UnhandledExceptionEventArgs args)
        {
            Log.LogException(args.ExceptionObject);
        }
	}
}
