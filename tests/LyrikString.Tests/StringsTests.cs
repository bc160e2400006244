/*
 * xUnit tests that pin down how Strings turns text into bytes, one-char-per-byte strings, HTML,
 * URLs and files, and how it detects and writes byte order marks. Each test makes its own Strings,
 * so a DefaultCharset change stays inside that test. xUnit builds a new class instance per test,
 * so each test gets its own temp directory from the constructor, and Dispose deletes it
 * recursively. File tests save and read the same path in sequence, so the order of calls inside a
 * test matters.
 */
using System;
using System.IO;
using Xunit;

namespace LyrikString.Tests
{
	public class StringsTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits without hyphens, so each instance gets a distinct
		/// directory name.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "LyrikString.Tests." + Guid.NewGuid().ToString("N"));

		public StringsTests() { Directory.CreateDirectory(dir); }

		public void Dispose() { Directory.Delete(dir, true); }

		[Fact]
		public void DefaultCharset_SwitchesOnKnownNameOnly()
		{
			Strings s = new Strings();
			Assert.Equal("us-ascii", s.DefaultCharset);
			// Under the default us-ascii, '€' cannot be mapped and becomes '?' (0x3F). After the
			// switch, the same call gives 0x80, so Encodings.ASCII follows DefaultCharset.
			Assert.Equal(new byte[] { 0x3F }, s.toByteArray("€", Strings.Encodings.ASCII));
			s.DefaultCharset = "windows-1252";
			string name = s.DefaultCharset;
			// The exact spelling the getter returns is left open; it is kept only to check that a
			// later bad name changes nothing.
			Assert.NotEqual("US-ASCII", name);
			Assert.Equal(new byte[] { 0x80 }, s.toByteArray("€", Strings.Encodings.ASCII));
			Assert.Equal("€", s.fromByteArray(new byte[] { 0x80 }, Strings.Encodings.ASCII));
			// An unknown name keeps the previous charset instead of throwing or resetting it.
			s.DefaultCharset = "no-such-charset";
			Assert.Equal(name, s.DefaultCharset);
		}

		[Theory]
		[InlineData(Strings.Encodings.ASCII, new byte[] { 0x61, 0x3F })]
		[InlineData(Strings.Encodings.UTF7, new byte[] { 0x61, 0x2B, 0x41, 0x4F, 0x6B, 0x2D })]
		[InlineData(Strings.Encodings.UTF8, new byte[] { 0x61, 0xC3, 0xA9 })]
		[InlineData(Strings.Encodings.UTF16, new byte[] { 0x61, 0x00, 0xE9, 0x00 })]
		[InlineData(Strings.Encodings.UTF16BE, new byte[] { 0x00, 0x61, 0x00, 0xE9 })]
		[InlineData(Strings.Encodings.UTF32, new byte[] { 0x61, 0, 0, 0, 0xE9, 0, 0, 0 })]
		public void ByteArray_EncodesAndDecodesEachEncoding(Strings.Encodings encode, byte[] bytes)
		{
			Strings s = new Strings();
			Assert.Equal(bytes, s.toByteArray("aé", encode));
			// Only ASCII is lossy: 'é' was written as 0x3F and reads back as '?'.
			Assert.Equal(encode == Strings.Encodings.ASCII ? "a?" : "aé", s.fromByteArray(bytes, encode));
		}

		[Fact]
		public void ByteArray_BinaryKeepsCharsBelow256AndDropsTheRest()
		{
			Strings s = new Strings();
			// Binary gives one byte per char below 256. The chars U+0100 and U+20AC are dropped,
			// not replaced, so four chars yield two bytes.
			Assert.Equal(new byte[] { 0x61, 0xFF }, s.toByteArray("a\u00FF", Strings.Encodings.Binary));
			Assert.Equal(new byte[] { 0x61, 0x62 }, s.toByteArray("a\u0100b\u20AC", Strings.Encodings.Binary));
			Assert.Equal("a\u00FF", s.fromByteArray(new byte[] { 0x61, 0xFF }, Strings.Encodings.Binary));
		}

		[Theory]
		[InlineData(Strings.Encodings.UTF8, "\xEF\xBB\xBFh\xC3\xA9llo")]
		[InlineData(Strings.Encodings.UTF16, "\xFF\xFEh\0\xE9\0l\0l\0o\0")]
		[InlineData(Strings.Encodings.UTF16BE, "\xFE\xFF\0h\0\xE9\0l\0l\0o")]
		[InlineData(Strings.Encodings.UTF32, "\xFF\xFE\0\0h\0\0\0\xE9\0\0\0l\0\0\0l\0\0\0o\0\0\0")]
		public void ByteFile_MarkPicksTheDecodingAndIsDropped(Strings.Encodings encode, string file)
		{
			Strings s = new Strings();
			// toByteFile returns a one-char-per-byte string that starts with the mark.
			// fromByteFile uses that mark to choose the decoding and strips it from the result.
			Assert.Equal(file, s.toByteFile("héllo", encode));
			Assert.Equal("héllo", s.fromByteFile(file));
		}

