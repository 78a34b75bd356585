/*
 * Returns the inner text of an XML node, or of the first node an XPath expression selects under
 * it, falling back to a default when either node is null.
 */
using System.Xml;

namespace System.Xml
{
	public class XmlUtils
	{
		public static string GetNodeText(XmlNode node, string defaultValue) 
		{
			if(node == null) 
			{
				return defaultValue; 
			}
			return node.InnerText;
		}

		public static string GetSingleNodeText(XmlNode node, string xpath, string defaultValue) 
		{
			if(node == null) 
			{
				return defaultValue;
			}
			XmlNode snode = node.SelectSingleNode(xpath);
			if(snode == null) 
			{				
				return defaultValue;
			}
			return snode.InnerText;
		}

		public static string GetSingleNodeText(XmlNode node, string xpath) 
		{
			// A node that is null or not found gives an empty string.
			return GetSingleNodeText(node, xpath, "");
		}

	}
}
