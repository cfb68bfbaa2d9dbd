/*
 * Tests of the dictionary and token lookup classes. FunctionDictionary is loaded from a small XML
 * file and checked for names, tokens, hex tags, flags and overloads. TokenFinder is checked for
 * longest-match lookup with and without case. ReverseTokenFinder is checked for lookup by tag.
 */
using System.IO;
using TIFunctionDictionary;
using TIParserLib;
using Xunit;

namespace Tests
{
	public class LibraryTests
	{
		[Fact]
		public void FunctionDictionaryReadsNamesTagsAndOverloads()
		{
			string path = Path.GetTempFileName();
			// &#x16; is an XML character reference, so the name read back is the single character
			// U+0016. Tags are written in hex.
			File.WriteAllText(path, "<Dictionary>"
				+ "<Function Name=\"&#x16;\" Token=\"store\" Tag=\"0x80\" />"
				+ "<Function Name=\"Request \" Token=\"command\" Tag=\"0xE443\" Flags=\"16\">"
				+ "<Overload Count=\"2\" /><Overload Count=\"3\" TagOverride=\"0xE499\" /><Overload NoParameterLimit=\"true\" /></Function>"
				+ "</Dictionary>");
			FunctionDictionary dictionary = new FunctionDictionary();
			dictionary.Load(path);
			// The file is deleted right after Load, so everything the assertions read must already
			// have been loaded.
			File.Delete(path);

			FunctionEntry[] entries = new FunctionEntry[2];
			dictionary.Functions.CopyTo(entries, 0);
			Assert.Equal("\u0016", entries[0].Name);
			Assert.Equal(0x80, entries[0].Tag);
			// The first entry has no Overload elements, yet it still gets exactly one overload
			// with a Count of 0.
			Assert.Single(entries[0].Overloads);
			Assert.Equal(0, ((ParameterList)entries[0].Overloads[0]).Count);

			Assert.Equal("Request ", entries[1].Name);
			Assert.Equal("command", entries[1].Token);
			Assert.Equal(0xE443, entries[1].Tag);
			Assert.Equal(16, entries[1].Flags);
			Assert.Equal(3, entries[1].Overloads.Count);
			ParameterList second = (ParameterList)entries[1].Overloads[1];
			Assert.Equal(3, second.Count);
			// The second overload's TagOverride replaces the entry's own tag of 0xE443.
			Assert.Equal(0xE499, second.TagOverride);
			Assert.True(((ParameterList)entries[1].Overloads[2]).NoParameterLimit);
		}

		[Fact]
		public void TokenFinderGivesTheLongestMatchOrNull()
		{
			TokenFinder finder = new TokenFinder();
			finder.AddToken(new TokenFinderToken("Else", "else", null));
			finder.AddToken(new TokenFinderToken("ElseIf", "elseif", null));
			finder.AddToken(new TokenFinderToken("<", "<", null));
			finder.AddToken(new TokenFinderToken("<=", "<=", null));

			// At index 2 both Else and ElseIf match, and the longer ElseIf wins.
			Assert.Equal("elseif", finder.FindTokenAt("x:ElseIf a", 2, true).ParserToken);
			Assert.Equal("else", finder.FindTokenAt("Else:", 0, true).ParserToken);
			Assert.Equal("<=", finder.FindTokenAt("a<=b", 1).ParserToken);
			Assert.Equal("<", finder.FindTokenAt("a<b", 1).ParserToken);
			// FindTokenAt compares with case, so the lower-case "elseif" finds nothing.
			Assert.Null(finder.FindTokenAt("elseif", 0));
			Assert.Equal("elseif", finder.FindTokenNoCase("elseif", 0, false).ParserToken);
			// FindTokenNoCase ignores case, and Input returns the entry's own casing, "ElseIf".
			Assert.Equal("ElseIf", finder.FindTokenNoCase("ELSEIF", 0, false, true).Input);
			// "Els" is only a prefix of Else, so there is no match.
			Assert.Null(finder.FindTokenNoCase("Els", 0, false));
		}

		[Fact]
		public void ReverseTokenFinderKeepsTheFirstEntryOfATag()
		{
			ReverseTokenFinder finder = new ReverseTokenFinder();
			FunctionEntry first = new FunctionEntry();
			finder.AddToken(0xE419, first);
			finder.AddToken(0xE419, new FunctionEntry());
			// Adding a second entry under the same tag leaves the first in place. A tag that was
			// never added gives null.
			Assert.Same(first, finder.FindToken(0xE419));
			Assert.Null(finder.FindToken(0xE4));
		}
	}
}
