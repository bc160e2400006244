/*
 * Converts text between .NET strings and byte encodings, using a "byte string" that holds one byte
 * per char (0–255), and builds HTML, URL and file helpers on that form. toByteArray and
 * fromByteArray are the core, and most other methods pass through their Binary case to move bytes
 * into and out of a string. Byte-order marks are written by fileBOM(Encodings) and recognised by
 * fileBOM(byte[]) or the same checks in fromByteFile, so toByteFile pairs with fromByteFile and
 * fileSave pairs with fileRead. The default charset is the only instance state, used for
 * Encodings.ASCII and for unmarked data in fromByteFile.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Text;
using System.IO;

namespace LyrikString
{
	/// <summary>
	/// AutoDual exposes the class and its public members to COM clients through a generated dual
	/// interface.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Strings
	{
		/// <summary>
		/// Binary maps each char straight to one byte; ASCII means whatever DefaultCharset
		/// currently names, not fixed ASCII; UTF16 is little-endian.
		/// </summary>
		public enum Encodings
		{
			Binary = 0,
			ASCII = 1,
			UTF7 = 2,
			UTF8 = 3,
			UTF16 = 4,
			UTF16BE = 5,
			UTF32 = 6
		}

		private System.Text.Encoding enc_DefaultCharset = System.Text.Encoding.ASCII;

		// Code-page charsets such as windows-1252 are known to GetEncoding only once this provider
		// is registered.
		static Strings()
		{
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
		}

		//	- DefaultCharset
		public string DefaultCharset
		{
			get { return enc_DefaultCharset.WebName; }
			// An unknown name makes GetEncoding throw, which is swallowed, so the previous charset
			// stays in force.
			set { try
			{
				System.Text.Encoding enc = System.Text.Encoding.GetEncoding(value);
				if (enc != null)
					enc_DefaultCharset = enc;
			} catch { } }
		}


		//	- toByteArray
		public byte[] toByteArray(string Input, Encodings Encode)
		{
			char ch;
			byte[] res;
			int j;
			int j1;
			byte[] result;
			int i;

			switch (Encode)
			{
				// Chars 0–255 become the byte of the same value and higher chars are skipped, so
				// "Aé€" yields 41 E9 and loses the euro sign.
				case Encodings.Binary:
					res = new byte[Input.Length];
					j = 0;
					for(j1 = 0; j1 < Input.Length; j1++)
					{
						ch = Input[j1];
						if(ch < 256)
						{
							res[j] = (byte)ch;
							j++;
						}
					}
					// res was sized for the full input, so when chars were skipped only the first
					// j bytes are copied into a right-sized array.
					if (j == Input.Length)
					{
						return res;
					}
					else
					{
						result = new byte[j];
						for(i = j-1; i >= 0; i--)
						{
							result[i] = res[i];
						}
						return result;
					}

				case Encodings.ASCII: return enc_DefaultCharset.GetBytes(Input);
				case Encodings.UTF16: return System.Text.Encoding.Unicode.GetBytes(Input);
				case Encodings.UTF16BE: return System.Text.Encoding.BigEndianUnicode.GetBytes(Input);
				case Encodings.UTF7: return System.Text.Encoding.UTF7.GetBytes(Input);
				case Encodings.UTF8: return System.Text.Encoding.UTF8.GetBytes(Input);
				case Encodings.UTF32: return System.Text.Encoding.UTF32.GetBytes(Input);
			}
			// Reached only for a value outside the enum.
			return System.Text.Encoding.Default.GetBytes(Input);
		}

		//	- fromByteArray
		public string fromByteArray(byte[] Input, Encodings Encode)
		{
			char[] temp;
			int i;

			switch (Encode)
			{
				// Inverse of the Binary case above: each byte becomes the char with the same code,
				// so n bytes give n chars.
				case Encodings.Binary:
					temp = new char[Input.Length];
					for(i = Input.Length-1; i >= 0; i--) { temp[i] = (char)Input[i]; }
					return new string(temp);
			
				case Encodings.ASCII: return enc_DefaultCharset.GetString(Input);
				case Encodings.UTF16: return System.Text.Encoding.Unicode.GetString(Input);
				case Encodings.UTF16BE: return System.Text.Encoding.BigEndianUnicode.GetString(Input);
				case Encodings.UTF7: return System.Text.Encoding.UTF7.GetString(Input);
				case Encodings.UTF8: return System.Text.Encoding.UTF8.GetString(Input);
				case Encodings.UTF32: return System.Text.Encoding.UTF32.GetString(Input);
			}
			return System.Text.Encoding.Default.GetString(Input);
		}

		//	- fromByteFile
		public string fromByteFile(string InputFromFile)
		{
			// Strings of fewer than four chars return empty, and four chars are needed for the BOM
			// checks below.
			if(InputFromFile.Length >= 4)
			{
				byte[] b = toByteArray(InputFromFile, Encodings.Binary);
				// The UTF-32 mark FF FE 00 00 begins with the UTF-16 mark FF FE, so it must be
				// tested first or UTF-32 text would decode as UTF-16.
				if(b[0] == 0xFF && b[1] == 0xFE && b[2] == 0x00 && b[3] == 0x00) { return System.Text.Encoding.UTF32.GetString(b, 4, b.Length - 4); }
				if(b[0] == 0xFF && b[1] == 0xFE) { return System.Text.Encoding.Unicode.GetString(b, 2, b.Length - 2); }
				if(b[0] == 0xFE && b[1] == 0xFF) { return System.Text.Encoding.BigEndianUnicode.GetString(b, 2, b.Length - 2); }
				if(b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) { return System.Text.Encoding.UTF8.GetString(b, 3, b.Length - 3); }
				// Without a mark the whole string, nothing skipped, is decoded with the default
				// charset.
				return enc_DefaultCharset.GetString(b);
			}
			return string.Empty;
		}

		//	- toByteFile
		public string toByteFile(string Input, Encodings Encode)
		{
			// The result is a byte string of the mark followed by the encoded text, which
			// fromByteFile reads back; Binary, ASCII and UTF7 get no mark.
			byte[] b = toByteArray(Input, Encode);
			byte[] bom = null;
			switch(Encode)
			{
				case Encodings.UTF8: bom = new byte[] {0xEF, 0xBB, 0xBF}; break;
				case Encodings.UTF16: bom = new byte[] {0xFF, 0xFE}; break;
				case Encodings.UTF16BE: bom = new byte[] {0xFE, 0xFF}; break;
				case Encodings.UTF32: bom = new byte[] {0xFF, 0xFE, 0x00, 0x00}; break;
			}
			if(bom != null) { return fromByteArray(bom, Encodings.Binary) + fromByteArray(b, Encodings.Binary); }
			return fromByteArray(b, Encodings.Binary);
		}

		//	- fileBOM(out)
		public byte[] fileBOM(Encodings Encode)
		{
			byte[] bom = null;
			switch(Encode)
			{
				case Encodings.UTF8: bom = new byte[] {0xEF, 0xBB, 0xBF}; break;
				case Encodings.UTF16: bom = new byte[] {0xFF, 0xFE}; break;
				case Encodings.UTF16BE: bom = new byte[] {0xFE, 0xFF}; break;
				case Encodings.UTF32: bom = new byte[] {0xFF, 0xFE, 0x00, 0x00}; break;
			}
			return bom;
		}

		//	- fileBOM(in)
		public Encodings fileBOM(byte[] File)
		{
			// File must hold at least four bytes or indexing throws; Binary here means no mark was
			// found.
			if(File[0] == 0xFF && File[1] == 0xFE && File[2] == 0x00 && File[3] == 0x00) { return Encodings.UTF32; }
			if(File[0] == 0xFF && File[1] == 0xFE) { return Encodings.UTF16; }
			if(File[0] == 0xFE && File[1] == 0xFF) { return Encodings.UTF16BE; }
			if(File[0] == 0xEF && File[1] == 0xBB && File[2] == 0xBF) { return Encodings.UTF8; }
			return Encodings.Binary;
		}

		//	- fromUTF8
		public string fromUTF8(string Input)
		{
			// Reinterprets a byte string of UTF-8 bytes as text: the two chars C3 A9 become "é",
			// and toUTF8 does the reverse.
			byte[] b = toByteArray(Input, Encodings.Binary);
			return fromByteArray(b, Encodings.UTF8);
		}
		
		//	- toUTF8
		public string toUTF8(string Input)
		{
			byte[] b = toByteArray(Input, Encodings.UTF8);
			return fromByteArray(b, Encodings.Binary);
		}
		
		//	- fromWideChar
		public string fromWideChar(string Input)
		{
			// Same pattern with little-endian UTF-16: each pair of chars forms one code unit, low
			// byte first.
			byte[] b = toByteArray(Input, Encodings.Binary);
			return fromByteArray(b, Encodings.UTF16);
		}
		
		//	- toWideChar
		public string toWideChar(string Input)
		{
			byte[] b = toByteArray(Input, Encodings.UTF16);
			return fromByteArray(b, Encodings.Binary);
		}

		//	 - fromHTML
		public string fromHTML(string Input)
		{
			return HttpUtility.HtmlDecode(Input);
		}

		//	- fromHTML+
		public string fromHTML(string Input, Encodings Encode)
		{
			// Entities are decoded first, then the result is read as Encode bytes, so
			// "&#195;&#169;" with UTF8 gives "é"; decoded chars above 255 are dropped by the
			// Binary step.
			string s = HttpUtility.HtmlDecode(Input);
			byte[] b = toByteArray(s, Encodings.Binary);
			return fromByteArray(b, Encode);
		}

		//	- toHTML
		public string toHTML(string Input)
		{
			return HttpUtility.HtmlEncode(Input);
		}
		
		//	- toHTML+
		public string toHTML(string Input, Encodings Encode)
		{
			// Entities are written for the Encode bytes, not the chars: with UTF8, "é" becomes the
			// two chars C3 A9 before HtmlEncode.
			byte[] b = toByteArray(Input, Encode);
			string s = fromByteArray(b, Encodings.Binary);
			return HttpUtility.HtmlEncode(s);
		}
		
		//	- toURL
		public string toURL(string Input)
		{
			return HttpUtility.UrlEncode(Input);
		}
		
		//	- toURL+
		public string toURL(string Input, Encodings Encode)
		{
			byte[] b = toByteArray(Input, Encode);
			string s = fromByteArray(b, Encodings.Binary);
			// Latin-1 maps each char 0–255 back to the same byte, so the escapes are exactly the
			// Encode bytes: "é" with UTF8 gives "%c3%a9".
			return HttpUtility.UrlEncode(s, System.Text.Encoding.Latin1);
		}
		
		//	- fromURL
		public string fromURL(string Input)
		{
			return HttpUtility.UrlDecode(Input);
		}

		//	- fromURL+
		public string fromURL(string Input, Encodings Encode)
		{
			// Latin-1 turns each %XX into the char with that code, giving a byte string that
			// Encode then decodes.
			string s = HttpUtility.UrlDecode(Input, System.Text.Encoding.Latin1);
			byte[] b = toByteArray(s, Encodings.Binary);
			return fromByteArray(b, Encode);
		}

		//	- parseHTML
		public string parseHTML(string Input)
		{
			// Output can grow, since "<p>" is three chars but emits four, so the buffer is twice
			// the input length.
			char[] res = new char[Input.Length * 2];
			string tag = string.Empty;
			int j = 0;
			// k counts '<' not yet closed by '>'; while it is above zero, chars go to the tag
			// name, not the output.
			int k = 0;
			char ch;
			int i;
			for(i = 0; i < Input.Length; i++)
			{
				ch = Input[i];
				switch(ch)
				{
					// Source line breaks are dropped; only P and BR tags make breaks.
					case '\r': break;
					case '\n': break;

					case '<': tag = string.Empty; k++; break;
					case '>':
						// A '>' with no open tag is text.
						if(k == 0) { res[j] = ch; j++; break; }
						k--;
						// Spaces are removed before matching, so "br /" matches "BR/", but "p
						// class=x" becomes "PCLASS=X" and is removed like any unknown tag.
						switch(tag.ToUpper().Replace(" ", string.Empty))
						{
							// Trailing spaces are trimmed first; P gives two CRLFs (an empty
							// line), BR one.
							case "P":
								while(j > 0 && res[j-1] == ' ') j--;
								res[j] = '\r';
								res[j+1] = '\n';
								res[j+2] = '\r';
								res[j+3] = '\n';
								j+=4;
								break;
							case "BR":
							case "BR/":
								while(j > 0 && res[j-1] == ' ') j--;
								res[j] = '\r';
								res[j+1] = '\n';
								j+=2;
								break;
						}
						break;

					// Inside a tag a space goes to the tag name; else it is dropped at the start of
					// the output and right after a line break.
					case ' ': if(k > 0) { tag = tag + ch; } else if(j > 0 && res[j-1] != '\n') { res[j] = ch; j++; } break;

					default:
						if(k > 0) { tag = tag + ch; } else { res[j] = ch; j++; }
						break;
				}
			}
			// Entities are decoded only after the tags are stripped, so "&lt;" in the text is
			// never taken as a tag.
			return this.fromHTML(new string(res, 0, j));
		}

		//	- fileSave
		public void fileSave(string Address, string WriteBuff, int Offset, bool DeleteBefore, Encodings Encode)
		{
			Stream fileIO = null;
			try
			{
				// A failed delete is ignored and the write goes on into the existing file.
				try { if(DeleteBefore && System.IO.File.Exists(Address)) { System.IO.File.Delete(Address); } }
				catch { }
				// The file is not truncated, so old bytes past the end of the new write remain.
				fileIO = new System.IO.FileStream(Address, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				// Offset counts bytes from the very start, mark included, and is clamped to
				// 0..Length, so a large Offset appends.
				if(Offset < 0) Offset = 0;
				if(Offset < fileIO.Length) { fileIO.Position = Offset; } else { fileIO.Position = fileIO.Length; }
				byte[] b;
				long p;
				// When writing past the start, the encoding of the file's existing mark overrides
				// Encode, so the added text matches the file; a file with no mark keeps Encode.
				if(fileIO.Position >= 4)
				{
					b = new byte[4];
					p = fileIO.Position;
					fileIO.Position = 0;
					fileIO.Read(b, 0, 4);
					fileIO.Position = p;
					if(fileBOM(b) != Encodings.Binary) { Encode = fileBOM(b); }
				}
				// A mark is written only at offset zero; at offsets 1 to 3 neither this step nor
				// the mark check above runs.
				if(fileIO.Position == 0)
				{
					b = fileBOM(Encode);
					if(b != null) { fileIO.Write(b, 0, b.Length); }
				}
				b = toByteArray(WriteBuff, Encode);
				fileIO.Write(b, 0, b.Length);
			}
			finally
			{
				if (fileIO != null)
				{
					fileIO.Close();
					fileIO = null;
				}
			}
		}

		//	- fileRead
		public string fileRead(string Address, int Offset, int Length)
		{
			Stream fileIO = null;
			string outstr;
			byte[] b;
			Encodings Encode;
			try
			{
				// FileMode.Open throws for a missing file; any exception reaches the caller after
				// the finally block.
				fileIO = new System.IO.FileStream(Address, FileMode.Open, FileAccess.Read);
				Encode = Encodings.Binary;
				if(Offset < 0) Offset = 0;
				// Files under four bytes are never checked for a mark and are read as Binary.
				if(fileIO.Length >= 4)
				{
					b = new byte[4];
					fileIO.Read(b, 0, 4);
					Encode = fileBOM(b);
					switch(Encode)
					{
						// Unlike fileSave, Offset here counts from just after the mark.
						case Encodings.UTF32: fileIO.Position = Offset + 4; break;
						case Encodings.UTF16: fileIO.Position = Offset + 2; break;
						case Encodings.UTF16BE: fileIO.Position = Offset + 2; break;
						case Encodings.UTF8: fileIO.Position = Offset + 3; break;
						// With no mark the bytes come back one per char, not decoded with the
						// default charset.
						default: fileIO.Position = Offset; break;
					}
				}
				else
				{
					fileIO.Position = Offset;
				}
				// A zero or negative Length reads to the end of the file.
				if(Length <= 0) { Length = (int)(fileIO.Length - fileIO.Position); }
				b = new byte[Length];
				// One Read may return fewer bytes than asked, as at end of file, so the array is
				// shrunk to the count actually read.
				Array.Resize(ref b, fileIO.Read(b, 0, b.Length));
				outstr = this.fromByteArray(b, Encode);
			}
			finally
			{
				if (fileIO != null) { fileIO.Close(); }
			}
			return outstr;
		}
		
		//	- fileExists
		public bool fileExists(string Address)
		{
			return System.IO.File.Exists(Address);
		}

		//	- fileKill
		public void fileKill(string Address)
		{
			// File.Delete does not throw when the file is already absent.
			System.IO.File.Delete(Address);
		}
	}
}