		[Fact]
		public void ByteFile_UnmarkedUsesDefaultCharsetAndShortIsEmpty()
		{
			Strings s = new Strings();
			Assert.Equal("h\xE9llo", s.toByteFile("h\xE9llo", Strings.Encodings.Binary));
			// Unmarked bytes are decoded with DefaultCharset. us-ascii turns 0xE9 into '?', while
			// iso-8859-1 keeps 'é'.
			Assert.Equal("h?llo", s.fromByteFile("h\xE9llo"));
			s.DefaultCharset = "iso-8859-1";
			Assert.Equal("h\xE9llo", s.fromByteFile("h\xE9llo"));
			Assert.Equal("a", s.fromByteFile(s.toByteFile("a", Strings.Encodings.UTF8)));
			Assert.Equal("abcd", s.fromByteFile("abcd"));
			// Four unmarked bytes decode, but three give an empty string. A marked UTF-8 "a" still
			// works because it is four bytes long.
			Assert.Equal(string.Empty, s.fromByteFile("abc"));
		}

		[Fact]
		public void FileBOM_GivesMarksAndReadsThemUtf32First()
		{
			Strings s = new Strings();
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, s.fileBOM(Strings.Encodings.UTF8));
			Assert.Equal(new byte[] { 0xFF, 0xFE, 0x00, 0x00 }, s.fileBOM(Strings.Encodings.UTF32));
			// Binary, ASCII and UTF7 have no mark, so null is expected for each.
			Assert.Null(s.fileBOM(Strings.Encodings.Binary));
			Assert.Null(s.fileBOM(Strings.Encodings.ASCII));
			Assert.Null(s.fileBOM(Strings.Encodings.UTF7));
			Assert.Equal(Strings.Encodings.UTF32, s.fileBOM(new byte[] { 0xFF, 0xFE, 0x00, 0x00 }));
			Assert.Equal(Strings.Encodings.UTF16, s.fileBOM(new byte[] { 0xFF, 0xFE, 0x61, 0x00 }));
			Assert.Equal(Strings.Encodings.UTF16BE, s.fileBOM(new byte[] { 0xFE, 0xFF, 0x00, 0x61 }));
			Assert.Equal(Strings.Encodings.UTF8, s.fileBOM(new byte[] { 0xEF, 0xBB, 0xBF, 0x61 }));
			// Four bytes without a known mark report Binary.
			Assert.Equal(Strings.Encodings.Binary, s.fileBOM(new byte[] { 0x61, 0x62, 0x63, 0x64 }));
		}

		[Fact]
		public void UTF8_ToAndFromByteString()
		{
			Strings s = new Strings();
			Assert.Equal("\xC3\xA9", s.toUTF8("é"));
			Assert.Equal("é", s.fromUTF8("\xC3\xA9"));
		}

		[Fact]
		public void WideChar_ToAndFromByteString()
		{
			Strings s = new Strings();
			// The result is UTF-16 little-endian as a byte string: 'a' gives 61 00 and '€'
			// (U+20AC) gives AC 20.
			Assert.Equal("a\0\xAC\x20", s.toWideChar("a€"));
			Assert.Equal("a€", s.fromWideChar("a\0\xAC\x20"));
		}

		[Fact]
		public void HTML_EncodesAndDecodesPlainAndThroughEncoding()
		{
			Strings s = new Strings();
			Assert.Equal("&lt;a&amp;b&gt;", s.toHTML("<a&b>"));
			Assert.Equal("<a&b>", s.fromHTML("&lt;a&amp;b&gt;"));
			// With an encoding, each encoded byte becomes a decimal entity: 'é' in UTF-8 is C3 A9,
			// so the output is &#195;&#169;.
			Assert.Equal("&#195;&#169;", s.toHTML("é", Strings.Encodings.UTF8));
			Assert.Equal("é", s.fromHTML("&#195;&#169;", Strings.Encodings.UTF8));
		}

		[Fact]
		public void URL_EncodesAndDecodesPlainAndThroughEncoding()
		{
			Strings s = new Strings();
			Assert.Equal("a+b%26c", s.toURL("a b&c"));
			Assert.Equal("a b&c", s.fromURL("a+b%26c"));
			string url = s.toURL("é €", Strings.Encodings.UTF16);
			// Each UTF-16 byte is escaped on its own. 'é' gives e9 00, a space gives 20 00 and so
			// "+%00", and '€' gives ac 20 and so "%ac+".
			Assert.Equal("%e9%00+%00%ac+", url);
			Assert.Equal("é €", s.fromURL(url, Strings.Encodings.UTF16));
		}

		[Fact]
		public void ParseHTML_DropsTagsAndBreaksLines()
		{
			Strings s = new Strings();
			// Whitespace collapses and the ends are trimmed. <P> adds two CRLFs and <br> adds one,
			// and spaces beside a break vanish. Entities decode after tags are removed, so
			// &lt;b&gt; survives as literal text.
			Assert.Equal("a\r\n\r\nb\r\nc <b>", s.parseHTML(" a \r\n<P>b  <br> c <i>&lt;b&gt;</i>"));
			Assert.Equal("Hello World", s.parseHTML("Hello <b class=\"x\">World</b>"));
			Assert.Equal("x\r\ny", s.parseHTML("x<br />y"));
			// A lone '>' with no opening '<' stays as text.
			Assert.Equal("a\r\nb > c", s.parseHTML("a<br>b > c"));
		}

		[Fact]
		public void FileSave_WritesMarkAtStartOnly()
		{
			Strings s = new Strings();
			string f = Path.Combine(dir, "a.txt");
			s.fileSave(f, "é", 0, true, Strings.Encodings.UTF8);
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, 0xC3, 0xA9 }, File.ReadAllBytes(f));
			// Without the flag, "b" overwrites bytes 2 and 3 in place with 62 00 and writes no
			// mark, so the file stays five bytes long.
			s.fileSave(f, "b", 2, false, Strings.Encodings.UTF16);
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0x62, 0x00, 0xA9 }, File.ReadAllBytes(f));
			// With the flag, the file is rewritten to hold only the new bytes, and Binary adds no
			// mark.
			s.fileSave(f, "xyz", 0, true, Strings.Encodings.Binary);
			Assert.Equal(new byte[] { 0x78, 0x79, 0x7A }, File.ReadAllBytes(f));
		}

		[Fact]
		public void FileSave_OffsetBelowZeroOverwritesAndPastEndAppendsInFilesMark()
		{
			Strings s = new Strings();
			string f = Path.Combine(dir, "b.txt");
			s.fileSave(f, "hello", 0, true, Strings.Encodings.UTF16);
			// A negative offset acts like 0, so 'J' replaces the first mark byte.
			s.fileSave(f, "J", -5, false, Strings.Encodings.Binary);
			Assert.Equal(new byte[] { 0x4A, 0xFE, 0x68, 0x00 }, File.ReadAllBytes(f)[..4]);
			s.fileSave(f, "a", 0, true, Strings.Encodings.UTF16);
			// Past the end the text is appended. It is encoded with the file's own UTF-16 mark,
			// not the ASCII argument, so the file reads back as "ab".
			s.fileSave(f, "b", 100, false, Strings.Encodings.ASCII);
			Assert.Equal("ab", s.fileRead(f, 0, 0));
			s.fileSave(f, "abcd", 0, true, Strings.Encodings.Binary);
			// "abcd" has no mark, so the given UTF-8 is used and E2 82 AC is appended.
			s.fileSave(f, "€", 100, false, Strings.Encodings.UTF8);
			Assert.Equal(new byte[] { 0x61, 0x62, 0x63, 0x64, 0xE2, 0x82, 0xAC }, File.ReadAllBytes(f));
		}

		[Fact]
		public void FileRead_SkipsMarkAndCountsOffsetAndLengthInBytes()
		{
			Strings s = new Strings();
			string f = Path.Combine(dir, "c.txt");
			s.fileSave(f, "héllo", 0, true, Strings.Encodings.UTF8);
			Assert.Equal("héllo", s.fileRead(f, 0, 0));
			// Offsets count bytes after the mark. The data is 68 C3 A9 6C 6C 6F, so offset 1 and
			// length 3 take C3 A9 6C, which is "él".
			Assert.Equal("él", s.fileRead(f, 1, 3));
			Assert.Equal("llo", s.fileRead(f, 3, -1));
			// A length of -1, or one that runs past the end, reads to the end.
			Assert.Equal("llo", s.fileRead(f, 3, 9));
			File.WriteAllBytes(f, new byte[] { 0xEF, 0xBB, 0xBF });
			// A file holding only the three mark bytes comes back as those three chars, not as an
			// empty string.
			Assert.Equal("\xEF\xBB\xBF", s.fileRead(f, 0, 0));
			Assert.Throws<FileNotFoundException>(() => s.fileRead(Path.Combine(dir, "missing.txt"), 0, 0));
		}

		[Fact]
		public void FileExistsAndKill()
		{
			Strings s = new Strings();
			string f = Path.Combine(dir, "d.txt");
			Assert.False(s.fileExists(f));
			File.WriteAllText(f, "x");
			Assert.True(s.fileExists(f));
			s.fileKill(f);
			Assert.False(s.fileExists(f));
		}
	}
}
