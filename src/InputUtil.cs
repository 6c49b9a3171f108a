/*
 * Static regex helpers that check or clean text typed into NGUI input fields; every call builds a
 * new Regex, and FilterEmoji rewrites the input's value in place.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class InputUtil
{
    /// <summary>
    /// 过滤Emoji表情符
    /// </summary>
    public static void FilterEmoji(UIInput input)
    {
		string str = input.value;
		Regex reg = new Regex(@"[\uDC00\uD83C-\uDFFF\uD83C]|[\uDC00\uD83D-\uDFFF\uD83D]|[\u2600-\u27BF]|[\u2B05-\u2B07]|[\u2196-\u2199]|[\u23EA\u23E9\u25B6\u25C0]");
		input.value = reg.Replace(str, string.Empty);
    }
	
	/// <summary>
	/// 判断字符串是否含有空格
	/// </summary>
	public static bool HasSpace(string text)
	{
		Regex reg = new Regex(@"[\u0000-\u0020]");
		return reg.IsMatch(text);
	}
	
	/// <summary>
	/// 判断字符串是否既不包含汉字也不包含数字、字母等可见字符
	/// </summary>
	public static bool HasUnrecognizedChar(string text)
	{
		Regex reg = new Regex(@"[\u4E00-\u9FA5]|[\u0021-\u00FF]");
		// Also true for an empty string, since nothing there can match.
		return (!reg.IsMatch(text));
	}
}
