using System;
using System.Collections.Specialized;
using System.Configuration;

namespace CalvaZa.Common
{
	/// <summary>
	/// 站点自定义配置：运行程序 .config 文件中的 appSettings
	/// （ConnectionString、ErrorLogFile、AccessoriesPath）。
	/// </summary>
	public sealed class AppConfig
	{
		#region Public Properties

		public static NameValueCollection UdfConfig
		{
			get { return ConfigurationManager.AppSettings; }
		}

		#endregion
	}
}
