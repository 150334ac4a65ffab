using System;

namespace CalvaZa.Common
{
	/// <summary>
	/// 系统常量。
	/// </summary>
	public sealed class AppConst
	{
		//站点资源类型编码（负数，与 Note -2、TaxonSpace -5、WebFolderFile -6 互不相同）
		public enum IntEnum
		{
			SRT_QA = -1,
			SRT_SITEMAP = -3
		}
	}
}
