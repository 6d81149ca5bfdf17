/*
 * Fetches embedded images and a byte array by resource name from the assembly, all through one
 * shared ResourceManager.
 */
using System.Drawing;
using System.Resources;
using Microsoft.VisualBasic.CompilerServices;

namespace Vacuum.My.Resources
{
	[StandardModule]
	internal sealed class Resources
	{
		private static readonly ResourceManager resourceMan = new ResourceManager("Vacuum.Resources", typeof(Resources).Assembly);

		/// <summary>
		/// Each access looks the name up again; a missing name makes the cast return null.
		/// </summary>
		internal static Bitmap btn_donate_cc_147x47 => (Bitmap)resourceMan.GetObject("btn_donate_cc_147x47");

		internal static Bitmap help => (Bitmap)resourceMan.GetObject("help");

		internal static Bitmap vacuum_512 => (Bitmap)resourceMan.GetObject("vacuum_512");

		internal static byte[] effect => (byte[])resourceMan.GetObject("effect");
	}
}
