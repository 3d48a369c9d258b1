using System;

namespace Welvavio.Database
{
	public partial struct Attribute
	{
		/// <summary>
		/// Date and Time hold the engine's date value; the engine turns it into a file time.
		/// </summary>
		internal unsafe DateTime ConvertDate()
		{
			Panacea.Sys.Date date;
			_FILETIME time;
			Module.DateToFileTime(Module.ConstructDate(&date, vInt64), &time);
			return DateTime.FromFileTimeUtc((long)time.dwHighDateTime << 32 | time.dwLowDateTime);
		}
	}
}
