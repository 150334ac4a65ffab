/*
 * Exercises the element classes end to end against the database: objects are saved, read back
 * through fresh instances, and checked with SQL of their own. Several tests walk an ordered list
 * through MoveUp, MoveDown and Delete and check the resulting order. Others check that Delete also
 * removes an element's relations, attachments and subtree, and that a deleted object can no longer
 * be updated.
 */
using System;
using CalvaZa.Common;
using CalvaZa.LibElement;
using CalvaZa.Role;
using Xunit;

namespace CalvaZa.Tests
{
	/// <summary>
	/// xUnit runs the tests of one collection one at a time, so these tests do not write to the
	/// shared database at the same moment.
	/// </summary>
	[Collection("database")]
	public class ElementTests
	{
		/// <summary>
		/// The two INSERTs link the element to code -99, ID 1, once as source and once as
		/// destination, so a Delete has to clear both directions before the count in Relations
		/// reaches 0.
		/// </summary>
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
			// Element is read by the same code that SysInfos maps to Element_Faq, so the generic
			// object is expected to see the FAQ's title.
			Element objElement = new Element((int)AppConst.IntEnum.SRT_QA, objFaq.ID);
			Assert.Equal(objFaq.ID, objElement.ID);
			Assert.Equal("借书证", objElement.Title);
			// An ID 1000 past the new FAQ names no row, and a missing row is expected to leave ID
			// at 0.
			Assert.Equal(0, new Element((int)AppConst.IntEnum.SRT_QA, objFaq.ID + 1000).ID);
		}

		[Fact]
		public void FaqSavesLoadsAndDeletesWithRelationsAndAccessories()
		{
			FAQ objFaq = new FAQ();
			objFaq.Title = "How";
			// The content is 5009 characters, more than the 4000 a sized nvarchar holds, and its
			// apostrophe must survive quoting; both must come back unchanged.
			objFaq.Content = "It's done" + new string('书', 5000);
			// The first Update inserts the row and gives the FAQ its ID; the second, after Link is
			// set, must write to that same row, which the load then checks.
			Assert.True(objFaq.Update());
			objFaq.Link = "faq.htm";
			Assert.True(objFaq.Update());
			FAQ objLoaded = new FAQ(objFaq.ID);
			Assert.Equal(new[] { "How", objFaq.Content, "faq.htm" }, new[] { objLoaded.Title, objLoaded.Content, objLoaded.Link });

			Relate((int)AppConst.IntEnum.SRT_QA, objFaq.ID);
			Db.Exec("INSERT INTO Common_Accessories(HostID,HostType) VALUES(" + objFaq.ID + ",'FAQ')");
			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new FAQ(objFaq.ID).ID);
			Assert.Equal(0, Relations((int)AppConst.IntEnum.SRT_QA, objFaq.ID));
			Assert.Equal(0, Accessories(objFaq.ID, "FAQ"));
			// With the row gone, saving the same object is expected to fail and leave a message in
			// ErrorInfo rather than insert the row again.
			Assert.False(objLoaded.Update());
			Assert.NotEqual("", objLoaded.ErrorInfo);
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

			// A moves down past B (B, A, C), then C moves up past A (B, C, A), which is the order
			// expected next.
			Assert.True(new myMenuItem(objA.ID).MoveDown());
			Assert.True(new myMenuItem(objC.ID).MoveUp());
			Assert.Equal("B1,C2,A3", Db.Order("Sitemap_uMainMenu", "ParentNodeID=" + objParent.ID, "NodeIndex"));

