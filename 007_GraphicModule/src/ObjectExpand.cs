using System;
using System.Drawing;
using System.Windows.Forms;
using NetTools;
using NetTools.OldDefine;

namespace GraphicModule
{
	public enum EnumObjectType
	{
		MultiTrend2
	}

	/// <summary>
	/// What every object of a screen shares: the screen's form and the size the screen was
	/// designed at.
	/// </summary>
	[Serializable]
	public class ObjectCommonProperty
	{
		[NonSerialized]
		public Form form;
		public Size sizeDesign;
	}

	/// <summary>
	/// The general settings of one object.
	/// </summary>
	[Serializable]
	public class ObjectGeneral
	{
		public string sToolTip = "";
		public bool bVisible = true;
		public Color colorLine = Color.Black;
	}

	[Serializable]
	public class EXPAND_ID_STRUCT
	{
	}

	[Serializable]
	public class Object2ArgsMultiTrend
	{
	}

	/// <summary>
	/// Base of the screen objects that the expansion modules add.
	/// </summary>
	[Serializable]
	public class ObjectExpand
	{
		public EnumObjectType enumObjectType;
		protected ObjectCommonProperty ocp;
		protected RECT rect;
		protected EXPAND_ID_STRUCT eid;
		protected LOGFONT lf;
		protected ObjectGeneral general;

		public ObjectExpand(ObjectCommonProperty ocp, RECT rect, EXPAND_ID_STRUCT eid, LOGFONT lf, ObjectGeneral general)
		{
			this.ocp = ocp;
			this.rect = rect;
			this.eid = eid;
			this.lf = lf;
			this.general = general;
		}

		public virtual void DisplayObject(Graphics g, int x1, int y1, int x2, int y2, int bthick)
		{
		}

		public virtual void OnMove(int x1, int y1, int x2, int y2)
		{
		}

		public virtual void OnVisible(bool flag)
		{
		}

		public virtual void Close()
		{
		}

		public virtual void ObjectSave(CommaTextWriter writer)
		{
		}

		public void SetToolTipOnChildWindow(Control child)
		{
			new ToolTip().SetToolTip(child, general.sToolTip);
		}

		public bool ExpandCalcVisible()
		{
			return general.bVisible;
		}

		/// <summary>
		/// The screen form's present client size over the size the screen was designed at.
		/// </summary>
		public void GetOpticRate(out double rateX, out double rateY)
		{
			rateX = (double)ocp.form.ClientSize.Width / ocp.sizeDesign.Width;
			rateY = (double)ocp.form.ClientSize.Height / ocp.sizeDesign.Height;
		}

		public Color GetLineColor()
		{
			return general.colorLine;
		}
	}

	/// <summary>
	/// Writes the items of an object into the screen file.
	/// </summary>
	public class SaveObjectItem
	{
		public static void LineColor(CommaTextWriter writer, Color color)
		{
			writer.WriteLine("LineColor,{0},{1},{2},", color.R, color.G, color.B);
		}
	}
}
