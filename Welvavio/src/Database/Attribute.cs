/*
 * A tagged value for database fields: Type at offset 0 says which member is live. All numeric,
 * bool and Guid members overlay the same bytes from offset 4, and the string has its own slot.
 * NaturalType boxes the live member, and the operators compare and hash by kind. The implicit
 * conversions read their member without checking Type.
 */
using VecLib;
using Microsoft.VisualC;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Welvavio.Database
{
	public enum FieldType
	{
		Guid = 7,
		Date = 6,
		Double = 4,
		Int64 = 3,
		Int32 = 2,
		String = 5,
		Time = 8,
		Null = 0,
		Bool = 1,
	}
	
	[StructLayout(LayoutKind.Explicit, Pack = 8)]
	[MiscellaneousBits(1)]
	public partial struct Attribute
	{
		[FieldOffset(0)]
		public FieldType Type;
		
		[FieldOffset(0x00000004)]
		public int vInt32;
		
		/// <summary>
		/// Overlaps the upper 32 bits of vInt64 and vDouble; GetHashCode XORs it with vInt32, the
		/// lower half.
		/// </summary>
		[FieldOffset(8)]
		public int vInt32High;
		
		[FieldOffset(0x00000004)]
		public long vInt64;
		
		[FieldOffset(0x00000004)]
		public double vDouble;
		
		[FieldOffset(0x00000004)]
		public bool vBool;
		
		[FieldOffset(0x00000004)]
		public Guid vGuid;
		
		/// <summary>
		/// Past vGuid at the next 8-byte boundary: a 64-bit runtime refuses a reference field at
		/// 0x14.
		/// </summary>
		[FieldOffset(0x00000018)]
		public string vString;
		
		/// <summary>
		/// this() zeroes all fields first, so the upper bytes are 0 and vString is null.
		/// </summary>
		public Attribute(int v)
			: this()
		{
			Type = FieldType.Int32;
			vInt32 = v;
		}
		
		public object NaturalType()
		{
			// Date and Time both go through ConvertDate; an unknown Type gives null like Null
			// does.
			switch (Type)
			{
				case FieldType.Null:
				{
					return null;
				}
				case FieldType.Bool:
				{
					return vBool;
				}
				case FieldType.Int32:
				{
					return vInt32;
				}
				case FieldType.Int64:
				{
					return vInt64;
				}
				case FieldType.Double:
				{
					return vDouble;
				}
				case FieldType.String:
				{
					return vString;
				}
				case FieldType.Date:
				{
					return ConvertDate();
				}
				case FieldType.Guid:
				{
					return vGuid;
				}
				case FieldType.Time:
				{
					return ConvertDate();
				}
			}
			return null;
		}
		
		public static int operator ==(Attribute a, Attribute b)
		{
			// Values of different kinds never compare equal, even when their bytes match.
			if (a.Type != b.Type)
			{
				return 0;
			}
			// Date and Time compare their raw 64-bit contents. Doubles use ==, so NaN never equals
			// NaN.
			switch (a.Type)
			{
				case FieldType.Null:
				{
					return 1;
				}
				case FieldType.Bool:
				{
					return a.vBool == b.vBool ? 1 : 0;
				}
				case FieldType.Int32:
				{
					return a.vInt32 == b.vInt32 ? 1 : 0;
				}
				case FieldType.Int64:
				{
					return a.vInt64 == b.vInt64 ? 1 : 0;
				}
				case FieldType.Double:
				{
					return a.vDouble == b.vDouble ? 1 : 0;
				}
				case FieldType.String:
				{
					return string.Equals(a.vString, b.vString) ? 1 : 0;
				}
				case FieldType.Date:
				{
					return a.vInt64 == b.vInt64 ? 1 : 0;
				}
				case FieldType.Guid:
				{
					return a.vGuid == b.vGuid ? 1 : 0;
				}
				case FieldType.Time:
				{
					return a.vInt64 == b.vInt64 ? 1 : 0;
				}
			}
			return 0;
		}
		
		public static int operator !=(Attribute a, Attribute b)
		{
			// Inverts the 1/0 result of == into 0/1.
			return (a == b) == 0 ? 1 : 0;
		}
		
		/// <summary>
		/// None of these conversions changes kind: the bytes are read as they are. For example,
		/// Attribute(5) as long gives 5 only because the constructor zeroed the upper word.
		/// </summary>
		public static implicit operator Guid(Attribute a)
		{
			return a.vGuid;
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		public static implicit operator bool(Attribute a)
		{
			return a.vBool;
		}
		
		public static implicit operator int(Attribute a)
		{
			return a.vInt32;
		}
		
		public static implicit operator long(Attribute a)
		{
			return a.vInt64;
		}
		
		public static implicit operator double(Attribute a)
		{
			return a.vDouble;
		}
		
		public static implicit operator string(Attribute a)
		{
			return a.vString;
		}
		
		public static implicit operator DateTime(Attribute a)
		{
			return a.ConvertDate();
		}
		
		public override int GetHashCode()
		{
			switch (Type)
			{
				case FieldType.Null:
				{
					return 0;
				}
				case FieldType.Bool:
				{
					return (vBool ? 1 : 0);
				}
				case FieldType.Int32:
				{
					return vInt32;
				}
				case FieldType.Int64:
				{
					// 64-bit kinds fold both halves; for vInt64 0x100000002 this gives 1 ^ 2 = 3.
					return vInt32High ^ vInt32;
				}
				case FieldType.Double:
				{
					return vInt32High ^ vInt32;
				}
				case FieldType.String:
				{
					return (vString == null ? 0 : vString.GetHashCode());
				}
				case FieldType.Date:
				{
					return vInt32High ^ vInt32;
				}
				case FieldType.Guid:
				{
					return vGuid.GetHashCode();
				}
				case FieldType.Time:
				{
					return vInt32High ^ vInt32;
				}
			}
			return 0;
		}
	}
}
