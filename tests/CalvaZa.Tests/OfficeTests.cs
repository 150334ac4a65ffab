/*
 * Exercises the office data classes against a live database. Each test builds an object with ID 0,
 * saves it through Update, reloads it by the ID that Update assigned, checks the fields, and then
 * calls Delete. Reloading a deleted or unknown ID is expected to give an object with ID 0, and
 * that is how the tests confirm a row is gone. The xUnit Collection attribute places these tests
 * in a shared group, so they do not run in parallel with the other tests in that group. File
 * uploads go through UploadRequest, so the posted file comes from ASP.NET's own multipart parsing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web;
using CalvaZa.Common;
using CalvaZa.Office;
using Xunit;

namespace CalvaZa.Tests
{
	[Collection("database")]
	public class OfficeTests
	{
		[Fact]
		public void GuestbookSavesChangesLoadsAndDeletes()
		{
			// ID 0 marks a new entry. The first Update inserts it and sets ID, and the second
			// Update must change that same row rather than insert another one.
			Guestbook objEntry = new Guestbook(0);
			objEntry.UserName = "读者";
			objEntry.Question = "周日开馆吗？";
			Assert.True(objEntry.Update());
			objEntry.Reply = "开馆";
			objEntry.bShow = true;
			Assert.True(objEntry.Update());
			Guestbook objLoaded = new Guestbook(objEntry.ID);
			Assert.Equal(new[] { "读者", "周日开馆吗？", "开馆" }, new[] { objLoaded.UserName, objLoaded.Question, objLoaded.Reply });
			Assert.True(objLoaded.bShow);
			Assert.True(objLoaded.Delete());
			// A reload after Delete that gives ID 0 is the proof that the row was removed.
			Assert.Equal(0, new Guestbook(objEntry.ID).ID);
		}

		[Fact]
		public void LiteratureRequestSavesLoadsGivesStateInfoAndDeletes()
		{
			LiteratureRequest objRequest = new LiteratureRequest(0);
			objRequest.Title = "红楼梦";
			objRequest.Author = "曹雪芹";
			objRequest.State = 3;
			Assert.True(objRequest.Update());
			LiteratureRequest objLoaded = new LiteratureRequest(objRequest.ID);
			Assert.Equal(new[] { "红楼梦", "曹雪芹" }, new[] { objLoaded.Title, objLoaded.Author });
			// State 3, set before saving, must come back as this StateInfo text after the reload.
			Assert.Equal("文献正在采购中", objLoaded.StateInfo);
			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new LiteratureRequest(objRequest.ID).ID);
		}

		[Fact]
		public void LiteratureRequestProcessSavesLoadsAndDeletes()
		{
			LiteratureRequestProcess objProcess = new LiteratureRequestProcess(0);
			// RequestID is stored as a plain number, and no request with that ID is created first.
			objProcess.RequestID = 12;
			objProcess.Processor = "馆员";
			objProcess.NewState = 2;
			Assert.True(objProcess.Update());
			LiteratureRequestProcess objLoaded = new LiteratureRequestProcess(objProcess.ID);
			Assert.Equal(12, objLoaded.RequestID);
			Assert.Equal("馆员", objLoaded.Processor);
			Assert.Equal(2, objLoaded.NewState);
			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new LiteratureRequestProcess(objProcess.ID).ID);
			// A load that finds no row also sets ErrorInfo to a message built from the requested
			// ID.
			Assert.Equal("获取编号为" + objProcess.ID + "的文献申请处理信息失败", new LiteratureRequestProcess(objProcess.ID).ErrorInfo);
		}

		[Fact]
		public void SmsSendsReadsAndDeletesBySenderAcceptorAndForGood()
		{
			SMS objSms = new SMS(0);
			objSms.Sender = 1;
			objSms.Acceptor = 2;
			objSms.Topic = "还书";
			objSms.Content = "请按时还书";
			Assert.True(objSms.Update());
			SMS objLoaded = new SMS(objSms.ID);
			Assert.Equal("请按时还书", objLoaded.Content);
			Assert.False(objLoaded.bRead);

			// The one-second margin lets a stored ReadTime pass even if it is kept with less
			// precision than DateTime.Now.
			DateTime dtmBefore = DateTime.Now.AddSeconds(-1);
			Assert.True(objLoaded.Read());
			objLoaded = new SMS(objSms.ID);
			Assert.True(objLoaded.bRead);
			Assert.True(objLoaded.ReadTime >= dtmBefore);

			// Deleting by sender or acceptor only marks the message. The row still loads
			// afterwards with both flags set, and only Delete removes it.
			Assert.True(objLoaded.DeleteBySender());
			Assert.True(objLoaded.DeleteByAcceptor());
			objLoaded = new SMS(objSms.ID);
			Assert.True(objLoaded.bDelBySender && objLoaded.bDelByAcceptor);
			Assert.True(objLoaded.Delete());
			Assert.Equal(0, new SMS(objSms.ID).ID);
		}

		[Fact]
		public void MissingRowsUnsavedDeletesAndLostRows()
		{
			// ID 987654 is expected not to exist. Loading it gives ID 0 and an empty Topic instead
			// of throwing.
			SMS objSms = new SMS(987654);
			Assert.Equal(0, objSms.ID);
			Assert.Equal("", objSms.Topic);
			Assert.Equal(0, new WebFolder(987654).ID);

			// Delete on an unsaved entry with ID 0 returns true, and the row count must not
			// change.
			int intCount = Db.Count("SELECT COUNT(ID) FROM Office_Guestbook");
			Assert.True(new Guestbook(0).Delete());
			Assert.Equal(intCount, Db.Count("SELECT COUNT(ID) FROM Office_Guestbook"));

			// a save whose row went meanwhile reports false
			objSms = new SMS(0);
			Assert.True(objSms.Update());
			// objLost is loaded before objSms deletes the row, so its later Update targets a
			// missing ID and must also leave a non-empty ErrorInfo.
			SMS objLost = new SMS(objSms.ID);
			Assert.True(objSms.Delete());
			objLost.Topic = "x";
			Assert.False(objLost.Update());
			Assert.NotEqual("", objLost.ErrorInfo);
		}

		/// <summary>
		/// Saves a new folder under intParentID, where 0 means top level, and fails the test if the
		/// insert does not succeed.
		/// </summary>
		private static WebFolder Folder(string strName, int intParentID)
		{
			WebFolder objFolder = new WebFolder(0);
			objFolder.FolderName = strName;
			objFolder.ParentID = intParentID;
			Assert.True(objFolder.Update());
			return objFolder;
		}

		[Fact]
		public void WebFolderSharesAndDeletesWithItsSubfolders()
		{
			WebFolder objRoot = Folder("我的文档", 0);
			WebFolder objSub = Folder("论文", objRoot.ID);
			WebFolder objSubSub = Folder("草稿", objSub.ID);
			Assert.Equal("论文", new WebFolder(objSub.ID).FolderName);
			Assert.Equal(objRoot.ID, new WebFolder(objSub.ID).ParentID);
			// A file row is inserted straight into the table under the deepest folder, so sharing
			// and deleting can be checked two levels down.
			Db.Exec("INSERT INTO Office_WebFolderFile(FileName,FolderID) VALUES('a.txt'," + objSubSub.ID + ")");

			// Sharing the root is expected to set ShareDegree 1 on the root, on the grandchild
			// folder and on the file inside it. Sharing with false sets it back to 0.
			Assert.True(new WebFolder(objRoot.ID).ShareToPublic(true));
			Assert.Equal(1, new WebFolder(objRoot.ID).ShareDegree);
			Assert.Equal(1, new WebFolder(objSubSub.ID).ShareDegree);
			Assert.Equal(1, Db.Count("SELECT ShareDegree FROM Office_WebFolderFile WHERE FolderID=" + objSubSub.ID));
			Assert.True(new WebFolder(objRoot.ID).ShareToPublic(false));
			Assert.Equal(0, Db.Count("SELECT ShareDegree FROM Office_WebFolderFile WHERE FolderID=" + objSubSub.ID));
			// a folder not found (ID 0) has no subfolders: the top-level folders stay as they are
			Assert.True(new WebFolder(987654).ShareToPublic(true));
			Assert.Equal(0, new WebFolder(objRoot.ID).ShareDegree);
			// Deleting a missing folder returns true and leaves the existing root in place.
			Assert.True(new WebFolder(987654).Delete());
			Assert.Equal(objRoot.ID, new WebFolder(objRoot.ID).ID);

			// Deleting the root must also remove its descendants, down to the grandchild.
			Assert.True(new WebFolder(objRoot.ID).Delete());
			Assert.Equal(0, new WebFolder(objSubSub.ID).ID);
			Assert.Equal(0, new WebFolder(objRoot.ID).ID);
		}

		[Fact]
		public void WebFolderFileUploadsUpdatesLoadsAndDeletesItsFile()
		{
			byte[] bytContent = Encoding.UTF8.GetBytes("借阅规则\n第一条");
			// UploadRequest supplies a real HttpPostedFile, so Upload reads it the way it would on
			// a page.
			HttpPostedFile objPosted = UploadRequest.Post("rules.txt", "text/plain", bytContent);
			WebFolderFile objFile = new WebFolderFile(0);
			objFile.UserID = 4;
			// Only UserID is set by hand. The name, extension, MIME type, size and title checked
			// below all come from the posted file.
			Assert.True(objFile.Upload(ref objPosted));
			Assert.True(objFile.Update());

			WebFolderFile objLoaded = new WebFolderFile(objFile.ID);
			// Title is the file name without its extension, and FileExtend keeps the leading dot.
			Assert.Equal(new[] { "rules.txt", ".txt", "text/plain", "rules" }, new[] { objLoaded.FileName, objLoaded.FileExtend, objLoaded.FileMIME, objLoaded.Title });
			Assert.Equal(bytContent.Length, objLoaded.FileSize);
			string strStored;
			// The upload is recorded in Common_Accessories under HostType 'WebFolderFile' and the
			// file's ID. The test reads its path there to compare the bytes on disk.
			using (SqlDataReader objReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, "SELECT FilePath FROM Common_Accessories WHERE HostType='WebFolderFile' AND HostID=" + objFile.ID))
			{
				Assert.True(objReader.Read());
				strStored = (string)objReader[0];
			}
			Assert.Equal(bytContent, File.ReadAllBytes(strStored));

			// Delete must remove the file on disk and the accessory row, as well as the
			// WebFolderFile row.
			Assert.True(objLoaded.Delete());
			Assert.False(File.Exists(strStored));
			Assert.Equal(0, Db.Count("SELECT COUNT(ID) FROM Common_Accessories WHERE HostType='WebFolderFile' AND HostID=" + objFile.ID));
			Assert.Equal(0, new WebFolderFile(objFile.ID).ID);

			// a name without extension is the title as it is
			objPosted = UploadRequest.Post("README", "text/plain", bytContent);
			objFile = new WebFolderFile(0);
			Assert.True(objFile.Upload(ref objPosted));
			Assert.True(objFile.Update());
			Assert.Equal("README", new WebFolderFile(objFile.ID).Title);
		}
	}
}
