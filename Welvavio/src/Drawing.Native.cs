using VecLib;
using Welvavio.Entities;
using Welvavio.Tables;
using Albion;
using Albion.Render;
using AbCore;

namespace Welvavio
{
	public partial class Drawing
	{
		/// <summary>
		/// Point widths that LineWidth stores, from a hairline up to one inch.
		/// </summary>
		public const float MinLineWidthPoints = 0.0f;
		public const float MaxLineWidthPoints = 72.0f;

		/// <summary>
		/// Takes the native drawing (or none) and rebuilds the wrappers that point into it.
		/// </summary>
		internal unsafe void SetNative(AbDrawing* native, bool ownNative)
		{
			Native = native;
			OwnNative = ownNative;
			if (Native == null)
			{
				mDrawingId = 0L;
				ClearWrappers();
				return;
			}
			mDrawingId = *(long*)((byte*)Native + 1992);
			LoadWrappers();
		}

		public unsafe void Prompt(PromptType type, string msg)
		{
			fixed (char* text = msg)
			{
				Module.ShowPrompt(Native, (int)type, (ushort*)text);
			}
		}

		/// <summary>
		/// Inserts into the drawing's current layer.
		/// </summary>
		public unsafe void InsertNew(Entity ent)
		{
			new Layer(Module.GetCurrentLayer(Native)).InsertNew(ent);
		}

		/// <summary>
		/// Renders the drawing, viewed around center with size across the shorter side, into a
		/// PNG file; true only when the file was written.
		/// </summary>
		public unsafe bool RenderBitmap(Vec3 center, double size, double angle, int width, int height, string path)
		{
			AbSpecialRender* render = Module.ConstructSpecialRender((AbSpecialRender*)Module.@new((uint)sizeof(AbSpecialRender)), Native);
			AbViewDescription* view = Module.ConstructViewDescription((AbViewDescription*)Module.@new((uint)sizeof(AbViewDescription)));
			Module.ToNative(&view->Center, center);
			view->Size = size;
			view->Angle = angle;
			Rect2I rect;
			Module.ConstructRect(&rect, 0, 0, width, height);
			Gdiplus.Bitmap* bitmap = Module.RenderToBitmap(render, view, width, height, rect, null);
			bool written = false;
			if (bitmap != null)
			{
				XStringW mime;
				_GUID encoder;
				int found = Module.GetEncoderClsid(Module.ToNative(&mime, "image/png"), &encoder);
				Module.ReleaseString(&mime);
				DiskFile* file = Module.ConstructDiskFile((DiskFile*)Module.@new((uint)sizeof(DiskFile)));
				fixed (char* name = path, mode = "wb")
				{
					if (found >= 0 && Module.OpenDiskFile(file, (ushort*)name, (ushort*)mode))
					{
						written = Module.SaveBitmap(bitmap, &encoder, (IFile*)file, 100.0f) == 0;
						Module.CloseDiskFile(file);
					}
				}
				Module.DestroyDiskFile(file);
				Module.delete(file);
				Module.delete(bitmap);
			}
			Module.DestroyViewDescription(view);
			Module.delete(view);
			Module.DestroySpecialRender(render);
			Module.delete(render);
			return written;
		}

		public unsafe void Invalidate(Bounds3D bounds)
		{
			AbBounds3D nat;
			Module.SetDrawingBounds(Native, Module.ToNative(&nat, ref bounds), 0);
		}
	}
}
