using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using AutoLibLocal;
using GraphicModule;
using NetTools.OldDefine;

namespace TrendScreen
{
	/// <summary>
	/// Does the runtime's part for one screen: a screen form with a multi-trend object placed on
	/// it. Runs on Windows only (WPF).
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			TotalConfig.defineMode = EnumDefineMode.Runtime;

			Form screen = new Form();
			screen.ClientSize = new Size(800, 600);
			ObjectCommonProperty ocp = new ObjectCommonProperty();
			ocp.form = screen;
			ocp.sizeDesign = new Size(800, 600);

			RECT rect = new RECT();
			rect.left = 50;
			rect.top = 50;
			rect.right = 750;
			rect.bottom = 550;
			Object2MultiTrend trend = new Object2MultiTrend(ocp, screen, rect, new EXPAND_ID_STRUCT(), new ObjectGeneral(), new LOGFONT(), new Object2ArgsMultiTrend(), new ArrayList());
			trend.OnMove(rect.left, rect.top, rect.right, rect.bottom);

			Application.Run(screen);
			trend.Close();
		}
	}
}
