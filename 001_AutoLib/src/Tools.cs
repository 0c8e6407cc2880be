using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace NetTools
{
	/// <summary>
	/// Small helpers every part shares: the user's language, file names and swapping.
	/// </summary>
	public class Tools
	{
		public static bool IsLangKorean()
		{
			return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ko";
		}

		public static bool IsLangJapanese()
		{
			return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja";
		}

		public static bool IsLangChinese()
		{
			return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh";
		}

		/// <summary>
		/// Replaces each character that Windows forbids in a file name.
		/// </summary>
		public static string ConvertToAbleFilename(string text, char replace)
		{
			char[] chars = text.ToCharArray();

			for (int i = 0; i < chars.Length; i++)
			{
				if ("\\/:*?\"<>|".IndexOf(chars[i]) >= 0)
					chars[i] = replace;
			}
			return new string(chars);
		}

		public static void Swap(ref int a, ref int b)
		{
			int t = a;
			a = b;
			b = t;
		}
	}

	public class LanguageTool
	{
		/// <summary>
		/// Makes the UI language follow the culture the user chose for the system.
		/// </summary>
		public static void ChangeUICulture()
		{
			Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
		}
	}

	public class ConvertTool
	{
		/// <summary>
		/// Reads a small decimal number; text that is not one gives 0.
		/// </summary>
		public static sbyte ToSByte(string text)
		{
			sbyte value;

			sbyte.TryParse(text.Trim(), out value);
			return value;
		}
	}

	public class TextBoxTool
	{
		/// <summary>
		/// True when the box holds more than limit characters; the user is told the limit and the
		/// box gets the focus.
		/// </summary>
		public static bool CheckTextBoxLimitOver(TextBox box, int limit)
		{
			if (box.Text.Length <= limit)
				return false;

			if (Tools.IsLangKorean())
				MessageBox.Show(string.Format("{0}자까지 입력할 수 있습니다.", limit), "입력 오류");
			else if (Tools.IsLangChinese())
				MessageBox.Show(string.Format("最多可以输入{0}个字符。", limit), "输入错误");
			else
				MessageBox.Show(string.Format("Up to {0} characters can be entered.", limit), "Input error");

			box.Focus();
			return true;
		}
	}
}
