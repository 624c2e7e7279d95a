namespace App.Media
{
	internal sealed class StringUtil
	{
		public StringUtil()
		{
		}

		public static bool ContainsAnyOf(char[] chars, string value)
		{
			bool result;
			if (chars == null && value == null)
			{
				result = true;
			}
			else if (chars != null && value != null)
			{
				string charsText = new string(chars);
				result = charsText.Contains(value);
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
