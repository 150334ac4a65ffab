using System;
using CalvaZa.Common;
using CalvaZa.LibElement;
using CalvaZa.Role;
using Xunit;

namespace CalvaZa.Tests
{
	[Collection("database")]
	public class ElementTests
	{
		private static void Relate(int intCode, int intID)
		{
			Db.Exec("INSERT INTO Element_Relation(SCode,SID,DCode,DID) VALUES(" + intCode + "," + intID + ",-99,1)");
			Db.Exec("INSERT INTO Element_Relation(SCode,SID,DCode,DID) VALUES(-99,1," + intCode + "," + intID + ")");
		}

		private static int Relations(int intCode, int intID)
		{
			return Db.Count("SELECT COUNT(ID) FROM Element_Relation WHERE (SCode=" + intCode + " AND SID=" + intID + ") OR (DCode=" + intCode + " AND DID=" + intID + ")");
		}

		private static int Accessories(int intID, string strHostType)
		{
			return Db.Count("SELECT COUNT(ID) FROM Common_Accessories WHERE HostID=" + intID + " AND HostType='" + strHostType + "'");
		}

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

		[Fact]
		public void FaqSavesLoadsAndDeletesWithRelationsAndAccessories()
		{
			FAQ objFaq = new FAQ();
			objFaq.Title = "How";
			objFaq.Content = "It's done";
			Assert.True(objFaq.Update());
			objFaq.Link = "faq.htm";
			Assert.True(objFaq.Update());
			FAQ objLoaded = new FAQ(objFaq.ID);
			Assert.Equal(new[] { "How", "It's done", "faq.htm" }, new[] { objLoaded.Title, objLoaded.Content, objLoaded.Link });

			Relate((int)AppConst.IntEnum.SRT_QA, objFaq.ID);
			Db.Exec("INSERT INTO Common_Accessories(HostID,HostType) VALUES(" + objFaq.ID + ",'FAQ')");
			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new FAQ(objFaq.ID).ID);
			Assert.Equal(0, Relations((int)AppConst.IntEnum.SRT_QA, objFaq.ID));
			Assert.Equal(0, Accessories(objFaq.ID, "FAQ"));
		}

		private static myMenuItem MenuItem(string strTitle, int intParentID, int intNodeIndex)
		{
			myMenuItem objItem = new myMenuItem();
			objItem.Title = strTitle;
			objItem.ParentNodeID = intParentID;
			objItem.NodeIndex = intNodeIndex;
			Assert.True(objItem.Update(new User(7, "管理员")));
			return objItem;
		}

		[Fact]
		public void MenuItemSavesMovesAndDeletesClosingTheGap()
		{
			myMenuItem objParent = MenuItem("Parent", 0, 1);
			myMenuItem objA = MenuItem("A", objParent.ID, 1);
			MenuItem("B", objParent.ID, 2);
			myMenuItem objC = MenuItem("C", objParent.ID, 3);

			objParent = new myMenuItem(objParent.ID);
			Assert.Equal(3, objParent.ChildNodes);
			Assert.Equal(7, objParent.UserID);
			Assert.False(objParent.Delete());
			Assert.Equal("该页面还有下级菜单项，禁止删除", objParent.ErrorInfo);

			// the first cannot move up, the last cannot move down: nothing changes
			Assert.True(new myMenuItem(objA.ID).MoveUp());
			Assert.True(new myMenuItem(objC.ID).MoveDown());
			Assert.Equal(1, new myMenuItem(objA.ID).NodeIndex);
			Assert.Equal(3, new myMenuItem(objC.ID).NodeIndex);

			Assert.True(new myMenuItem(objA.ID).MoveDown());
			Assert.True(new myMenuItem(objC.ID).MoveUp());
			Assert.Equal("B1,C2,A3", Db.Order("Sitemap_uMainMenu", "ParentNodeID=" + objParent.ID, "NodeIndex"));

			Assert.True(new myMenuItem(objC.ID).Delete());
			Assert.Equal("B1,A2", Db.Order("Sitemap_uMainMenu", "ParentNodeID=" + objParent.ID, "NodeIndex"));
			Assert.Equal(2, new myMenuItem(objA.ID).NodeIndex);
		}

		[Fact]
		public void NoteSavesWithLogChecksLocksAndDeletes()
		{
			Note objNote = new Note();
			objNote.Title = "好书";
			objNote.Content = "推荐";
			objNote.UserID = 42;
			Assert.True(objNote.Update());
			Assert.Equal(1, Db.Count("SELECT COUNT(ID) FROM Log_LibrarianOperation WHERE UserID=42 AND Title='好书' AND Operation='保存评论'"));

			Note objLoaded = new Note(objNote.ID);
			Assert.Equal(new[] { "好书", "推荐" }, new[] { objLoaded.Title, objLoaded.Content });
			Assert.True(objLoaded.Lock());
			objLoaded = new Note(objNote.ID);
			Assert.False(objLoaded.Open);
			Assert.True(objLoaded.Deleted);
			Assert.True(objLoaded.Check());
			objLoaded = new Note(objNote.ID);
			Assert.True(objLoaded.Open);
			Assert.False(objLoaded.Deleted);

			Relate(-2, objNote.ID);
			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new Note(objNote.ID).ID);
			Assert.Equal(0, Relations(-2, objNote.ID));
		}
	}
}
