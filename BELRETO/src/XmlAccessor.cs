/*
 * Wraps a loaded XmlDocument with XPath lookups that return the first match's text, its
 * attributes, or every match. Lookups that match nothing return null.
 */
using System.Xml;
using System.Collections;

namespace BELRETO
{
	public class XmlAccessor
	{
		public XmlDocument XmlDoc;

		public XmlAccessor(string filename)
		{
			XmlDoc = new XmlDocument ();
			XmlDoc.Load (filename);
		}

		public XmlNodeList GetNodeList(string xmlPath)
		{
			return XmlDoc.SelectNodes (xmlPath);
		}
		public string GetValue(string xmlPath)
		{
			XmlNodeList nodes = XmlDoc.SelectNodes (xmlPath);
			if (nodes == null || nodes.Count == 0) {
				return null;
			}
			// Reads the first child of the first match, so for <themefile>a.xml</themefile> it
			// returns a.xml.
			return nodes[0].ChildNodes[0].Value;
		}
		public XmlAttributeCollection GetAttribute(string xmlPath)
		{
			XmlNodeList nodes = XmlDoc.SelectNodes (xmlPath);
			if (nodes == null || nodes.Count == 0) {
				return null;
			}
			return nodes [0].Attributes;
		}
		public static Hashtable AttributeToHashtable (XmlElement element)
		{
			Hashtable ht = new Hashtable ();
			string key, val;
			foreach (XmlAttribute attr in element.Attributes) {
				key = attr.Name;
				val = attr.Value;
				// Add throws on a repeated key, but attribute names within one element are
				// distinct.
				ht.Add (key, val);
			}
			return ht;
		}
		public string this [string xmlPath] {
			get {
				return GetValue (xmlPath);
			}
		}
	}
}
