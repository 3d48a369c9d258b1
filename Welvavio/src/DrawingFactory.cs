/*
 * Maps native drawings to one managed Drawing each, keyed by a 64-bit value read from a fixed
 * offset in the native drawing.
 */
using VecLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public class DrawingFactory
	{
		protected Hashtable Table;
		
		public unsafe DrawingFactory()
		{
			Table = new Hashtable();
		}
		
		public unsafe Drawing GetDrawing(AbDrawing* pd)
		{
			// Hashtable compares boxed longs by value, so the same native drawing always hits its
			// existing entry.
			long* key = (long*)((byte*)(pd) + 1992);
			if (Table.Contains(*key))
			{
				return (Drawing)Table[*key];
			}
			Drawing ret = new Drawing(pd);
			Table.Add(*key, ret);
			return ret;
		}
		
		public unsafe void DrawingCreated(AbDrawing* pd)
		{
		}
		
		/// <summary>
		/// Only the map entry is removed; the Drawing itself is left untouched.
		/// </summary>
		public unsafe void DrawingDestroyed(AbDrawing* pd)
		{
			long* key = (long*)((byte*)(pd) + 1992);
			if (Table.Contains(*key))
			{
				Table.Remove(*key);
			}
		}
		
		public Drawing[] GetDrawings()
		{
			// A copy of the current wrappers, in the Hashtable's unspecified order.
			ICollection values = Table.Values;
			Drawing[] ret = new Drawing[values.Count];
			values.CopyTo(ret, 0);
			return ret;
		}
	}
}
