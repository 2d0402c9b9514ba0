using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using GALTENEX.Serialization;
using Xunit;
using ZALRELIN.Serialization;

namespace DataEraser.Tests
{
	public enum SampleMode { None, Fill, [XmlEnum("wipe")] Wipe }

	public class SampleInner
	{
		public string Path;
		public int Size;
	}

	public class SampleItem
	{
		[XmlKey]
		public int Id;
		[XmlAttribute("name")]
		public string Name;
		public int Count;
		public SampleMode Mode;
		public SampleInner Inner;
	}

	public class SampleRecord
	{
		public string Name;
		public long Length;
		public SampleMode Mode;
		public byte[] Hash;
		public List<string> Tags;
		public SampleInner Inner;
	}

	public class SampleHolder
	{
		[XmlIgnore]
		public string Note;
		public SampleInner Inner;
	}

	public class SamplePropertyHolder
	{
		public SampleInner Inner { get; set; }
	}

	public enum SampleSize : byte { Small, Large }

	public class SampleAlbum : SampleInner
	{
		public string Album;
	}

	public class SampleSettings
	{
		public enum Kind { None, Full, [XmlEnum("part")] Partial }
		public Kind Erase;
		public Kind Step { get; set; }
		public SampleSize Size { get; set; }
		[XmlAttribute("mode")]
		public SampleMode Mode;
		public SampleInner Inner;
		[XmlElement("inner")]
		public SampleInner Element;
	}

	public class SampleNote
	{
		[XmlText]
		public string Text;
	}

	public class SampleLists
	{
		public int[] Counts;
		public SampleMode[] Modes;
		public List<string> Tags;
		public List<long> Sizes;
		[XmlElement]
		public SampleInner[] Inners;
		[XmlArrayItem("inner")]
		public ArrayList Items;
	}

	public interface ISampleShape { }

	public class SampleSquare : ISampleShape
	{
		public int Side;
	}

	public class SampleDrawing
	{
		public string Name;
		public ISampleShape Shape;
	}

	public struct SamplePoint
	{
		public int A;
	}

	public class SamplePoints
	{
		[XmlArrayItem(Type = typeof(SamplePoint))]
		public ArrayList Points;
	}

	// Part 006: job L5 (object <-> plist tree, object <-> simple XML).
	public class SerializationTests
	{
		[Fact]
		public void PListSerializerRoundTripsThroughBinaryPlist()
		{
			var record = new SampleRecord
			{
				Name = "IMG_0001.JPG", Length = 5000000000L, Mode = SampleMode.Fill, Hash = new byte[] { 1, 2, 3 },
				Tags = new List<string> { "camera", "roll" }, Inner = new SampleInner { Path = "DCIM/100APPLE", Size = 42 },
			};
			var serializer = new PListSerializer();
			var dict = new NSDictionary();
			serializer.Serialize(dict, record);
			Assert.Equal("Fill", dict["Mode"]);

			NSPropertyList plist = PListHelper.PropFromPlist(PListHelper.ToPlist(dict));
			var back = (SampleRecord)serializer.Deserialize(plist.ContentDict, typeof(SampleRecord));
			Assert.Equal("IMG_0001.JPG", back.Name);
			Assert.Equal(5000000000L, back.Length);
			Assert.Equal(SampleMode.Fill, back.Mode);
			Assert.Equal(new byte[] { 1, 2, 3 }, back.Hash);
			Assert.Equal(new[] { "camera", "roll" }, back.Tags);
			Assert.Equal("DCIM/100APPLE", back.Inner.Path);
			Assert.Equal(42, back.Inner.Size);
		}

		[Fact]
		public void PListSerializerWritesEnumsByName()
		{
			var settings = new SampleSettings { Erase = SampleSettings.Kind.Full, Step = SampleSettings.Kind.Partial, Size = SampleSize.Large };
			var serializer = new PListSerializer();
			var dict = new NSDictionary();
			serializer.Serialize(dict, settings);
			Assert.Equal("Full", dict["Erase"]);
			Assert.Equal("part", dict["Step"]);
			Assert.Equal("Large", dict["Size"]);

			var back = (SampleSettings)serializer.Deserialize(PListHelper.PropFromPlist(PListHelper.ToPlist(dict)).ContentDict, typeof(SampleSettings));
			Assert.Equal(SampleSettings.Kind.Full, back.Erase);
			Assert.Equal(SampleSettings.Kind.Partial, back.Step);
			Assert.Equal(SampleSize.Large, back.Size);
		}

