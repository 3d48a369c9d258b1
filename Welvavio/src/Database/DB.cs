/*
 * Managed handle over a native database pointer. The handle is null when built with no argument.
 */
using VecLib;
using Albion.Database;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio.Database
{
	public class DB
	{
		internal unsafe AbDB* Native;
		
		public unsafe DB()
		{
			Native = null;
		}
		
		internal unsafe DB(AbDB* nat)
		{
			Native = nat;
		}
		
		/// <summary>
		/// Each call makes a new DB object, even for a pointer already wrapped.
		/// </summary>
		public static unsafe DB FromNative(void* db)
		{
			return new DB((AbDB*)db);
		}
	}
}
