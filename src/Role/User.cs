/*
 * Holds a user's ID and name, both fixed at construction; only the ID is exposed, and LogWriter
 * reads it.
 */
using System;

namespace CalvaZa.Role
{
	/// <summary>
	/// 站点用户。
	/// </summary>
	public class User
	{
		#region Private Variable

		private Int32 l_UserID;
		private String l_UserName;

		#endregion

		#region Public Properties

		public Int32 UserID
		{
			get { return l_UserID; }
		}

		#endregion

		#region Constructing Method

		public User(Int32 userID, String userName)
		{
			l_UserID = userID;
			l_UserName = userName;
		}

		#endregion
	}
}
