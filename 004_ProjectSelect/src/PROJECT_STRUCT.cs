namespace ProjectSelect
{
	/// <summary>
	/// One entry of the project list.
	/// </summary>
	public class PROJECT_STRUCT
	{
		public string title;
		public string directory;
		public string used_date;
		public int nPlatform;
	}
}
