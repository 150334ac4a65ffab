using System;

namespace CalvaZa.Common
{
	/// <summary>
	/// 网络资源类型编码。
	/// </summary>
	public enum ECTCTypes
	{
		Tag = -4
	}
}
