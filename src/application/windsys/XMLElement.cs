/*
 * Wraps one XML element node and caches its name and text value when the object is built. Value
 * changes are written back into the node's first child. Subclasses supply a type code through
 * getType, which is used only in the error raised when the node is not an element.
 * checkCorrectXPath validates simple slash-separated paths.
 */
namespace zentaLio.application.windsys
{
	using System;
	using System.Xml;
	internal abstract class XMLElement
	{
		private const string CLASS_NO = "46";
		private readonly XmlNode node;
		private string name;
		private string value;
		public abstract short getType();
		protected XMLElement(XmlNode node)
		{
			this.node = node;
			// extracts runs inside the base constructor, so getType is called here before any
			// subclass constructor body has run.
			extracts();
		}
		private void extracts()
		{
			XmlNodeType nodeType = node.NodeType;
			if (nodeType != XmlNodeType.Element)
			{
				string[] comment = new string[]
				{
					"ElementType:" + getType(),
					"NodeType:" + nodeType
				};
				throw new FormApplicationException(9999, comment, "46", "001", 63, "extracts");
			}
			// XmlNode.Name is the qualified name, so a namespace prefix is kept when present.
			string name = node.Name;
			this.name = name;
			string valueByNode = OperateDocument.getValueByNode(node);
			this.value = valueByNode;
		}
		public virtual void setName(string name)
		{
			// Only the cached name changes; the underlying XmlNode keeps its original name.
			this.name = name;
		}
		public virtual XmlNode getNode()
		{
			return node;
		}
		public virtual string getName()
		{
			return name;
		}
		public virtual string getValue()
		{
			return value;
		}
		public virtual void setValue(string value)
		{
			this.value = value;
			// The first child may be a text node or any other node type.
			XmlNode xmlNode = node.FirstChild;
			if (xmlNode != null)
			{
				try
				{
					// If the first child's Value cannot be set, the exception is swallowed, so the
					// cached value changes while the node does not.
					xmlNode.Value = value;
				}
				catch (InvalidOperationException)
				{
				}
			}
			else
			{
				// With no children, a text node is created through the owning document and
				// appended, so a later getNode reflects the value.
				XmlDocument ownerDocument = node.OwnerDocument;
				XmlText xmlText = ownerDocument.CreateTextNode(value);
				node.AppendChild(xmlText);
			}
		}
		internal void checkCorrectXPath(string xpath)
		{
			string[] array = xpath.Split(new char[]
			{
				'/'
			}, StringSplitOptions.RemoveEmptyEntries);
			// For example, "" or "//" leaves no steps after empty entries are removed, which
			// raises detail code "002".
			if (array.Length == 0)
			{
				string comment = "XPath:" + xpath;
				string detailCode = "002";
				throw new FormApplicationWarningException(3013, comment, "46", detailCode, 147, "checkCorrectXPath");
			}
			for (int i = 0; i < array.Length; i++)
			{
				string input = array[i];
				// Each step must be a bracket-free name, optionally followed by an index that
				// starts with 1-9. "item[3]" and "item[10]" pass, while "item[0]", "item[01]" and
				// "a[b]" raise detail code "003".
				string pattern = "^([^\\[\\]]+|[^\\[\\]]+\\[[1-9]+[0-9]*\\])$";
				if (!System.Text.RegularExpressions.Regex.IsMatch(input, pattern))
				{
					string comment2 = "XPath:" + xpath;
					string detailCode2 = "003";
					throw new FormApplicationWarningException(3013, comment2, "46", detailCode2, 162, "checkCorrectXPath");
				}
			}
		}
	}
}
