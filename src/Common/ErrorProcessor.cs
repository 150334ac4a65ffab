/*
 * Appends one entry per call to the file named by ErrorLogFile: the local time as yyyy-MM-dd
 * HH:mm:ss, a tab, the caller's note, then the exception's full text, each part ended by a
 * newline.
 */
using System;
using System.IO;

namespace CalvaZa.Common
{
	/// <summary>
	/// 错误日志处理：追加写入 ErrorLogFile 所指定的文件。
	/// </summary>
	public sealed class ErrorProcessor
	{
		#region Public Methods

		public static void sfWriteErrorLog(Exception ex)
		{
			sfWriteErrorLog(ex, "");
		}

		public static void sfWriteErrorLog(Exception ex, String strInfo)
		{
			try
			{
				String strLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + strInfo + Environment.NewLine + ex.ToString() + Environment.NewLine;
				File.AppendAllText(AppConfig.UdfConfig["ErrorLogFile"], strLog);
			}
			catch
			{
				//写日志失败时不再向调用者抛出
			}
		}

		#endregion
	}
}
