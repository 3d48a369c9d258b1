/*
 * Implements the VSA site interface with no behaviour: it gives no compiled state, globals or
 * event sources, and accepts each compiler error without recording it.
 */
using System;
using Microsoft.Vsa;
namespace AbScript
{
	public class ScriptingHost: IVsaSite, IDisposable
	{
		public ScriptingHost()
		{
		}
#region IVsaSite Members

		public void GetCompiledState(out byte[] pe, out byte[] debugInfo)
		{
			pe = null;
			debugInfo = null;
		}

		public object GetEventSourceInstance(string itemName, string eventSourceName)
		{
			return null;
		}

		public object GetGlobalInstance(string name)
		{
			return null;
		}

		public void Notify(string notify, object info)
		{			
		}

		public bool OnCompilerError(IVsaError error)
		{
			return true;
		}

		#endregion

		public void Dispose()
		{
		}
	}
}
