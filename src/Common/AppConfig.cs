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
		#region Private Variable

		// Read once, at first use: under Mono, System.Web puts its own configuration system in
		// place when the first HttpContext is made, and that one has no .config appSettings.
		private static readonly NameValueCollection l_UdfConfig = ConfigurationManager.AppSettings;

		#endregion

		#region Public Properties

		public static NameValueCollection UdfConfig
		{
			get { return l_UdfConfig; }
		}

		#endregion
	}
}
