/*
 * Keeps a scroll position, range and page size for an AcControl's two native scroll bars and
 * pushes them to Windows. ScrollHorizontal and ScrollVertical take a Win32 scroll request code and
 * a thumb position. They move Position by a step or to the thumb, clamp it, then call Update.
 * Update shows or hides each bar and sets its range, page and position through SetScrollInfo. The
 * owner fills Maximum, PageSize and Position before calling Update.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zentevik.Controls
{
	public class AcScroller
	{
		private const int SB_HORZ = 0; 
		private const int SB_VERT = 1; 

		private const int SB_LINEUP = 0; 
		private const int SB_LINEDOWN = 1;
		private const int SB_PAGEUP = 2;
		private const int SB_PAGEDOWN = 3;
		private const int SB_THUMBPOSITION = 4;
		private const int SB_THUMBTRACK = 5;

		private readonly AcControl FCoreControl;

		[StructLayout(LayoutKind.Sequential)]
		private struct SCROLLINFO 
		{
			public uint cbSize; 
			public uint fMask; 
			public int nMin; 
			public int nMax; 
			public uint nPage; 
			public int nPos; 
			public int nTrackPos;
		}; 
		private const uint SIF_RANGE = 0x0001; 
		private const uint SIF_PAGE = 0x0002; 
		private const uint SIF_POS = 0x0004; 

		[DllImport("user32.dll")] 
		static extern int SetScrollInfo(IntPtr hwnd, int nBar, ref SCROLLINFO lpsi, bool redraw);

		[DllImport("user32.dll")] 
		static extern bool ShowScrollBar(IntPtr hWnd, int wBar, bool bShow);

		protected AcControl AcControl
		{
			get { return FCoreControl; }
		}

		private int FLargeChange;		

		public AcScroller(AcControl coreControl)
		{
			FCoreControl = coreControl;
		}

		public int SmallChange { get; set; } = 1;

		public Point Maximum;
		public Point Minimum;
		public Point PageSize;
		/// <summary>
		/// Public Point fields, so Position.X and Position.Y are changed in place; a property would
		/// hand back a copy.
		/// </summary>
		public Point Position;

		public void ScrollHorizontal(int code, int position)
		{
			switch(code)
			{
				case SB_LINEUP:
					Position.X -= SmallChange;
					break;

				case SB_LINEDOWN:
					Position.X += SmallChange;
					break;

				case SB_PAGEUP:
					Position.X -= FLargeChange;
					break;

				case SB_PAGEDOWN:
					Position.X += FLargeChange;
					break;

				case SB_THUMBPOSITION:
					Position.X = position;
					break;

				case SB_THUMBTRACK:
					Position.X = position;
					break;
			}

			// Clamped to 0..Maximum-PageSize: with Maximum.X 500 and PageSize.X 200, a thumb at
			// 450 settles at 300; if the page exceeds the range the bound goes negative and Max
			// gives 0.
			Position.X = Math.Max(0, Math.Min(Maximum.X - PageSize.X, Position.X));
			Update();
		}

		public void ScrollVertical(int code, int position)
		{
			switch(code)
			{
				case SB_LINEUP:
					Position.Y -= SmallChange;
					break;

				case SB_LINEDOWN:
					Position.Y += SmallChange;
					break;

				case SB_PAGEUP:
					Position.Y -= FLargeChange;
					break;

				case SB_PAGEDOWN:
					Position.Y += FLargeChange;
					break;

				case SB_THUMBPOSITION:
					Position.Y = position;
					break;

				case SB_THUMBTRACK:
					Position.Y = position;
					break;
			}

			Position.Y = Math.Max(0, Math.Min(Maximum.Y - PageSize.Y, Position.Y));
			Update();
		}

		void SetScrollBar(int kind, int max, int pos, int page)
		{
			SCROLLINFO si = new SCROLLINFO();
			si.cbSize = (uint)Marshal.SizeOf(si);
			si.nMax = max; 
			si.nPage = (uint)page;
			si.nPos = pos;
			// With a max of 0 or below only the position is sent, so the bar keeps the range and
			// page it already had.
			si.fMask = max > 0 ? SIF_RANGE | SIF_PAGE | SIF_POS : SIF_POS;
			SetScrollInfo(AcControl.Handle, kind, ref si, true);
		}

		public void Update()
		{
			// A bar is shown only when the extent exceeds the page; PageSize.X 300 against
			// Maximum.X 300 hides it.
			if (PageSize.X < Maximum.X)
			{
				ShowScrollBar(AcControl.Handle, SB_HORZ, true);
				SetScrollBar(SB_HORZ, Maximum.X, Position.X, PageSize.X);
			}
			else
				ShowScrollBar(AcControl.Handle, SB_HORZ, false);

			if (PageSize.Y < Maximum.Y)
			{
				ShowScrollBar(AcControl.Handle, SB_VERT, true);
				SetScrollBar(SB_VERT, Maximum.Y, Position.Y, PageSize.Y);
			}	
			else
				ShowScrollBar(AcControl.Handle, SB_VERT, false);
		}
	}

}
