/*
 * Reads one group description from an XML element: its name, xpath and definition child, plus a
 * list of items, each with its own name and xpath. Parsing happens once in the constructor, and
 * the getters only read the stored values, with items kept as two-element string arrays in
 * document order.
 */
using System;
using System.Collections;
using System.Xml.XPath;

using System.Xml;

namespace zentaLio
{
	
	internal class Group
	{
		private const string CLASS_NO = "15";
		
		private const string ELEMENT_NAME = "name";
		private const string ELEMENT_XPATH = "xpath";
		private const string ELEMENT_ITEM = "item";
		private const string ELEMENT_DEFINITION = "definition";
		
		private string name;
		private string xpath;
		private XmlNode definition;
		
		private readonly ArrayList itemList = new ArrayList();
		
		public Group(XmlNode node)
		{
			if (node == null)
			{
				String message = "node is null.";
				throw new ArgumentNullException("node", message);
			}

			extracts(node);
		}
		
		private void  extracts(XmlNode node)
		{
			// Only direct children are read and unknown element names are ignored; a repeated
			// name, xpath or definition child replaces the earlier one.
			foreach (XmlNode child in node.ChildNodes)
			{
				switch (child.Name)
				{
					case ELEMENT_NAME: name = child.InnerText; break;
					case ELEMENT_XPATH: xpath = child.InnerText; break;
					case ELEMENT_DEFINITION: definition = child; break;
					// An item lacking a name or xpath child stores null in that slot instead of
					// failing.
					case ELEMENT_ITEM: itemList.Add(new String[] { child[ELEMENT_NAME]?.InnerText, child[ELEMENT_XPATH]?.InnerText }); break;
				}
			}
		}
		
		public virtual String getName()
		{
			return name;
		}
		
		public virtual String getXPath()
		{
			return xpath;
		}
		
		public virtual int getItemCount()
		{
			return itemList.Count;
		}
		
		public virtual String getItemName(int index)
		{
			// index must lie in 0 to getItemCount()-1, or ArrayList throws
			// ArgumentOutOfRangeException.
			return ((String[]) itemList[index])[0];
		}
		
		public virtual String getItemXPath(int index)
		{
			return ((String[]) itemList[index])[1];
		}
		
		public virtual XmlNode getDefinition()
		{
			return definition;
		}
	}
}
