/*
 * Extension methods that read and write simple name-to-text values stored as child elements of an
 * XmlElement. Reads scan the direct children for the first element whose name matches
 * case-insensitively and return its inner text. Writes go through CheckAddChild, which reuses the
 * first matching child or appends a new one, so repeated SetValue calls with one name update a
 * single node.
 */
using System;
using System.Xml;
using System.Globalization;

namespace System.Xml
{
    public static class XmlElementHelper
    {
        public static string GetValue(
            this XmlElement This,
            string childNodeName)
        {
            return GetValue(This, childNodeName, string.Empty);
        }

        public static string GetValue(
            this XmlElement This,
            string childNodeName,
            string defaultValue)
        {
            // Only direct children are searched, not deeper descendants, and non-element nodes
            // such as text or comments are skipped by the NodeType check.
            foreach (XmlNode childNode in This.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element
                    && string.Equals(childNode.Name, childNodeName, StringComparison.OrdinalIgnoreCase))
                {
                    return childNode.InnerText;
                }
            }
            return defaultValue;
        }

        public static object GetValue(
            this XmlElement This,
            string childNodeName,
            object defaultValue)
        {
            foreach (XmlNode childNode in This.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element
                    && string.Equals(childNode.Name, childNodeName, StringComparison.OrdinalIgnoreCase))
                {
                    // Even with a non-string default, a found value comes back as its string text;
                    // only a miss returns defaultValue as given.
                    return childNode.InnerText;
                }
            }
            return defaultValue;
        }

        public static void SetValue(
            this XmlElement This,
            string childNodeName,
            int value)
        {
            // The number is formatted with the current culture, so the text written depends on the
            // culture active at the time.
            This.SetValue(childNodeName, value.ToString(CultureInfo.CurrentCulture));
        }

        public static void SetValue(
            this XmlElement This,
            string childNodeName,
            string value)
        {
            XmlNode childNode = This.CheckAddChild(childNodeName);
            if (childNode != null)
            {
                childNode.InnerText = value;
            }
        }

        public static void SetValue(
            this XmlElement This,
            string childNodeName,
            object value)
        {
            XmlNode childNode = This.CheckAddChild(childNodeName);
            if (childNode != null)
            {
                if (value != null)
                {
                    childNode.InnerText = value.ToString();
                }
                else
                {
                    // A null value leaves an empty element in place rather than removing the node.
                    childNode.InnerText = string.Empty;
                }
            }
        }

        public static void RemoveChild(
            this XmlElement This,
            string childNodeName)
        {
            XmlNode childNode = This.FindChild(childNodeName);
            if (childNode != null)
            {
                This.RemoveChild(childNode);
            }
        }

        public static XmlNode FindChild(
            this XmlElement This,
            string childNodeName)
        {
            foreach (XmlNode childNode in This.ChildNodes)
            {
                // Unlike GetValue, this matches any node type by name, so a non-element node with
                // a matching name can be returned here.
                if (string.Equals(childNode.Name, childNodeName, StringComparison.OrdinalIgnoreCase))
                {
                    return childNode;
                }
            }

            return null;
        }

        public static XmlElement CheckAddChild(
            this XmlElement This,
            string childNodeName)
        {
            XmlNode childNode = This.FindChild(childNodeName);
            if (childNode == null)
            {
                childNode = This.OwnerDocument.CreateElement(childNodeName);
                This.AppendChild(childNode);
            }

            // If the first match is not an element, the cast yields null and SetValue then writes
            // nothing.
            return childNode as XmlElement;
        }

        public static XmlElement AddChild(
            this XmlElement This,
            string childNodeName)
        {
            // Always creates a new element, even when one with this name exists, so duplicates can
            // result; GetValue then reads only the first.
            XmlElement childElement = This.OwnerDocument.CreateElement(childNodeName);
            This.AppendChild(childElement);
            return childElement;
        }
    }
}
