using System;
using System.Text;

namespace MHExtensions
{
	/// <summary>
	/// String helpers used when building analytics requests.
	/// </summary>
	public static class StringExtension
	{
		/// <summary>
		/// The UTF-8 bytes of the string in Base64.
		/// </summary>
		public static string ToBase64(this string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}
	}
}
