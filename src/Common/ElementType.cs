using System;

namespace CalvaZa.Common
{
	/// <summary>
	/// 知识元素类型编码。
	/// </summary>
	public enum ElementType
	{
		Taxon = -7
	}
}