			// Removing C from index 2 closes the gap, so A drops from 3 to 2.
			Assert.True(new myMenuItem(objC.ID).Delete());
			Assert.Equal("B1,A2", Db.Order("Sitemap_uMainMenu", "ParentNodeID=" + objParent.ID, "NodeIndex"));
			Assert.Equal(2, new myMenuItem(objA.ID).NodeIndex);
			// a missing item deletes nothing and leaves the other indices alone
			Assert.True(new myMenuItem(objC.ID).Delete());
			Assert.Equal(1, new myMenuItem(objParent.ID).NodeIndex);
		}

		[Fact]
		public void NoteSavesWithLogChecksLocksAndDeletes()
		{
			Note objNote = new Note();
			objNote.Title = "好书";
			objNote.Content = "推荐";
			objNote.UserID = 42;
			// Saving is expected to log the save for user 42 with the operation text 保存评论 and the
			// note's title.
			Assert.True(objNote.Update());
			Assert.Equal(1, Db.Count("SELECT COUNT(ID) FROM Log_LibrarianOperation WHERE UserID=42 AND Title='好书' AND Operation='保存评论'"));

			Note objLoaded = new Note(objNote.ID);
			Assert.Equal(new[] { "好书", "推荐" }, new[] { objLoaded.Title, objLoaded.Content });
			// Lock leaves the note not open and deleted when read back; Check restores both flags.
			Assert.True(objLoaded.Lock());
			objLoaded = new Note(objNote.ID);
			Assert.False(objLoaded.Open);
			Assert.True(objLoaded.Deleted);
			Assert.True(objLoaded.Check());
			objLoaded = new Note(objNote.ID);
			Assert.True(objLoaded.Open);
			Assert.False(objLoaded.Deleted);

			// Code -2 is the note's entry in SysInfos, and the relations under that code must go
			// with the note.
			Relate(-2, objNote.ID);
			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new Note(objNote.ID).ID);
			Assert.Equal(0, Relations(-2, objNote.ID));
		}

		private static PageNode Page(string strTitle, int intParentID, int intNodeIndex)
		{
			PageNode objPage = new PageNode();
			objPage.Title = strTitle;
			objPage.ParentNodeID = intParentID;
			objPage.NodeIndex = intNodeIndex;
			Assert.True(objPage.Update(new User(3, "")));
			return objPage;
		}

		[Fact]
		public void PageNodeSavesMovesAndDeletesWithItsRules()
		{
			PageNode objSystem = new PageNode();
			objSystem.IsSystemNode = true;
			Assert.False(objSystem.Update(new User(3, "")));
			Assert.Equal("该页面为系统页面，禁止修改或删除", objSystem.ErrorInfo);

			PageNode objParent = Page("Parent", 0, 1);
			PageNode objA = Page("A", objParent.ID, 1);
			PageNode objB = Page("B", objParent.ID, 2);
			objB.Url = "b.aspx";
			Assert.True(objB.Update(new User(3, "")));
			PageNode objC = Page("C", objParent.ID, 3);
			// A page saved without a Url gets one built from its new ID, while B keeps its own
			// Url.
			Assert.Equal("../uaspx_function/GetPage.aspx?id=" + objA.ID, new PageNode(objA.ID).Url);
			Assert.Equal("b.aspx", new PageNode(objB.ID).Url);
			Assert.Equal(3, new PageNode(objA.ID).UserID);

			objParent = new PageNode(objParent.ID);
			Assert.Equal(3, objParent.ChildPages);
			Assert.False(objParent.Delete());
			Assert.Equal("该页面还有下级叶面，禁止删除", objParent.ErrorInfo);
			// The SQL makes B a system page, and while it is one, both Delete and MoveUp must
			// refuse it; the flag is cleared again before the moves.
			Db.Exec("UPDATE Sitemap_Page SET IsSystemNode=1 WHERE ID=" + objB.ID);
			Assert.False(new PageNode(objB.ID).Delete());
			Assert.False(new PageNode(objB.ID).MoveUp());
			Db.Exec("UPDATE Sitemap_Page SET IsSystemNode=0 WHERE ID=" + objB.ID);

			// Unlike myMenuItem, a PageNode that is already first reports false on MoveUp, while
			// the last one's MoveDown still reports true; the two later moves give B, C, A as in
			// the menu test.
			Assert.False(new PageNode(objA.ID).MoveUp());
			Assert.True(new PageNode(objC.ID).MoveDown());
			Assert.True(new PageNode(objA.ID).MoveDown());
			Assert.True(new PageNode(objC.ID).MoveUp());
			Assert.Equal("B1,C2,A3", Db.Order("Sitemap_Page", "ParentNodeID=" + objParent.ID, "NodeIndex"));

			Relate((int)AppConst.IntEnum.SRT_SITEMAP, objC.ID);
			Db.Exec("INSERT INTO Common_Accessories(HostID,HostType) VALUES(" + objC.ID + ",'PageNode')");
			// Deleting C at index 2 moves A from 3 to 2, and must also clear C's relations and its
			// PageNode attachment row.
			Assert.True(new PageNode(objC.ID).Delete());
			Assert.Equal("B1,A2", Db.Order("Sitemap_Page", "ParentNodeID=" + objParent.ID, "NodeIndex"));
			Assert.Equal(0, Relations((int)AppConst.IntEnum.SRT_SITEMAP, objC.ID));
			Assert.Equal(0, Accessories(objC.ID, "PageNode"));
			// Deleting the missing C a second time is expected to succeed and to leave the parent
			// at index 1.
			Assert.True(new PageNode(objC.ID).Delete());
			Assert.Equal(1, new PageNode(objParent.ID).NodeIndex);
		}

		[Fact]
		public void TagSavesLoadsChecksLocksAndDeletes()
		{
			Tag objTag = new Tag();
			objTag.Title = "小说";
			objTag.HostID = 5;
			Assert.True(objTag.Update());
			Tag objLoaded = new Tag(objTag.ID);
			Assert.Equal("小说", objLoaded.Title);
			Assert.Equal(5, objLoaded.HostID);
			Assert.True(objLoaded.Lock());
			Assert.False(new Tag(objTag.ID).Open);
			Assert.True(objLoaded.Check());
			Assert.True(new Tag(objTag.ID).Open);

			// a failing relation delete rolls the tag's delete back and reports false
			Db.Exec("ALTER TABLE Element_Relation RENAME TO Element_Relation_Off");
			try
			{
				Assert.False(objLoaded.Delete());
			}
			finally
			{
				// The table is renamed back even when the assert fails, so later tests still find
				// Element_Relation.
				Db.Exec("ALTER TABLE Element_Relation_Off RENAME TO Element_Relation");
			}
			Assert.Equal(objTag.ID, new Tag(objTag.ID).ID);

			Relate((int)ECTCTypes.Tag, objTag.ID);
			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new Tag(objTag.ID).ID);
			Assert.Equal(0, Relations((int)ECTCTypes.Tag, objTag.ID));
			// A Tag built from the deleted ID finds no row, and its Update is expected to succeed
			// as a new save.
			Tag objNew = new Tag(objTag.ID);
			objNew.Title = "诗歌";
			Assert.True(objNew.Update());
		}

		[Fact]
		public void LoadsAndDeletesGiveBackTheirPooledConnections()
		{
			FAQ objFaq = new FAQ();
			objFaq.Title = "开馆时间";
			Assert.True(objFaq.Update());
			Tag objTag = new Tag();
			objTag.Title = "期刊";
			Assert.True(objTag.Update());
			// A Guestbook with ID 0 names no entry, yet its Delete is expected to return true on
			// every pass.
			CalvaZa.Office.Guestbook objEntry = new CalvaZa.Office.Guestbook(0);
			// the pool holds 100 connections, so a reader left open fails the 101st call
			for (int i = 0; i < 110; i++)
			{
				// Each pass makes three calls, 330 in all, so a leak in any one of them passes 100
				// before the loop ends.
				Assert.Equal(objFaq.ID, new FAQ(objFaq.ID).ID);
				Assert.Equal(objTag.ID, new Tag(objTag.ID).ID);
				Assert.True(objEntry.Delete());
			}
		}

		private static Taxon NewTaxon(string strTitle, int intSpaceID, int intParentID)
		{
			Taxon objTaxon = new Taxon(0, intSpaceID);
			objTaxon.Title = strTitle;
			// Each code joins title and space ID, for example B in space 12 becomes B12, so a
			// taxon can be found again by code within its space.
			objTaxon.Code = strTitle + intSpaceID;
			objTaxon.SpaceID = intSpaceID;
			objTaxon.ParentID = intParentID;
			Assert.True(objTaxon.Update());
			return objTaxon;
		}

		[Fact]
		public void TaxonAppendsLoadsMovesAndDeletesItsSubtree()
		{
			TaxonSpace objSpace = new TaxonSpace();
			objSpace.Title = "中图法";
			Assert.True(objSpace.Update());
			int intSpace = objSpace.ID;
			Taxon objParent = NewTaxon("P", intSpace, 0);
			Taxon objA = NewTaxon("A", intSpace, objParent.ID);
			Taxon objB = NewTaxon("B", intSpace, objParent.ID);
			Taxon objC = NewTaxon("C", intSpace, objParent.ID);
			Taxon objChild = NewTaxon("BB", intSpace, objB.ID);
			// Children appended to a parent take sort numbers 1, 2, 3 in order of creation; BB
			// under B does not count here.
			Assert.Equal("A1,B2,C3", Db.Order("Element_Taxon", "ParentID=" + objParent.ID, "SortNumber"));

			// SubIDs lists only direct children, joined by |, so BB is absent.
			Assert.Equal(objA.ID + "|" + objB.ID + "|" + objC.ID, new Taxon(objParent.ID).SubIDs);
			Assert.Equal("B", new Taxon(objB.ID, intSpace).Title);
			Assert.Equal(0, new Taxon(objB.ID, intSpace + 1).ID);
			Assert.Equal(objB.ID, new Taxon("B" + intSpace, intSpace).ID);
			// an unknown code has no children, so its Delete leaves the top level alone
			Assert.True(new Taxon("none", intSpace).Delete());
			Assert.Equal(objParent.ID, new Taxon(objParent.ID).ID);

			Assert.True(new Taxon(objA.ID).MoveUp());
			Assert.True(new Taxon(objC.ID).MoveDown());
			Assert.True(new Taxon(objA.ID).MoveDown());
			Assert.True(new Taxon(objC.ID).MoveUp());
			Assert.Equal("B1,C2,A3", Db.Order("Element_Taxon", "ParentID=" + objParent.ID, "SortNumber"));

			Relate((int)ElementType.Taxon, objChild.ID);
			Taxon objLoadedB = new Taxon(objB.ID);
			// Deleting B takes its child BB and BB's relations with it, and C and A close up to 1
			// and 2.
			Assert.True(objLoadedB.Delete());
			Assert.Equal("C1,A2", Db.Order("Element_Taxon", "ParentID=" + objParent.ID, "SortNumber"));
			// deleted again, it removes nothing and leaves the sort order alone
			Assert.True(objLoadedB.Delete());
			Assert.Equal("C1,A2", Db.Order("Element_Taxon", "ParentID=" + objParent.ID, "SortNumber"));
			Assert.Equal(0, new Taxon(objChild.ID).ID);
			Assert.Equal(0, Relations((int)ElementType.Taxon, objChild.ID));
			// BB was removed with its parent, so saving the stale object is expected to fail with
			// a message.
			Assert.False(objChild.Update());
			Assert.NotEqual("", objChild.ErrorInfo);
		}

		[Fact]
		public void TaxonClcLoadsSubIDsAndDeletesTheWholeSubtree()
		{
			TaxonCLC objRoot = new TaxonCLC();
			objRoot.Title = "文学";
			objRoot.TaxonCode = "I";
			Assert.True(objRoot.Update());
			TaxonCLC objChild = new TaxonCLC();
			objChild.Title = "中国文学";
			objChild.TaxonCode = "I2";
			objChild.ParentID = objRoot.ID;
			Assert.True(objChild.Update());
			TaxonCLC objGrandChild = new TaxonCLC();
			objGrandChild.Title = "小说";
			objGrandChild.TaxonCode = "I24";
			objGrandChild.ParentID = objChild.ID;
			Assert.True(objGrandChild.Update());

			TaxonCLC objLoaded = new TaxonCLC(objRoot.ID);
			Assert.Equal("I", objLoaded.TaxonCode);
			// SubIDs holds only the direct child's ID, and deleting the root must still remove the
			// grandchild two levels down.
			Assert.Equal(objChild.ID.ToString(), objLoaded.SubIDs);
			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new TaxonCLC(objGrandChild.ID).ID);
			Assert.Equal(0, new TaxonCLC(objRoot.ID).ID);
			Assert.False(objGrandChild.Update());
			Assert.NotEqual("", objGrandChild.ErrorInfo);
		}

		[Fact]
		public void TaxonSpaceDeletesItsTaxaAndRelations()
		{
			TaxonSpace objSpace = new TaxonSpace();
			objSpace.Title = "杜威";
			objSpace.UserID = 9;
			Assert.True(objSpace.Update());
			TaxonSpace objLoaded = new TaxonSpace(objSpace.ID);
			Assert.Equal("杜威", objLoaded.Title);
			Assert.Equal(9, objLoaded.UserID);
			// The taxon in the space and the relation pair under code -5 must both disappear with
			// the space.
			NewTaxon("T", objSpace.ID, 0);
			Relate(-5, objSpace.ID);

			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new TaxonSpace(objSpace.ID).ID);
			Assert.Equal(0, Db.Count("SELECT COUNT(ID) FROM Element_Taxon WHERE SpaceID=" + objSpace.ID));
			Assert.Equal(0, Relations(-5, objSpace.ID));
			Assert.False(objLoaded.Update());
			Assert.NotEqual("", objLoaded.ErrorInfo);
		}
	}
}
