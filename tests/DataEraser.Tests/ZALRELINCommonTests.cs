using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace DataEraser.Tests
{
	// Part 004: jobs L1 (binary read/write), L2 (MIME types), L3 (helpers).
	public class ZALRELINCommonTests
	{
		[Fact]
		public void BigEndianWriteThenReadRoundTrips()
		{
			var stream = new MemoryStream();
			var writer = new BEBinaryWriter(stream);
			writer.Write((short)-2);
			writer.Write(0x01020304);
			writer.Write(0x0102030405060708L);
			writer.Write((ushort)0xABCD);
			writer.Write(1.5f);
			writer.Write(-2.25d);
			writer.Flush();

			byte[] bytes = stream.ToArray();
			Assert.Equal(new byte[] { 0xFF, 0xFE, 1, 2, 3, 4, 1, 2, 3, 4, 5, 6, 7, 8, 0xAB, 0xCD }, bytes.Take(16).ToArray());

			stream.Position = 0;
			var reader = new BEBinaryReader(stream);
			Assert.Equal(-2, reader.ReadInt16());
			Assert.Equal(0x01020304, reader.ReadInt32());
			Assert.Equal(0x0102030405060708L, reader.ReadInt64());
			Assert.Equal(0xABCD, reader.ReadUInt16());
			Assert.Equal(1.5f, reader.ReadSingle());
			Assert.Equal(-2.25d, reader.ReadDouble());
		}

		[Fact]
		public void LittleEndianReaderAndConverterAgree()
		{
			byte[] bytes = { 4, 3, 2, 1, 8, 7, 6, 5, 4, 3, 2, 1 };
			var reader = new LEBinaryReader(new MemoryStream(bytes));
			Assert.Equal(0x01020304, reader.ReadInt32());
			Assert.Equal(0x0102030405060708UL, reader.ReadUInt64());
			Assert.Equal(0x01020304u, LEBitConverter.ToUInt32(bytes, 0));
			Assert.Equal(new byte[] { 4, 3, 2, 1 }, LEBitConverter.GetBytes(0x01020304));
			Assert.Equal(2.5d, LEBitConverter.ToDouble(BitConverter.GetBytes(2.5d), 0));
		}

		[Fact]
		public void MimeTypesLookUpByNameAndBack()
		{
			Assert.Equal("image/jpeg", MimeTypes.MimeTypeByFileName("IMG_0001.JPG"));
			Assert.Equal(MediaType.Image, MimeTypes.MediaTypeByFileName("a.png"));
			Assert.False(string.IsNullOrEmpty(MimeTypes.ExtensionByMimeType("image/jpeg")));
			Assert.True(string.IsNullOrEmpty(MimeTypes.MimeTypeByFileName("file.nosuchext")));
			Assert.Equal(string.Empty, MimeTypes.MimeTypeByFileName(null));
		}

		[Fact]
		public void StringRandomXmlRationalAndBufferHelpers()
		{
			Assert.Null(((string)null).SafeToUpper());
			Assert.True("  \t".IsNullOrWhiteSpace());
			Assert.Equal("a,1,b", StringUtils.Join(",", "a", 1, "b"));
			Assert.True(StringUtils.CharInArray('x', new[] { 'a', 'x' }));
			Assert.True("abc中".ContainsChinese());
			Assert.NotEqual(RandomHelper.RandomInt64Value(), RandomHelper.RandomInt64Value());

			var doc = new XmlDocument();
			doc.LoadXml("<root><Name>old</Name></root>");
			doc.DocumentElement.SetValue("Name", "new");
			doc.DocumentElement.SetValue("Count", 3);
			Assert.Equal("new", doc.DocumentElement.GetValue("name"));
			Assert.Equal("3", doc.DocumentElement.GetValue("Count"));
			Assert.Equal("none", doc.DocumentElement.GetValue("Missing", "none"));

			var rational = new Rational(new byte[] { 3, 0, 0, 0, 4, 0, 0, 0 });
			Assert.Equal(0.75, rational.ToDouble);

			Assert.Equal(StreamBufferedLevel.NoNeed, new MemoryStream().GetBufferedLevel());
			Assert.Equal(StreamBufferedLevel.None, new BufferedStream(new MemoryStream()).GetBufferedLevel());
		}
	}
}
