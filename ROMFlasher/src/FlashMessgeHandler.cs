/*
 * Turns flash-tool log lines into Chinese status text, pulls a percentage out of progress lines
 * and rewrites the finish-time line. The three static methods are independent and share no state.
 */
using System;
namespace ROMFlasher
{
	public static class FlashMessgeHandler
	{
		/// <summary>
		/// Checks run in a fixed order and the first match returns, so a message matching several
		/// markers gets only the earliest rewrite; a message matching none comes back unchanged.
		/// </summary>
		public static string ConvertMessage(string message)
		{
			if (message.Contains(StringPool.Strings.Get(0)))
			{
				return "设备正在启动，请稍后...";
			}
			if (message.Contains(StringPool.Strings.Get(72)))
			{
				return "开始刷机";
			}
			if (message.Contains("Sending 'userdata'"))
			{
				message = message.Replace("Sending 'userdata'", "Sending 'userdata' 部分文件可能存在中文字符，该进度条为过时进度条，请耐心等待...");
				return message;
			}
			if (message.Contains(StringPool.Strings.Get(192)))
			{
				return message.Replace("Start cmd:", "开始刷机： ");
			}
			if (message.Contains(StringPool.Strings.Get(310)))
			{
				// Sparse prefixes are stripped first, so "Sending sparse" ends up as just the
				// translated prefix.
				message = message.Replace("Sending sparse", "Sending").Replace("Writing sparse", "Writing").Replace("Sending", "写入文件");
				return message;
			}
			if (message.Contains(StringPool.Strings.Get(438)))
			{
				return message.Replace("OKAY [", "刷机成功，耗时：");
			}
			return message;
		}

		public static double getProgressNum(string message)
		{
			if (message.Contains("partition: ["))
			{
				// Takes the text between the last "(" and the first "%"; for example, "partition:
				// [x] (42%)" yields "42", which is returned as 42.0.
				message = message.Substring(message.LastIndexOf("(") + 1, message.IndexOf("%") - message.LastIndexOf("(") - 1);
				return Convert.ToDouble(message);
			}
			return 0.0;
		}

		public static string GetFlashTime(string message)
		{
			if (message.Contains("Finish cmd. Time Use ["))
			{
				message = message.Replace("Finish cmd. Time Use [", "刷机完成，本次刷机耗时：").Replace("s]", "秒").Replace(StringPool.Strings.Get(654), StringPool.Strings.Get(672));
				return message;
			}
			// An empty string marks a line that is not the finish line.
			return "";
		}
	}
}
