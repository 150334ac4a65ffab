/*
 * Builds a multipart/form-data body holding one file part and serves it to ASP.NET through an
 * HttpWorkerRequest, so HttpContext parses it into Request.Files. The constructor assembles the
 * body once. Post wraps it in a new HttpContext and returns the first posted file. The header and
 * body getters describe a fully preloaded POST whose Content-Length matches the body, and the
 * response methods discard all output.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

namespace CalvaZa.Tests
{
	/// <summary>
	/// A multipart POST of one file, as a browser sends it, handed to ASP.NET itself: the
	/// HttpPostedFile comes from the HttpContext's Request.Files, as on a page.
	/// </summary>
	public sealed class UploadRequest : HttpWorkerRequest
	{
		/// <summary>
		/// The boundary appears in the Content-Type header and in both delimiters of the body. It
		/// must not occur inside the file bytes, or the part would be cut short.
		/// </summary>
		private const string Boundary = "----CalvaZaBoundary";
		private readonly byte[] l_Body;

		public UploadRequest(string strFileName, string strContentType, byte[] bytContent)
		{
			MemoryStream objBody = new MemoryStream();
			// The part starts with the boundary after two dashes, then the field name, file name
			// and content type, and a blank line before the raw bytes.
			byte[] bytHead = Encoding.UTF8.GetBytes("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + strFileName + "\"\r\nContent-Type: " + strContentType + "\r\n\r\n");
			// The CRLF before the closing delimiter ends the file content and is not part of the
			// file. The final delimiter carries two trailing dashes.
			byte[] bytTail = Encoding.UTF8.GetBytes("\r\n--" + Boundary + "--\r\n");
			objBody.Write(bytHead, 0, bytHead.Length);
			objBody.Write(bytContent, 0, bytContent.Length);
			objBody.Write(bytTail, 0, bytTail.Length);
			l_Body = objBody.ToArray();
		}

		public static HttpPostedFile Post(string strFileName, string strContentType, byte[] bytContent)
		{
			// Index 0 is the single part built by the constructor.
			return new HttpContext(new UploadRequest(strFileName, strContentType, bytContent)).Request.Files[0];
		}

		public override string GetKnownRequestHeader(int index)
		{
			// Only these two headers are answered. The boundary must match the one written into
			// the body, and the length is the full body size.
			if (index == HeaderContentType) return "multipart/form-data; boundary=" + Boundary;
			if (index == HeaderContentLength) return l_Body.Length.ToString();
			return null;
		}

		public override byte[] GetPreloadedEntityBody() { return l_Body; }
		/// <summary>
		/// Reporting the whole body as preloaded means the parser takes it from
		/// GetPreloadedEntityBody without reading more.
		/// </summary>
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override string GetUriPath() { return "/upload.aspx"; }
		public override string GetQueryString() { return ""; }
		public override string GetRawUrl() { return "/upload.aspx"; }
		public override string GetHttpVerbName() { return "POST"; }
		public override string GetHttpVersion() { return "HTTP/1.1"; }
		public override string GetRemoteAddress() { return "127.0.0.1"; }
		public override int GetRemotePort() { return 50000; }
		public override string GetLocalAddress() { return "127.0.0.1"; }
		public override int GetLocalPort() { return 80; }
		/// <summary>
		/// Output is thrown away, because only the parsed request is used.
		/// </summary>
		public override void SendStatus(int statusCode, string statusDescription) { }
		public override void SendKnownResponseHeader(int index, string value) { }
		public override void SendUnknownResponseHeader(string name, string value) { }
		public override void SendResponseFromMemory(byte[] data, int length) { }
		public override void SendResponseFromFile(string filename, long offset, long length) { }
		public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
		public override void FlushResponse(bool finalFlush) { }
		public override void EndOfRequest() { }
	}
}
