/*
 * Runs the Main form's message loop on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace Vacuum
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.Run(new Vacuum.Main());
		}
	}
}
