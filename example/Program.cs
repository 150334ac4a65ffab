/*
 * Saves one FAQ, reads it back by the ID that Update gave it, and prints it. It then prints
 * today's lunar date with its animal, or a note when the date is out of range. The program returns
 * 1 when saving fails and 0 otherwise.
 */
using System;
using CalvaZa.LibElement;
using CalvaZa.Utility;

namespace CalvaZa.Example
{
	/// <summary>
	/// 示例：保存一条 FAQ，按 ID 读回并显示，再显示今天的农历日期。
	/// 先启动 SQL Server 替身（见 README），连接串在 App.config 中。
	/// </summary>
	public class Program
	{
		public static int Main()
		{
			FAQ objFaq = new FAQ();
			objFaq.Title = "开馆时间";
			objFaq.Content = "周一至周五 8:00-22:00";
			if (!objFaq.Update())
			{
				Console.WriteLine("保存失败，见错误日志");
				return 1;
			}

			FAQ objLoaded = new FAQ(objFaq.ID);
			Console.WriteLine("FAQ " + objLoaded.ID + ": " + objLoaded.Title + " - " + objLoaded.Content);

			string strYear = "", strMonth = "", strDay = "", strAnimal = "";
			if (Calendar.GetYLDate(DateTime.Today, ref strYear, ref strMonth, ref strDay, ref strAnimal))
			{
				Console.WriteLine("农历 " + strYear + "年 " + strMonth + strDay + " 属" + strAnimal);
			}
			else
			{
				Console.WriteLine("今天不在农历表（1901–2010）的范围内");
			}
			return 0;
		}
	}
}
