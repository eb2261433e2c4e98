using System;

namespace BelbeTec.Business
{
	/// <summary>
	/// LMUser is a simple data structure used to transfer information from
	/// the business layer in LiveMeeting and the Presentation layer in this
	/// webpart.
	/// </summary>
	[Serializable]
	public class LMUser
	{
		public string Ticket = null;
		public string AuthCode = null;
		public string UserId = null;
		public string Name = null;
		public string Role = null;
		/// <summary>
		/// Starts at -1 rather than 0 until a timeout is assigned. Being [Serializable], every
		/// field added here must itself be serializable.
		/// </summary>
		public int TicketTimeout = -1;

		public UserStatusEnum Status = UserStatusEnum.None;

		public LMUser()
		{
		}
	}
}
