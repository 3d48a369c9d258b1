/*
 * Shuts the engine down and then terminates the C runtime.
 */
using VecLib;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public class DLL
	{
		public static int Terminate()
		{
			int ret = 0;
			// Any exception from either step is written to the console and reported as 1; success
			// returns 0.
			try
			{
				Module.AlbionShutdown();
				Module.__crt_dll_terminate();
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				ret = 1;
			}
			return ret;
		}
	}
}
