/*
 * Exposes the ConnectionString setting, read through AppConfig on every access.
 */
using System;
using CalvaZa.Common;

namespace CalvaZa.Globals
{
	/// <summary>
	/// 站点全局信息。
	/// </summary>
	public sealed class SiteInfo
	{
		#region Public Properties

		//站点数据库连接串，与 UdfConfig["ConnectionString"] 为同一数据库
		public static String dbConnection
		{
			get { return AppConfig.UdfConfig["ConnectionString"]; }
		}

		#endregion
	}
}
