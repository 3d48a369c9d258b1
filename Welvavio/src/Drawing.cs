/*
 * Managed wrapper over a native drawing. Its table, name, command, and selection wrappers are
 * built together by LoadWrappers and dropped together by ClearWrappers, and the properties return
 * whatever is cached at that moment. Dispose detaches the native pointer through SetNative, and
 * the Disposing flag keeps that detach from re-entering itself.
 */
using VecLib;
using Welvavio.Entities;
using Welvavio.Tables;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Welvavio
{
	public partial class Drawing : IDisposable
	{
		internal bool Disposing;
		
		internal bool OwnNative;
		
		internal unsafe AbDrawing* Native;
		
		internal LayerTable mLayerTable;
		
		internal TextStyleTable mTextStyleTable;
		
		internal EntityNameTable mNameTable;
		
		internal CommandProcessor mProcessor;
		
		internal Selection mSelection;
		
		internal int DebugRenderBusy;
		
		internal long mDrawingId;
		
		/// <summary>
		/// After this runs, the table, processor and selection properties return null until
		/// LoadWrappers runs again.
		/// </summary>
		internal void ClearWrappers()
		{
			mLayerTable = null;
			mTextStyleTable = null;
			mNameTable = null;
			mProcessor = null;
			mSelection = null;
		}
		
		/// <summary>
		/// The name cache, command processor and selection live inside the native drawing at fixed
		/// offsets, so these wrappers do not own their memory.
		/// </summary>
		internal unsafe void LoadWrappers()
		{
			mLayerTable = new LayerTable(Module.GetLayerTable(Native));
			mTextStyleTable = new TextStyleTable(Module.GetTextStyleTable(Native));
			mNameTable = new EntityNameTable((AbEntityNameCache*)((byte*)(Native) + 352));
			mProcessor = new CommandProcessor(this);
			mSelection = new Selection((AbSelection*)((byte*)(Native) + 208));
		}
		
		/// <summary>
		/// Puts every field into its detached state before a native pointer is attached.
		/// </summary>
		internal unsafe void Init()
		{
			DebugRenderBusy = 0;
			mDrawingId = 0L;
			OwnNative = false;
			Native = null;
			Disposing = false;
		}
		
		public unsafe Drawing(AbDrawing* native)
		{
			Init();
			SetNative(native, false);
		}
		
		public virtual unsafe void Dispose()
		{
			// A nested Dispose during SetNative(null) returns here instead of detaching twice.
			if (Disposing)
			{
				return;
			}
			Disposing = true;
			SetNative(null, false);
			Disposing = false;
		}
		
		public LayerTable LayerTable
		{
			get
			{
				return mLayerTable;
			}
		}
		
		public TextStyleTable TextStyleTable
		{
			get
			{
				return mTextStyleTable;
			}
		}
		
		public EntityNameTable NameTable
		{
			get
			{
				return mNameTable;
			}
		}
		
		public CommandProcessor Processor
		{
			get
			{
				return mProcessor;
			}
		}
		
		public Selection Selection
		{
			get
			{
				return mSelection;
			}
		}
		
		public long DrawingId
		{
			get
			{
				return mDrawingId;
			}
		}
		
		/// <summary>
		/// The new selection owns its native object, and the engine fills it with the drawing's
		/// entities.
		/// </summary>
		public unsafe Selection SelectAll()
		{
			Selection selection = new Selection(this);
			Module.SetDrawingSelection(Native, selection.Native, 15);
			return selection;
		}
		
		public void Prompt(string msg)
		{
			// A plain prompt message is always sent as needing input.
			Prompt(PromptType.NeedsInput, msg);
		}
		
		public unsafe IWin32Window GetTopWindow()
		{
			// The window handle is resolved again each time it is read, not at this call.
			return new TopWindowFinder(Native);
		}
	}
}
