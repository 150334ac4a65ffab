using System;
using System.Collections.Generic;

namespace CalvaZa.Common
{
	/// <summary>
	/// 系统参数：按资源类型编码（负数）查得的表名和类型标记。
	/// </summary>
	public sealed class SysInfos
	{
		#region Public Fields

		//资源类型对应的数据表
		public static readonly Dictionary<Int32, String> Para_SiteResource_Table = new Dictionary<Int32, String>
		{
			{ (int)AppConst.IntEnum.SRT_QA, "Element_Faq" },
			{ -2, "Element_Note" },
			{ (int)AppConst.IntEnum.SRT_SITEMAP, "Sitemap_Page" },
			{ (int)ECTCTypes.Tag, "Element_Tag" },
			{ -5, "Element_TaxonSpace" },
			{ -6, "Office_WebFolderFile" },
			{ (int)ElementType.Taxon, "Element_Taxon" }
		};

		//资源类型对应的类型标记（附件的 HostType）
		public static readonly Dictionary<Int32, String> Para_SiteResource_TypeTag = new Dictionary<Int32, String>
		{
			{ (int)AppConst.IntEnum.SRT_QA, "FAQ" },
			{ (int)AppConst.IntEnum.SRT_SITEMAP, "PageNode" },
			{ -6, "WebFolderFile" }
		};

		#endregion
	}
}
