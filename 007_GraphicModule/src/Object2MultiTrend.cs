using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using System.IO;

using System.Windows;
using System.Windows.Media.Imaging;

using NetTools;
using NetTools.OldDefine;

using AutoLibLocal;

using WpfGraphicModule;

namespace GraphicModule
{
	[Serializable]
	public class Object2MultiTrend : ObjectExpand
	{
		[NonSerialized]
		public static ArrayList arrayClassList = new ArrayList();
		
		private Object2ArgsMultiTrend objArgs;
		[NonSerialized]
		private ElementHost hostChild = new ElementHost();
		[NonSerialized]
		private UserControl1 controlChild = new UserControl1();
		
		private Bitmap bitmapPreview = null;
		
		public Object2MultiTrend(ObjectCommonProperty ocp, Form form, RECT rect, EXPAND_ID_STRUCT eid, ObjectGeneral general, LOGFONT lf, Object2ArgsMultiTrend args, ArrayList block)
			:base(ocp, rect, eid, lf, general)
		{
			enumObjectType = EnumObjectType.MultiTrend2;
			objArgs = args;
			
			// show_kiki_need_draw
			if(TotalConfig.defineMode == EnumDefineMode.Runtime) {
				// Only runtime instances are listed; Close removes the entry again.
				arrayClassList.Add(this);
			}
			
			if(TotalConfig.defineMode == EnumDefineMode.Runtime) {
				hostChild.BackColor = Color.Blue;
				hostChild.Child = controlChild;
				// The host is added to the screen form so the WPF chart sits among the screen's
				// other controls.
				ocp.form.Controls.Add(hostChild);
				SetToolTipOnChildWindow(hostChild);
				OnVisible(ExpandCalcVisible());
			}
			else {
				// designmode
			}
		}
		
		// New add draw
		public Bitmap ReMakePreviewBitmap(System.Windows.Controls.UserControl uc, int width, int height)
		{
			uc.Width = width;
			uc.Height = height;
			// Arrange without Measure lays the control out at exactly this size so it can be
			// rendered although it is never shown in a window.
			uc.Arrange(new System.Windows.Rect(0, 0, width, height));
			return CopyFrameworkElementToBitmap(uc, width, height);
		}
		
		public static Bitmap CopyFrameworkElementToBitmap(FrameworkElement copyTarget, double width, double height)
		{
			if(copyTarget == null)
				return null;

			RenderTargetBitmap renderable = new RenderTargetBitmap((int)width, (int)height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
			renderable.Clear();
			renderable.Render(copyTarget);
			// Encoding to PNG and reading it back turns the WPF bitmap into a GDI+ Bitmap the
			// editor can draw. The decoded image is copied, as a Bitmap read from a stream needs
			// that stream for as long as it lives, and this one is disposed here.
			using (MemoryStream stream = new MemoryStream())
			{
			    BitmapEncoder encoder = new PngBitmapEncoder();
			    encoder.Frames.Add(BitmapFrame.Create(renderable));
			    encoder.Save(stream);
			    using (Bitmap decoded = new Bitmap(stream))
			        return new Bitmap(decoded);
			}
		}
		
		
		
		
		
		
		
		public override void DisplayObject(Graphics g, int x1, int y1, int x2, int y2, int bthick)
		{
			if(TotalConfig.defineMode == EnumDefineMode.DefineByDialog) {
				// Corners may arrive reversed while dragging; swapping keeps the width and height
				// non-negative.
				if(x1 > x2)
					Tools.Swap(ref x1, ref x2);
				if(y1 > y2)
					Tools.Swap(ref y1, ref y2);
				
				int csize_x = x2 - x1;
				int csize_y = y2 - y1;
				
				double itemX,itemY;
				GetOpticRate(out itemX, out itemY);
				// GetOpticRate gives the screen's display scale; the preview is rendered at
				// unscaled size and stretched back by DrawImage, e.g. 300 px wide at rate 1.5
				// renders 200 px. A bitmap has at least one pixel each way, also for an object
				// smaller than the scale, such as a click without dragging.
				int renderW = Math.Max(1, (int)(csize_x / itemX));
				int renderH = Math.Max(1, (int)(csize_y / itemY));
				
				// The preview is cached and rebuilt only when the unscaled size changes, so a
				// plain repaint does not re-render the WPF control.
				if(bitmapPreview == null) {
					// Init
					bitmapPreview = ReMakePreviewBitmap(controlChild, renderW, renderH);
				}
				else if(renderW != bitmapPreview.Width || renderH != bitmapPreview.Height) {
					// Size changed
					bitmapPreview.Dispose();
					bitmapPreview = ReMakePreviewBitmap(controlChild, renderW, renderH);
				}
				g.DrawImage(bitmapPreview, x1, y1, csize_x, csize_y);
			}
		}
		public override void OnMove(int x1, int y1, int x2, int y2)
		{
			// show_kiki_need_draw
			if(TotalConfig.defineMode == EnumDefineMode.Runtime) {
				// Bounds use scaled screen pixels while SetScale also receives the unscaled size
				// the chart lays out at.
				if(hostChild != null) {
					int csize_x = x2 - x1;
					int csize_y = y2 - y1;
					
					hostChild.Bounds = new Rectangle(x1, y1, csize_x, csize_y);
					
					double itemX,itemY;
					GetOpticRate(out itemX, out itemY);
					int renderW = (int)(csize_x / itemX);
					int renderH = (int)(csize_y / itemY);
					controlChild.SetScale(itemX, itemY, csize_x, csize_y, renderW, renderH);
				}
			}
		}
		public override void OnVisible(bool flag)
		{
			// show_kiki_need_draw
			if(TotalConfig.defineMode == EnumDefineMode.Runtime) {
				hostChild.Visible = flag;
			}
		}
		public override void Close()
		{
			arrayClassList.Remove(this);
		}
		public override void ObjectSave(CommaTextWriter writer)
		{
			#region 共通本体登録 (共用本体註冊)
			// Only the line colour is written for this object.
			SaveObjectItem.LineColor(writer, GetLineColor());
			#endregion
		}

	}
}
