/*
 * Static helpers over the System.Xml DOM: case-insensitive lookup of attributes and child nodes,
 * get-or-create of child elements and their text, a lenient integer parser, and a copier that
 * rebuilds nodes inside a target document. Importing runs ImportChildren, which calls
 * XmlImportNode for each child; elements, attributes and fragments recurse back through
 * ImportChildren. ImportAttributes copies only specified attributes, using the document's own
 * ImportNode. Lookups return the first match and give null or an empty string when nothing
 * matches.
 */
using System;
using System.Xml;

namespace ZALRELIN.Serialization
{
	public static class XmlUtils
	{
		public static bool SameText(string a, string b)
		{
			// The ignore-case flag makes "ID" and "id" equal; two nulls also compare equal.
			return String.Compare(a, b, true) == 0;
		}

		public static int StrToIntDef(string str, int nDefault)
		{
			int result = nDefault;
			// A null or empty string returns nDefault untouched.
			if(!string.IsNullOrEmpty(str)) 
			{
				char c = str[0];
				// "0x1F" and "$1F" both yield 31; "0x" alone is too short for this branch and
				// fails the decimal parse, giving nDefault.
				if(str.Length >= 3 && c == '0' && (str[1] == 'X' || str[1] == 'x')) 
				{
					int.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out result);
				}
				else if(c == '$')
				{
					int.TryParse(str.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out result);
				}
				else if(!int.TryParse(str, out result))
				{
					result = nDefault;
				}
			}
			return result;
		}

		public static string GetXmlNodeAttribute(XmlElement Node, string AttrName)
		{
			// Matches the qualified name, prefix included, and the first match wins.
			foreach(XmlAttribute attr in Node.Attributes) 
			{
				if(SameText(attr.Name, AttrName))
				{
					return attr.Value;
				}
			}
			return null;
		}

		public static string GetXmlNodeAttribute(XmlElement Node, string AttrName1, string AttrName2)
		{
			string result = GetXmlNodeAttribute(Node, AttrName1);
			// An attribute that is present but empty also falls through to the second name.
			if(string.IsNullOrEmpty(result))
			{
				result = GetXmlNodeAttribute(Node, AttrName2);
			}
			return result;
		}

		public static void SetXmlNodeAttribute(XmlElement Node, string AttrName, string value)
		{
			// Unlike the getters, this matches the name exactly, with case.
			Node.SetAttribute(AttrName, value);
		}

