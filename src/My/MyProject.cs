/*
 * Holds one shared Computer object, created once when the module loads.
 */
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Devices;

namespace Vacuum.My
{
	[StandardModule]
	internal sealed class MyProject
	{
		internal static Computer Computer { get; } = new Computer();
	}
}