		[Fact]
		public void PListSerializerKeepsObjectAndTextMembersThroughAFile()
		{
			var settings = new SampleSettings { Inner = new SampleAlbum { Path = "DCIM", Album = "Camera" }, Element = new SampleInner { Path = "x", Size = 2 } };
			var serializer = new PListSerializer();
			var dict = new NSDictionary();
			serializer.Serialize(dict, settings);
			var back = (SampleSettings)serializer.Deserialize(PListHelper.PropFromPlist(PListHelper.ToPlist(dict)).ContentDict, typeof(SampleSettings));
			Assert.Equal("DCIM", back.Inner.Path);
			Assert.Equal(2, back.Element.Size);

			dict = new NSDictionary();
			serializer.Serialize(dict, new SampleNote { Text = "hello" });
			Assert.Equal("hello", ((SampleNote)serializer.Deserialize(dict, typeof(SampleNote))).Text);
		}

		[Fact]
		public void AMemberDeclaredAsAnInterfaceIsLeftOutAndTheRestReadsBack()
		{
			var drawing = new SampleDrawing { Name = "d", Shape = new SampleSquare { Side = 3 } };
			var plistSerializer = new PListSerializer();
			var dict = new NSDictionary();
			plistSerializer.Serialize(dict, drawing);
			Assert.Equal("d", ((SampleDrawing)plistSerializer.Deserialize(PListHelper.PropFromPlist(PListHelper.ToPlist(dict)).ContentDict, typeof(SampleDrawing))).Name);

			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			var xmlSerializer = new SimpleXmlSerializer();
			XmlElement element = xmlSerializer.SerializeToNewChild(root, drawing);
			Assert.Equal("d", ((SampleDrawing)xmlSerializer.Deserialize(element, typeof(SampleDrawing))).Name);
		}

		[Fact]
		public void PListSerializerReadsEnumArraysAndUntypedItems()
		{
			var serializer = new PListSerializer();
			var dict = new NSDictionary();
			serializer.Serialize(dict, new SampleLists { Modes = new[] { SampleMode.Fill, SampleMode.Wipe }, Sizes = new List<long> { 5 }, Items = new ArrayList { "a", new SampleInner() } });
			var back = (SampleLists)serializer.Deserialize(PListHelper.PropFromPlist(PListHelper.ToPlist(dict)).ContentDict, typeof(SampleLists));
			Assert.Equal(new[] { SampleMode.Fill, SampleMode.Wipe }, back.Modes);
			Assert.Equal(new[] { 5L }, back.Sizes);
			Assert.Equal("a", back.Items[0]);
			Assert.Equal(2, back.Items.Count);

			back = (SampleLists)serializer.Deserialize(new NSDictionary { { "Modes", new NSArray { "Wipe", "Fill" } } }, typeof(SampleLists));
			Assert.Equal(new[] { SampleMode.Wipe, SampleMode.Fill }, back.Modes);
		}

		[Fact]
		public void APropertyListFillsTheFirstMemberThatIsNotIgnored()
		{
			var serializer = new PListSerializer();
			var dict = new NSDictionary();
			serializer.Serialize(dict, new SampleInner { Path = "DCIM", Size = 5 });
			var plist = new NSPropertyList(dict);
			Assert.Equal("DCIM", ((SampleHolder)serializer.Deserialize(plist, typeof(SampleHolder))).Inner.Path);
			Assert.Equal(5, ((SamplePropertyHolder)serializer.Deserialize(plist, typeof(SamplePropertyHolder))).Inner.Size);
		}

		[Fact]
		public void ChangesKeepKeyMembers()
		{
			var before = new SampleItem { Id = 9, Name = "a", Count = 1 };
			var after = new SampleItem { Id = 9, Name = "b", Count = 1 };

			var plistSerializer = new PListSerializer();
			var changes = new NSDictionary();
			plistSerializer.Serialize(changes, typeof(SampleItem), after, before);
			Assert.Equal(new[] { "Id", "name" }, changes.Keys);
			Assert.Equal(new[] { "name" }, plistSerializer.GetChanges(before, after).Keys);

			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			new SimpleXmlSerializer().SerializeToNewChild(root, typeof(SampleItem), after, before);
			Assert.Equal("<SampleItem name=\"b\"><Id>9</Id></SampleItem>", root.InnerXml);
		}

