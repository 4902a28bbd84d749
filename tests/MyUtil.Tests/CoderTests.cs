/*
 * Tests CoderDecoderClass and the two typed dictionaries. Maps are coded into streams with
 * make_stream and read back with parse_stream, single strings and escapes make round trips, and
 * delimited text is split into maps. MakeMap and MakeStream are shared helpers, and each test
 * builds its own coder, so no state crosses tests. The constructor number sets the escape width:
 * two hex digits for 0 and four for 6, as the escape test shows.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using MyUtilSpace;
using Xunit;

namespace MyUtil.Tests
{
	public class CoderTests
	{
		/// <summary>
		/// The values hold '&amp;', '=' and '%', and the name holds a space, so a round trip breaks
		/// if the stream's separators or escapes leak into the data.
		/// </summary>
		private static StringToStringDictionary MakeMap()
		{
			StringToStringDictionary map = new StringToStringDictionary();
			map["User"] = "Jane Doe";
			map["Query"] = "a=1&b=50%";
			return map;
		}

		/// <summary>
		/// Wraps make_stream and asserts that it returns true; arrOut may be longer than the data,
		/// so only its first nLen characters form the stream.
		/// </summary>
		private static string MakeStream(CoderDecoderClass coder, StringToStringDictionary map, bool bCode, CodeType nType, string strLastName, string strLastValue)
		{
			char[] arrOut = null;
			int nLen = 0;
			Assert.True(coder.make_stream(ref map, ref arrOut, ref nLen, bCode, nType, strLastName, strLastValue));
			return new string(arrOut, 0, nLen);
		}

		/// <summary>
		/// The same round trip runs for all three code types; each must hide the plain text and
		/// give back exactly the two entries.
		/// </summary>
		[Theory]
		[InlineData(CodeType.Type1)]
		[InlineData(CodeType.V8)]
		[InlineData(CodeType.V8s)]
		public void MakeStream_ThenParse_GivesTheMapBack(CodeType nType)
		{
			CoderDecoderClass coder = new CoderDecoderClass(6);
			string strStream = MakeStream(coder, MakeMap(), true, nType, null, null);
			// The coded stream must not carry the user value as plain text.
			Assert.DoesNotContain("Jane", strStream);
			StringToStringDictionary map = new StringToStringDictionary();
			// The char[] overload reads only the strStream.Length characters it is given.
			Assert.True(coder.parse_stream(strStream.ToCharArray(), strStream.Length, ref map, true, nType, null));
			Assert.Equal(2, map.Count);
			Assert.Equal("Jane Doe", map["User"]);
			Assert.Equal("a=1&b=50%", map["Query"]);
		}

		[Fact]
		public void ParseStream_FromAStreamWithItsPrefix()
		{
			CoderDecoderClass coder = new CoderDecoderClass();
			// The prefix is put in front by hand, and the last pair, named "Data", is passed
			// separately; it must come back with its '&' and '=' intact.
			string strStream = "DoCommands" + MakeStream(coder, MakeMap(), true, CodeType.Type1, "Data", "x=1&y=2");
			StringToStringDictionary map = new StringToStringDictionary();
			// This overload reads ASCII bytes from a Stream and expects the given prefix at its
			// start.
			Assert.True(coder.parse_stream("DoCommands", new MemoryStream(Encoding.ASCII.GetBytes(strStream)), ref map, true, CodeType.Type1, "Data"));
			Assert.Equal("Jane Doe", map["User"]);
			Assert.Equal("x=1&y=2", map["Data"]);

			// A reply without the prefix, here an error text, is refused; the text is kept in
			// m_strLastParseStream, and the map filled by the earlier call is expected to be empty
			// afterwards.
			Assert.False(coder.parse_stream("GetDataList", new MemoryStream(Encoding.ASCII.GetBytes("Error: no such table")), ref map, true, CodeType.Type1, null));
			Assert.Equal("Error: no such table", coder.m_strLastParseStream);
			Assert.Empty(map);
		}

		[Fact]
		public void V8_OneCharacterChanged_IsRefused()
		{
			CoderDecoderClass coder = new CoderDecoderClass(6);
			char[] arrCoded = MakeStream(coder, MakeMap(), true, CodeType.V8, null, null).ToCharArray();
			char[] arrOut = null;
			int nOutLen = 0;
			// The untouched V8 stream decodes, so the later failures come only from the edits.
			Assert.True(coder.UnCodeStream(CodeType.V8, arrCoded, arrCoded.Length, ref arrOut, ref nOutLen));
			// Changes the third character from the end: 'A' becomes 'B' and any other character
			// becomes 'A', so the new character always differs from the old one.
			int n = arrCoded.Length - 3;
			arrCoded[n] = arrCoded[n] == 'A' ? 'B' : 'A';
			// One changed character must make V8 decoding fail rather than give altered text.
			Assert.False(coder.UnCodeStream(CodeType.V8, arrCoded, arrCoded.Length, ref arrOut, ref nOutLen));
			// Cutting the last character of the already altered stream must fail as well.
			Assert.False(coder.UnCodeStream(CodeType.V8, arrCoded, arrCoded.Length - 1, ref arrOut, ref nOutLen));
		}

		[Fact]
		public void CodeString_DecodeString()
		{
			string strCoded = CoderDecoderClass.CodeString(CodeType.Type1, "secret pass");
			Assert.NotEqual("secret pass", strCoded);
			Assert.Equal("secret pass", CoderDecoderClass.DecodeString(CodeType.Type1, strCoded));
			// Empty input must give empty output in both directions.
			Assert.Equal("", CoderDecoderClass.CodeString(CodeType.Type1, ""));
			Assert.Equal("", CoderDecoderClass.DecodeString(CodeType.Type1, ""));
		}

		[Fact]
		public void Escape_Version0UsesTwoHexDigits_Version6Four()
		{
			CoderDecoderClass coder0 = new CoderDecoderClass(0);
			CoderDecoderClass coder6 = new CoderDecoderClass(6);
			// Version 0 writes each escaped character as '%' plus two hex digits: the space is
			// 0x20 and '=' is 0x3D.
			Assert.Equal("a%20b%3D", coder0.HTTPEscape("a b="));
			// Version 6 uses four hex digits per UTF-16 character, so the space becomes %0020 and
			// U+20AC becomes %20AC; plain letters stay as they are.
			Assert.Equal("a%0020b%20AC", coder6.HTTPEscape("a b\u20AC"));
			Assert.Equal("plain", coder6.HTTPEscape("plain"));
			Assert.Equal("a b=", coder0.HTTPUnEscape2("a%20b%3D"));
			// Unescaping accepts lower-case hex, so "ac" gives the same character as "AC".
			Assert.Equal("a b\u20AC", coder6.HTTPUnEscape2("a%0020b%20ac"));
			Assert.Equal("no percent", coder6.HTTPUnEscape2("no percent"));

			// A non-ASCII value inside a Type1 stream made by a version 6 coder must come back
			// unchanged from parse_stream.
			string strStream = MakeStream(coder6, new StringToStringDictionary(new string[] { "Price" }, new string[] { "5\u20AC" }), true, CodeType.Type1, null, null);
			StringToStringDictionary map = new StringToStringDictionary();
			coder6.parse_stream(strStream.ToCharArray(), strStream.Length, ref map, true, CodeType.Type1, null);
			Assert.Equal("5\u20AC", map["Price"]);
		}

		[Fact]
		public void StringToMap_NameWithoutValue_IsItsOwnKey()
		{
			// "flag" and "b" have no '=', and each must still appear as a key with the value "".
			char[] arrIn = "flag&a=1&b".ToCharArray();
			StringToStringDictionary map = new StringToStringDictionary();
			Assert.True(new CoderDecoderClass().StringToMap(arrIn, arrIn.Length, ref map, null));
			Assert.Equal(new string[] { "", "1", "" }, new string[] { map["flag"], map["a"], map["b"] });
		}

		[Fact]
		public void StringToMap2_IgnoresTabsAndSplitsOnLines()
		{
			CoderDecoderClass coder = new CoderDecoderClass();
			// The tab and the spaces around the name and value are expected to drop away; "\r\n"
			// and "\n" both end a line, '&' still splits pairs within a line, and the trailing
			// newline adds no entry.
			char[] arrIn = "Name\t= Jane \r\nflag\nCity=Oslo&Zip=0150\n".ToCharArray();
			StringToStringDictionary map = new StringToStringDictionary();
			Assert.True(coder.StringToMap2(arrIn, arrIn.Length, ref map));
			Assert.Equal("Jane", map["Name"]);
			Assert.Equal("Oslo", map["City"]);
			Assert.Equal("0150", map["Zip"]);
			Assert.Equal("", map["flag"]);
			Assert.Equal(4, map.Count);
		}

		[Fact]
		public void CaesarShift_RoundTrip()
		{
			CoderDecoderClass coder = new CoderDecoderClass();
			string strCoded = coder.Code_CaesarShift("Hello 123");
			Assert.NotEqual("Hello 123", strCoded);
			// Only the round trip and a changed text are checked; the size of the shift is not
			// pinned down.
			Assert.Equal("Hello 123", coder.DeCode_CaesarShift(strCoded));
		}

		[Fact]
		public void StringToStringDictionary_GetCopyAndTypeChecks()
		{
			// There are two keys but one value, so "b" gets no value and reads as "".
			StringToStringDictionary map = new StringToStringDictionary(new string[] { "a", "b" }, new string[] { "1" });
			Assert.Equal("1", map.Get("a"));
			Assert.Equal("", map.Get("b"));
			// Get on an absent key gives "" instead of throwing.
			Assert.Equal("", map.Get("missing"));

			StringToStringDictionary mapDest = new StringToStringDictionary();
			mapDest["c"] = "3";
			// CopyTo adds the source's two entries to mapDest and keeps its own "c", so the count
			// is 2 + 1 = 3.
			StringToStringDictionary.CopyTo(ref map, ref mapDest);
			Assert.Equal(3, mapDest.Count);
			Assert.Equal("1", mapDest["a"]);
			string strText = new StringToStringDictionary(new string[] { "k" }, new string[] { "v" }).CopyToString("=", "&");
			// The pair separator follows every pair, the last one included.
			Assert.Equal("k=v&", strText);

			// Through the non-generic IDictionary view, a non-string key or value throws
			// ArgumentException, both for Add and for the indexer.
			IDictionary dict = map;
			Assert.Throws<ArgumentException>(() => dict.Add("n", 5));
			Assert.Throws<ArgumentException>(() => dict.Add(7, "x"));
			Assert.Throws<ArgumentException>(() => dict["a"] = 5);
		}

		[Fact]
		public void StringToIntDictionary_KeysIgnoreCase_TypeChecks()
		{
			StringToIntDictionary map = new StringToIntDictionary();
			map.Add("ProductID", 0);
			map["ProductName"] = 1;
			// Lookups ignore case: "PRODUCTID" finds the entry added as "ProductID".
			Assert.Equal(0, map["PRODUCTID"]);
			Assert.Equal(1, map["productname"]);
			// A missing key reads as -1 instead of throwing.
			Assert.Equal(-1, map["Missing"]);
			Assert.True(map.Contains("productid"));
			// Remove ignores case as well.
			map.Remove("PRODUCTID");
			Assert.False(map.Contains("ProductID"));

			IDictionary dict = map;
			// Through IDictionary only string keys with int values are accepted; a string value or
			// an int key throws.
			Assert.Throws<ArgumentException>(() => dict.Add("X", "1"));
			Assert.Throws<ArgumentException>(() => dict.Add(3, 1));
		}
	}
}
