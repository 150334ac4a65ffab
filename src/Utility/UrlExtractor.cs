/*
 * Collects the href of each top-level element in an HTML fragment by wrapping the fragment in a
 * <link> root and parsing it as XML.
 */
using System;
using System.Xml;

namespace CalvaZa.Utility
{
	/// <summary>
	/// UrlExtractor 的摘要说明。
	/// </summary>
	public class UrlExtractor
	{
		#region "字段"
		private string[] l_Links;
		#endregion
		#region "属性"
		public string[] Links
		{
			get
			{
				return l_Links;
			}
		}
		#endregion
		public UrlExtractor(string txtHtml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><link>"+txtHtml+"</link>");
				XmlElement root = doc.DocumentElement;

				string strLinks="";
				foreach (XmlNode node in root.ChildNodes)
				{
					// If the markup is not well-formed XML or a child has no href, the error is
					// logged and Links stays null.
					strLinks=(strLinks==""?node.Attributes["href"].Value:strLinks+"##"+node.Attributes["href"].Value);
				}
				l_Links=strLinks.Split(new string[]{"##"},StringSplitOptions.RemoveEmptyEntries);
			}
			catch(Exception err)
			{
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(err,"");
			}
		}
	}
}
