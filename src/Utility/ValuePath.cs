/*
 * Splits a "/"-separated path into segments and rebuilds strings from them. ReplaceValue swaps one
 * segment and rejoins the whole path, while SubLevelPath joins only the first segments; for
 * "a/b/c", PathLevel is 3 and SubLevelPath(2) gives "a/b".
 */
using System;
using CalvaZa.Globals;
using CalvaZa.Common;

namespace CalvaZa.Utility
{
	/// <summary>
	/// 路径值处理
	/// </summary>
	public class ValuePath
	{
		
		//路径值数组
		private string[] l_ValueArray;
		//路径级数
		private int l_PathLevel;
		//路径的表示
		private string l_ValuePath;


		public string[] ValueArray
		{
			get
			{
				return l_ValueArray;
			}
			
		}

		public int PathLevel
		{
			get
			{
				return l_PathLevel;
			}
			
		}

		public string Path
		{
			get
			{
				return l_ValuePath;
			}
			
		}

		/// <summary>
		/// 初始化函数
		/// </summary>
		/// <param name="strValuePath"></param>
		/// <remarks></remarks>
		public ValuePath(string strValuePath)
		{
			try
			{
				l_ValuePath = strValuePath;
                l_ValueArray = l_ValuePath.Split(new char[] { '/' });
				l_PathLevel = ValueArray.GetLength(0);
			}
			catch (Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}
		}

		/// <summary>
		/// 更改路径中某一点的值
		/// </summary>
		/// <param name="Value"></param>
		/// <param name="Index"></param>
		/// <remarks></remarks>
		public void ReplaceValue(string Value,int Index)
		{
			try
			{
				if (Index >= 0 && Index < l_PathLevel)
				{
					l_ValueArray[Index] = Value;
					l_ValuePath = "";
					for (int i = l_ValueArray.GetLowerBound(0); i <= l_ValueArray.GetUpperBound(0); i++)
					{
                        // Joining restarts on an empty result, so empty leading segments are
                        // dropped: "/a" is rebuilt as "a".
                        l_ValuePath = l_ValuePath == "" ? l_ValueArray[i] : l_ValuePath + "/" + l_ValueArray[i];
					}
				}
			}
			catch (Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}
		}

		
		/// <summary>
		/// 指定路径低层结构的路径
		/// </summary>
		/// <param name="intLevel"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public string SubLevelPath(int intLevel)
		{
			string functionReturnValue = "";
			try
			{
				string tPath = "";
				// An intLevel above PathLevel throws inside the loop, and the method then returns
				// "".
				for (int i = 0; i <= intLevel - 1; i++)
				{
                    tPath = tPath == "" ? l_ValueArray[i] : tPath + "/" + l_ValueArray[i];
				}
				functionReturnValue = tPath;
			}
			catch (Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}
			return functionReturnValue;
		}
	}
}