		public static XmlNode FindChildNode(XmlNode ParentNode, string childNodeName)
		{
			// Every child node type is checked, not only elements.
			foreach(XmlNode node in ParentNode.ChildNodes) 
			{
				if(SameText(node.Name, childNodeName)) 
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// 查找节点ParentNode下的节点childNodeName，如果没有则添加它
		/// </summary>
		public static XmlElement CheckAddChildElement(XmlNode ParentNode, string childNodeName) 
		{
			XmlNode node = FindChildNode(ParentNode, childNodeName);
			if(node == null) 
			{
				node = AddChildElement(ParentNode, childNodeName);
			}
			// A non-element match, such as a processing instruction with that name, yields null
			// here; SetChildNodeInnerText checks for that.
			return node as XmlElement;
		}

		/// <summary>
		/// 直接添加节点ParentNode下的节点childNodeName
		/// </summary>
		public static XmlElement AddChildElement(XmlNode ParentNode, string childNodeName) 
		{
			XmlElement node;
			// A document's OwnerDocument is null, so a document must create the element itself.
			if(ParentNode is XmlDocument)
			{
				node = ((XmlDocument)ParentNode).CreateElement(childNodeName);
			}
			else
			{
				node = ParentNode.OwnerDocument.CreateElement(childNodeName);
			}
			ParentNode.AppendChild(node);
			return node;
		}

		public static string GetChildNodeInnerText(XmlNode ParentNode, string childNodeName) 
		{
			foreach(XmlNode node in ParentNode.ChildNodes) 
			{
				if(node.NodeType == XmlNodeType.Element && SameText(node.Name, childNodeName))
				{
					return node.InnerText;
				}
			}
			// A missing child and an empty one both return an empty string.
			return string.Empty;
		}

		public static void SetChildNodeInnerText(XmlElement ParentNode, string childNodeName, string Value)
		{
			XmlNode node = CheckAddChildElement(ParentNode, childNodeName);
			if(node != null)
			{
				node.InnerText = Value;
			}
		}

		public static void ImportAttributes(XmlDocument doc, XmlNode fromElem, XmlNode toElem)
		{
			int count = fromElem.Attributes.Count;
			for(int i = 0; i < count; i++)
			{
				// Specified skips attributes supplied only as DTD or schema defaults.
				if(fromElem.Attributes[i].Specified)
				{
					// SetNamedItem replaces any attribute of the same name already on toElem.
					toElem.Attributes.SetNamedItem(doc.ImportNode(fromElem.Attributes[i], true));
				}
			}
		}

		public static void ImportChildren(XmlDocument doc, XmlNode fromNode, XmlNode toNode, bool deep)
		{
			for(XmlNode node = fromNode.FirstChild; node != null; node = node.NextSibling)
			{
				// Copies are appended, so fromNode keeps its own children.
				toNode.AppendChild(XmlImportNode(doc, node, deep));
			}
		}

		private static XmlNode XmlImportNode(XmlDocument doc, XmlNode node, bool deep)
		{
			// Keeps the source node's prefix, local name and namespace.
			return XmlImportNode(doc, node, node.Prefix, node.LocalName, node.NamespaceURI, deep);
		}

		public static XmlNode XmlImportNode(XmlDocument doc, XmlNode node, string newPrefix, string newLocalName, string newNamespaceURI, bool deep)
		{
			XmlNode newNode = null;
			if(node == null)
			{
				throw new InvalidOperationException("Cannot import a null node.");
			}
			switch(node.NodeType)
			{
				case XmlNodeType.Attribute:
					newNode = doc.CreateAttribute(newPrefix, newLocalName, newNamespaceURI);
					// An attribute's value lives in its child nodes, so they are always copied,
					// whatever deep says.
					ImportChildren(doc, node, newNode, true);
					return newNode;

				case XmlNodeType.Element:
					newNode = doc.CreateElement(newPrefix, newLocalName, newNamespaceURI);
					// Attributes are copied even when deep is false, so a shallow copy is the
					// element and its attributes without children.
					ImportAttributes(doc, node, newNode);
					if(deep)
					{
						ImportChildren(doc, node, newNode, deep);
					}
					return newNode;

				case XmlNodeType.Text:
					return doc.CreateTextNode(node.Value);

				case XmlNodeType.CDATA:
					return doc.CreateCDataSection(node.Value);

				case XmlNodeType.EntityReference:
					return doc.CreateEntityReference(node.Name);

				case XmlNodeType.ProcessingInstruction:
					return doc.CreateProcessingInstruction(node.Name, node.Value);

				case XmlNodeType.Comment:
					return doc.CreateComment(node.Value);

				case XmlNodeType.DocumentType:
					XmlDocumentType docType = (XmlDocumentType)node;
					return doc.CreateDocumentType(docType.Name, docType.PublicId, docType.SystemId, docType.InternalSubset);

				case XmlNodeType.DocumentFragment:
					newNode = doc.CreateDocumentFragment();
					if(deep)
					{
						ImportChildren(doc, node, newNode, deep);
					}
					return newNode;

				case XmlNodeType.Whitespace:
					return doc.CreateWhitespace(node.Value);

				case XmlNodeType.SignificantWhitespace:
					return doc.CreateSignificantWhitespace(node.Value);

				case XmlNodeType.XmlDeclaration:
					XmlDeclaration declaration = (XmlDeclaration)node;
					return doc.CreateXmlDeclaration(declaration.Version, declaration.Encoding, declaration.Standalone);
			}
			// Any node type not listed above, such as Document, ends here.
			throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Cannot import nodes of type '{0}'.", new object[] { node.NodeType.ToString() }));
		}
	}
}
