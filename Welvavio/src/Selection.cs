/*
 * Managed view of a native entity selection, plus an enumerator over it. Items are read by index
 * from the native side and wrapped on demand. A selection either owns a native object it allocated
 * or points into one owned elsewhere.
 */
using VecLib;
using Welvavio.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public class SelectionEnum : IEnumerator
	{
		private Welvavio.Selection Sel;
		
		private int Index;
		
		private Welvavio.Entities.Entity InternalGetCurrent()
		{
			return Sel.get_Entity(Index);
		}
		
		public SelectionEnum(Welvavio.Selection sel)
		{
			// Starting at -1 makes the first MoveNext land on index 0.
			Index = -1;
			Sel = sel;
		}
		
		public virtual object Current
		{
			get
			{
				return this.InternalGetCurrent();
			}
		}
		
		public virtual bool MoveNext()
		{
			Index = Index + 1;
			// Count is re-read on each step, so changes to the native selection show up during
			// enumeration.
			return Index < Sel.Count;
		}
		
		public virtual void Reset()
		{
			Index = -1;
		}
	}
	
	public class Selection : IEnumerable
	{
		internal unsafe AbSelection* Native;
		
		internal bool OwnNative;
		
		public unsafe Selection(Drawing draw)
		{
			OwnNative = true;
			// Allocates and constructs a native selection bound to the drawing, and marks it as
			// owned.
			Native = Module.ConstructSelection((AbSelection*)Module.@new(144u), draw.Native);
		}
		
		internal unsafe Selection(AbSelection* native)
		{
			// Wraps an existing native selection, such as a drawing's own, without owning it.
			Native = native;
		}
		
		public virtual IEnumerator GetEnumerator()
		{
			return new SelectionEnum(this);
		}
		
		public unsafe int Count
		{
			get
			{
				return Module.GetSelectionCount(Native);
			}
		}
		
		[SpecialName]
		public unsafe Welvavio.Entities.Entity get_Item(int index)
		{
			// Each access builds a fresh wrapper, and get_Entity does the same.
			return EntityWrapperFactory.MakeWrapper(Module.GetSelectedEntity(Native, index));
		}
		
		[SpecialName]
		public unsafe Welvavio.Entities.Entity get_Entity(int index)
		{
			return EntityWrapperFactory.MakeWrapper(Module.GetSelectedEntity(Native, index));
		}
		
		public unsafe void Insert(Welvavio.Entities.Entity ent)
		{
			Module.AddToSelection(Native, ent.NativeBase);
		}
	}
}
