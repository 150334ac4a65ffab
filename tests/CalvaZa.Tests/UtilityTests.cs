/*
 * Checks three utilities against fixed inputs: the date conversion in Calendar.GetYLDate, link
 * extraction by UrlExtractor, and path splitting and editing in ValuePath.
 */
using System;
using CalvaZa.Common;
using CalvaZa.Utility;
using Xunit;

namespace CalvaZa.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void GetYLDateGivesLunarDateAndAnimal()
		{
			string y = "", m = "", d = "", s = "";
			// GetYLDate fills the four ref strings with year, month, day and animal sign, and
			// returns whether it could convert the date.
			Assert.True(Calendar.GetYLDate(new DateTime(2008, 8, 8), ref y, ref m, ref d, ref s));
			Assert.Equal(new[] { "戊子", "七月", "初八", "鼠" }, new[] { y, m, d, s });
			Assert.True(Calendar.GetYLDate(new DateTime(2000, 1, 1), ref y, ref m, ref d, ref s));
			Assert.Equal("己卯", y);
			// A leap month and the month after it take their own lengths from the table.
			Assert.True(Calendar.GetYLDate(new DateTime(2009, 6, 23), ref y, ref m, ref d, ref s));
			Assert.Equal(new[] { "闰五月", "初一" }, new[] { m, d });
			Assert.True(Calendar.GetYLDate(new DateTime(2009, 7, 22), ref y, ref m, ref d, ref s));
			Assert.Equal(new[] { "六月", "初一" }, new[] { m, d });
			Assert.True(Calendar.GetYLDate(new DateTime(2006, 9, 22), ref y, ref m, ref d, ref s));
			Assert.Equal(new[] { "八月", "初一" }, new[] { m, d });
			// This date is expected to fall outside the range the conversion covers, so the call
			// returns false.
			Assert.False(Calendar.GetYLDate(new DateTime(2011, 3, 1), ref y, ref m, ref d, ref s));
		}

		[Fact]
		public void UrlExtractorReadsTopLevelLinksInOrder()
		{
			Assert.Equal(new[] { "a.htm", "http://x/b" }, new UrlExtractor("<a href=\"a.htm\">A</a><a href=\"http://x/b\">B</a>").Links);
			// An anchor with no closing tag yields null rather than an empty array.
			Assert.Null(new UrlExtractor("<a href=\"a.htm\">A").Links);
		}

		[Fact]
		public void ValuePathSplitsReplacesAndCutsLevels()
		{
			ValuePath path = new ValuePath("a/b/c");
			Assert.Equal(new[] { "a", "b", "c" }, path.ValueArray);
			Assert.Equal(3, path.PathLevel);
			// SubLevelPath(2) keeps the first two segments joined by a slash.
			Assert.Equal("a/b", path.SubLevelPath(2));
			// The index is zero-based, so 1 replaces the second segment.
			path.ReplaceValue("x", 1);
			Assert.Equal("a/x/c", path.Path);
			// Index 3 is past the last of three segments, so the path stays unchanged.
			path.ReplaceValue("y", 3);
			Assert.Equal("a/x/c", path.Path);
		}
	}
}
