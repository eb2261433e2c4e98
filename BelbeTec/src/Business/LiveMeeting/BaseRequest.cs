/*
 * Base for LiveMeeting XML requests: holds the ticket, user id and day count that subclasses
 * format into PostData, and makes each subclass supply the response object that receives the
 * reply.
 */
namespace BelbeTec.Business.LiveMeeting
{
	public abstract class BaseRequest
	{
		protected string ticket = string.Empty;
		protected string userId = string.Empty;
		protected int queryDays = 0;

		public BaseRequest()
		{
		}

		public abstract string PostData
		{
			get;
		}

		public abstract string PostDataUnformatted
		{
			get;
		}

		public abstract BaseResponse Response
		{
			get;
		}

		public string Ticket
		{
			get { return ticket; }
			set { ticket = value; }
		}

		public string UserID
		{
			get { return userId; }
			set { userId = value; }
		}

		public int QueryDays
		{
			get { return queryDays; }
			set { queryDays = value; }
		}
	}
}
