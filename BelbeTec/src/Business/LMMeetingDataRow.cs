/*
 * Wraps one meeting DataRow in read-only properties and builds join links from it. The constructor
 * reads each value once: a column missing from the table or holding DBNull leaves its default, and
 * present values must be strings that parse as a date, whole seconds or a bool. The link
 * properties put the name and URL-encoded password into a template and pass the result to the
 * director's fill methods.
 */
using System;
using System.Data;
using System.Web;

namespace BelbeTec.Business
{
	/// <summary>
	/// This class wraps a row from the LM Meeting data set
	/// </summary>
	public class LMMeetingDataRow
	{
		/// <summary>
		/// Names looked up in the row; a name that no column carries leaves its property at the
		/// default.
		/// </summary>
		private const string MidCol = "mid";
		private const string TitleCol = "title";
		private const string NameCol = "name";
		private const string OwnerCol = "owner";
		private const string StartTimeCol = "startTime";
		private const string DurationCol = "duration";
		private const string AudiencePasswordCol = "audiencePassword";
		private const string PresenterPasswordCol = "presenterPassword";
		private const string IsOngoingCol = "isOngoing";

		/// <summary>
		/// Doubled braces come out of the first string.Format as literal {0} and {1}, so the link
		/// still carries placeholders that the director's fill method replaces; the audience form
		/// keeps only {0}.
		/// </summary>
		private const string PresenterLinkFormat = "https://www.livemeeting.com/cc/{{0}}/present?id={0}&cn={{1}}&pw={1}";
		private const string AudienceLinkFormat = "https://www.livemeeting.com/cc/{{0}}/attend?id={0}&pw={1}";

		private string _meetingId = null;
		private string _title = null;
		private string _name = null;
		private string _owner = null;
		private string _audiencePassword = null;
		private string _presenterPassword = null;

		private LMWebPartDirector _director = null;
		private DateTime _startTime = DateTime.MinValue;
		private TimeSpan _duration = TimeSpan.MinValue;
		private bool _isOngoing = false;
		private bool _isRecurring = false;

		public LMMeetingDataRow(LMWebPartDirector director_, DataRow row_)
		{
			_director = director_;

			// Reads the column only when the table has it and the cell is not DBNull; a non-string
			// value makes the cast throw.
			if (row_.Table.Columns.Contains(MidCol) 
				&& !row_.IsNull(MidCol))
			{
				_meetingId = (string)row_[MidCol];
			}
			if (row_.Table.Columns.Contains(TitleCol) 
				&& !row_.IsNull(TitleCol))
			{
				_title = (string)row_[TitleCol];
			}
			if (row_.Table.Columns.Contains(NameCol) 
				&& !row_.IsNull(NameCol))
			{
				_name = (string)row_[NameCol];
			}
			if (row_.Table.Columns.Contains(OwnerCol) 
				&& !row_.IsNull(OwnerCol))
			{
				_owner = (string)row_[OwnerCol];
			}
			if (row_.Table.Columns.Contains(StartTimeCol) 
				&& !row_.IsNull(StartTimeCol))
			{
				_startTime = DateTime.Parse((string)row_[StartTimeCol]);
			}
			if (row_.Table.Columns.Contains(DurationCol)
				&& !row_.IsNull(DurationCol))
			{
				// Duration arrives as whole seconds. For 90000 seconds the span is 1 day 1 hour,
				// so Days is 1, the meeting is flagged recurring and only the 1 hour remainder is
				// kept; exactly 86400 seconds leaves a zero duration.
				long durationSeconds = Int64.Parse((string)row_[DurationCol]);
				_duration = TimeSpan.FromSeconds(durationSeconds);
				// If duration is greater than 24 hours, assume this is a recurring meeting and
				// chop off the end of the duration.
				if (_duration.Days > 0)
				{
					_isRecurring = true;
					_duration = _duration - new TimeSpan(_duration.Days, 0, 0, 0);
				}
			}
			if (row_.Table.Columns.Contains(AudiencePasswordCol) 
				&& !row_.IsNull(AudiencePasswordCol))
			{
				// Entities in the stored password are decoded here, so the plain text is what gets
				// URL-encoded into the join links.
				_audiencePassword = HttpUtility.HtmlDecode((string)row_[AudiencePasswordCol]);
			}
			if (row_.Table.Columns.Contains(PresenterPasswordCol) 
				&& !row_.IsNull(PresenterPasswordCol))
			{
				_presenterPassword = HttpUtility.HtmlDecode((string)row_[PresenterPasswordCol]);
			}
			if (row_.Table.Columns.Contains(IsOngoingCol) 
				&& !row_.IsNull(IsOngoingCol))
			{
				_isOngoing = bool.Parse((string)row_[IsOngoingCol]);
			}
		}

		public string MeetingId
		{
			get 
			{
				return _meetingId;
			}
		}

		public string Title
		{
			get 
			{
				return _title;
			}
		}

		public string Name
		{
			get 
			{
				return _name;
			}
		}

		public string Owner
		{
			get 
			{
				return _owner;
			}
		}

		public DateTime StartTime
		{
			get
			{
				return _startTime;
			}
		}

		public TimeSpan Duration
		{
			get
			{
				return _duration;
			}
		}

		public string AudiencePassword
		{
			get 
			{
				return _audiencePassword;
			}
		}

		public string PresenterPassword
		{
			get 
			{
				return _presenterPassword;
			}
		}

		public bool IsOngoing
		{
			get 
			{
				return _isOngoing;
			}
		}

		public bool IsRecurring
		{
			get 
			{
				return _isRecurring;
			}
		}

		/// <summary>
		/// Ongoing wins over recurring, so a meeting with both flags reports Ongoing.
		/// </summary>
		public string Type
		{
			get 
			{
				if (_isOngoing)
					return "Ongoing";
				if (_isRecurring)
					return "Recurring";
				return "One-time";
			}
		}

		public string PresenterJoinLink
		{
			get 
			{
				// For name abc and presenter password p w the template yields id=abc and pw=p+w,
				// with {0} and {1} still open for the director.
				return _director.FillPresenterLink(string.Format(PresenterLinkFormat, _name, HttpUtility.UrlEncode(_presenterPassword)));
			}
		}

		public string AudienceJoinLink
		{
			get
			{
				return _director.FillAudienceLink(string.Format(AudienceLinkFormat, _name, HttpUtility.UrlEncode(_audiencePassword)));
			}
		}
	}
}
