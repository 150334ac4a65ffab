using System;
using CalvaZa.Common;
using CalvaZa.LibElement;
using Xunit;

namespace CalvaZa.Tests
{
	[Collection("database")]
	public class ElementTests
	{
		[Fact]
		public void ElementReadsTitleByTypeAndID()
		{
			FAQ objFaq = new FAQ();
			objFaq.Title = "借书证";
			Assert.True(objFaq.Update());
			Element objElement = new Element((int)AppConst.IntEnum.SRT_QA, objFaq.ID);
			Assert.Equal(objFaq.ID, objElement.ID);
			Assert.Equal("借书证", objElement.Title);
			Assert.Equal(0, new Element((int)AppConst.IntEnum.SRT_QA, objFaq.ID + 1000).ID);
		}
	}
}
