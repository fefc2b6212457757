/*
 * Shows error text in one shared window that is created on first use. Write turns its argument
 * into text and ignores null or empty text. It queues the append on the application dispatcher, so
 * callers need not be on the UI thread. Each message is appended and scrolled into view.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace RpgMakerSaveEdit
{
	/// <summary>
	/// Interaction logic for ErrorLog.xaml
	/// </summary>
	public partial class ErrorLog : Window
	{
		private static ErrorLog Instance
		{
            [ExcludeFromCodeCoverage]
            get; set;
		}

        [ExcludeFromCodeCoverage]
        public static void Write(object o)
        {
            var message = o?.ToString();
            if (!string.IsNullOrEmpty(message))
            {
                // With no current Application, the message is dropped without being shown.
                Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (Instance == null)
                    {
                        Instance = new ErrorLog();
                        Instance.Show();
                    }
                    Instance.Focus();
                    Instance.Output.AppendText(message);
                    Instance.Output.ScrollToEnd();
                }));
            }
        }

        public ErrorLog()
		{
			InitializeComponent();
		}
	}
}
