using System;
using System.IO;
using System.Text;
using GALTENEX.Serialization;
using Xunit;

namespace DataEraser.Tests
{
	// Part 006: job L4 (read and write XML and binary property lists).
	public class PListTests
	{
		// The front end's command plist for a partial erase (cmd 2000), as CmdAnalyze reads it.
		const string CommandXml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<!DOCTYPE plist PUBLIC ""-//Apple//DTD PLIST 1.0//EN"" ""http://www.apple.com/DTDs/PropertyList-1.0.dtd"">
<plist version=""1.0""><dict>
	<key>ClearType</key><array><string>callhistory</string></array>
	<key>DeleteType</key><dict>
		<key>contact</key><array><integer>12</integer><integer>15</integer></array>
		<key>photo</key><array><string>DCIM/100APPLE/IMG_0001.JPG</string></array>
		<key>sms</key><array><dict><key>MessageId</key><integer>7</integer><key>ThreadId</key><integer>3</integer></dict></array>
	</dict>
	<key>EraserDataType</key><array><string>photo</string></array>
	<key>OperationType</key><integer>2000</integer>
</dict></plist>";

		// The same plist in binary form, written by another plist writer (Python's plistlib).
		const string CommandBinary = "YnBsaXN0MDDUAQIDBAUHFhdZQ2xlYXJUeXBlWkRlbGV0ZVR5cGVeRXJhc2VyRGF0YVR5cGVdT3BlcmF0aW9uVHlwZaEGW2NhbGxoaXN0b3J50wgJCgsOEFdjb250YWN0VXBob3RvU3Ntc6IMDRAMEA+hD18QGkRDSU0vMTAwQVBQTEUvSU1HXzAwMDEuSlBHoRHSEhMUFVlNZXNzYWdlSWRYVGhyZWFkSWQQBxADoQkRB9AIERsmNUNFUVhgZmptb3FzkJKXoaqsrrAAAAAAAAABAQAAAAAAAAAYAAAAAAAAAAAAAAAAAAAAsw==";

		static void AssertCommand(NSPropertyList plist)
		{
			Assert.NotNull(plist);
			Assert.Equal(2000, (int)plist.ContentDict["OperationType"]);
			Assert.Equal("callhistory", (string)(plist.ContentDict["ClearType"] as NSArray)[0]);
			Assert.Equal("photo", (string)(plist.ContentDict["EraserDataType"] as NSArray)[0]);
			NSDictionary deleteType = plist.ContentDict["DeleteType"] as NSDictionary;
			NSArray contacts = deleteType["contact"] as NSArray;
			Assert.Equal(new object[] { 12, 15 }, contacts.ToArray());
			Assert.Equal("DCIM/100APPLE/IMG_0001.JPG", (deleteType["photo"] as NSArray)[0]);
			NSDictionary sms = (NSDictionary)(deleteType["sms"] as NSArray)[0];
			Assert.Equal(7, (int)sms["MessageId"]);
			Assert.Equal(3, (int)sms["ThreadId"]);
		}

		[Fact]
		public void ReadsCommandPlistInXmlAndBinary()
		{
			AssertCommand(PListHelper.LoadPropertyList(new MemoryStream(Encoding.UTF8.GetBytes(CommandXml))));
			AssertCommand(PListHelper.LoadPropertyList(new MemoryStream(Convert.FromBase64String(CommandBinary))));
		}

		[Fact]
		public void WrittenPlistReadsBack()
		{
			NSPropertyList read = PListHelper.PropFromPlist(Encoding.UTF8.GetBytes(CommandXml));
			byte[] binary = PListHelper.ToPlist(read);
			Assert.Equal("bplist00", Encoding.ASCII.GetString(binary, 0, 8));
			AssertCommand(PListHelper.LoadPropertyList(new MemoryStream(binary)));

			byte[] xml;
			PListHelper.Plist2XML(binary, out xml);
			Assert.Contains("<key>OperationType</key>", Encoding.UTF8.GetString(xml));
			AssertCommand(PListHelper.PropFromPlist(xml));

			byte[] cancel = PListHelper.ToPlist(new NSDictionary { { "OperationType", 2222 } });
			Assert.Equal(2222, (int)PListHelper.PropFromPlist(cancel).ContentDict["OperationType"]);
		}

		[Fact]
		public void DamagedPlistGivesNull()
		{
			byte[] xml = Encoding.UTF8.GetBytes(CommandXml.Substring(0, CommandXml.Length / 2));
			byte[] binary = Convert.FromBase64String(CommandBinary);
			Array.Resize(ref binary, binary.Length - 40);
			Assert.Null(PListHelper.LoadPropertyList(new MemoryStream(xml)));
			Assert.Null(PListHelper.LoadPropertyList(new MemoryStream(binary)));
			Assert.Null(PListHelper.PropFromPlist(new byte[0]));
			byte[] converted;
			PListHelper.Plist2XML(binary, out converted);
			Assert.Null(converted);
		}

		[Fact]
		public void KeyedArchiveKeepsUidsAndValueTypes()
		{
			// The shape of a Manifest.db file property (an NSKeyedArchiver archive).
			byte[] digest = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 };
			NSDictionary file = new NSDictionary
			{
				{ "$class", new NSDictionary { { "CF$UID", 3 } } },
				{ "Digest", new NSDictionary { { "CF$UID", 2 } } },
				{ "Size", 5000000000L },
				{ "Mode", (ushort)33188 },
				{ "Ratio", 0.5 },
			};
			NSArray objects = new NSArray { "$null", file, digest, "MBFile" };
			byte[] binary = PListHelper.ToPlist(new NSDictionary
			{
				{ "$archiver", "NSKeyedArchiver" },
				{ "$objects", objects },
				{ "$top", new NSDictionary { { "root", new NSDictionary { { "CF$UID", 1 } } } } },
			});

			var raw = (Claunia.PropertyList.NSDictionary)Claunia.PropertyList.PropertyListParser.Parse(binary);
			Assert.IsType<Claunia.PropertyList.UID>(((Claunia.PropertyList.NSDictionary)raw["$top"])["root"]);

			NSPropertyList plist = PListHelper.PropFromPlist(binary);
			NSArray readObjects = plist.ContentDict.TryGetValue("$objects", (NSArray)null);
			NSDictionary readFile = (NSDictionary)readObjects[1];
			Assert.Equal(3, (int)((NSDictionary)readFile["$class"])["CF$UID"]);
			Assert.Equal(5000000000L, readFile["Size"]);
			Assert.Equal(33188, readFile["Mode"]);
			Assert.Equal(0.5, readFile["Ratio"]);
			Assert.Equal(digest, readObjects[2]);
			NSDictionary top = (NSDictionary)plist.ContentDict["$top"];
			Assert.Equal(1, ((NSDictionary)top["root"]).TryGetValue("CF$UID", 0));

			byte[] xml;
			PListHelper.Plist2XML(binary, out xml);
			Assert.Contains("<key>CF$UID</key>", Encoding.UTF8.GetString(xml));
		}
	}
}