		[Fact]
		public void SimpleXmlSerializerRoundTrips()
		{
			var item = new SampleItem { Id = 3, Name = "Notes", Count = 12, Mode = SampleMode.Wipe, Inner = new SampleInner { Path = "x/y", Size = 7 } };
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			var serializer = new SimpleXmlSerializer();
			XmlElement element = serializer.SerializeToNewChild(root, item);
			Assert.Equal("Notes", element.GetAttribute("name"));
			Assert.Equal("wipe", XmlUtils.GetChildNodeInnerText(element, "Mode"));

			var back = (SampleItem)serializer.Deserialize(element, typeof(SampleItem));
			Assert.Equal(3, back.Id);
			Assert.Equal("Notes", back.Name);
			Assert.Equal(12, back.Count);
			Assert.Equal(SampleMode.Wipe, back.Mode);
			Assert.Equal("x/y", back.Inner.Path);
			Assert.Equal(7, back.Inner.Size);
		}

		[Fact]
		public void SimpleXmlSerializerWritesEnumAndObjectMembersAndReadsThemBack()
		{
			var settings = new SampleSettings
			{
				Erase = SampleSettings.Kind.Full, Step = SampleSettings.Kind.Partial, Size = SampleSize.Large, Mode = SampleMode.Fill,
				Inner = new SampleAlbum { Path = "DCIM", Album = "Camera" },
			};
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			var serializer = new SimpleXmlSerializer();
			XmlElement element = serializer.SerializeToNewChild(root, settings);
			Assert.Equal("Full", XmlUtils.GetChildNodeInnerText(element, "Erase"));
			Assert.Equal("part", XmlUtils.GetChildNodeInnerText(element, "Step"));
			Assert.Equal("Large", XmlUtils.GetChildNodeInnerText(element, "Size"));

			var back = (SampleSettings)serializer.Deserialize(element, typeof(SampleSettings));
			Assert.Equal(SampleSettings.Kind.Full, back.Erase);
			Assert.Equal(SampleSettings.Kind.Partial, back.Step);
			Assert.Equal(SampleSize.Large, back.Size);
			Assert.Equal(SampleMode.Fill, back.Mode);
			Assert.Equal("DCIM", back.Inner.Path);
		}

		[Fact]
		public void SimpleXmlSerializerSkipsAnEnumNameTheEnumDoesNotHold()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<SampleRecord><Mode>Grumpy</Mode><Name>Q</Name></SampleRecord>");
			var back = (SampleRecord)new SimpleXmlSerializer().Deserialize(doc.DocumentElement, typeof(SampleRecord));
			Assert.Equal("Q", back.Name);
			Assert.Equal(SampleMode.None, back.Mode);
		}

		[Fact]
		public void SimpleXmlSerializerRoundTripsArraysAndLists()
		{
			var lists = new SampleLists
			{
				Counts = new[] { 1, 2 }, Modes = new[] { SampleMode.Fill }, Tags = new List<string> { "camera" },
				Inners = new[] { new SampleInner { Path = "a" } }, Items = new ArrayList { new SampleInner() },
			};
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			var serializer = new SimpleXmlSerializer();
			XmlElement element = serializer.SerializeToNewChild(root, lists);
			Assert.Equal("<Int32>1</Int32><Int32>2</Int32>", element["Counts"].InnerXml);
			Assert.Equal("<String>camera</String>", element["Tags"].InnerXml);

			var back = (SampleLists)serializer.Deserialize(element, typeof(SampleLists));
			Assert.Equal(new[] { 1, 2 }, back.Counts);
			Assert.Equal(new[] { SampleMode.Fill }, back.Modes);
			Assert.Equal("a", back.Inners[0].Path);
		}

		[Fact]
		public void SimpleXmlSerializerWritesStructItemsOfAListByTheirFields()
		{
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			var serializer = new SimpleXmlSerializer();
			XmlElement element = serializer.SerializeToNewChild(root, new SamplePoints { Points = new ArrayList { new SamplePoint { A = 1 }, new SamplePoint { A = 2 } } });
			var back = (SamplePoints)serializer.Deserialize(element, typeof(SamplePoints));
			Assert.Equal(new object[] { new SamplePoint { A = 1 }, new SamplePoint { A = 2 } }, back.Points.ToArray());
		}

		[Fact]
		public void SimpleXmlSerializerReadsAByteArrayBackFromItsBase64()
		{
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root");
			doc.AppendChild(root);
			var serializer = new SimpleXmlSerializer();
			XmlElement element = serializer.SerializeToNewChild(root, new SampleRecord { Hash = new byte[] { 1, 2, 3 } });
			Assert.Equal("AQID", XmlUtils.GetChildNodeInnerText(element, "Hash"));
			Assert.Equal(new byte[] { 1, 2, 3 }, ((SampleRecord)serializer.Deserialize(element, typeof(SampleRecord))).Hash);
		}
	}
}
