using System;

namespace NetTools.OldDefine
{
	/// <summary>
	/// A rectangle as Windows keeps it: its edges.
	/// </summary>
	[Serializable]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	/// <summary>
	/// A font as Windows describes it; screen objects keep it and hand it on.
	/// </summary>
	[Serializable]
	public struct LOGFONT
	{
	}
}
