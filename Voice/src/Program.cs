/*
 * Starts logging, enables Windows Forms visual styles, and runs TestForm on the STA main thread
 * until it closes.
 */
using System;
using System.Windows.Forms;
using Mars.Common.Logging;

namespace Mars.inPhoto.Voice
{
	static class Program
	{
		/// <summary>
		/// Главная точка входа для приложения.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Log.Init();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new TestForm());
		}
	}
}
