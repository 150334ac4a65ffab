using System;

namespace CalvaZa.Common
{
	/// <summary>
	/// 字符串处理。
	/// </summary>
	public sealed class StrHelper
	{
		#region Public Methods

		//将字符串转换为 T-SQL 字符串常量（单引号加倍）
		public static String sfGetSqlString(String strValue)
		{
			return "N'" + strValue.Replace("'", "''") + "'";
		}

		#endregion
	}
}
