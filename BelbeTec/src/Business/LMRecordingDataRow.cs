/*
 * Wraps one recording DataRow in read-only properties and derives view links from it, following
 * the same read-if-present pattern as the meeting row: missing or DBNull columns leave null or
 * MinValue defaults. Unlike meetings, the duration is kept whole with no recurring split, one
 * password serves both links, and Type is always Recording.
 */
using System;
using System.Data;
using System.Web;

namespace BelbeTec.Business
{
	/// <summary>
	/// Encapsulates the meeting XML Data Set Row
	/// </summary>
	public class LMRecordingDataRow
	{
		private const string RecordingType = "Recording";

		private const string RecordingIdCol = "reid";
		private const string TitleCol = "title";
		private const string NameCol = "name";
		private const string OwnerCol = "owner";
		private const string StartTimeCol = "startTime";
		private const string DurationCol = "duration";
		private const string PasswordCol = "password";

		/// <summary>
		/// Both links open the same view page; the presenter form adds cn={1}. Doubled braces stay
		/// as {0} and {1} after the first format, for the director's fill methods.
		/// </summary>
		private const string PresenterLinkFormat = "https://www.livemeeting.com/cc/{{0}}/view?id={0}&cn={{1}}&pw={1}";
		private const string AudienceLinkFormat = "https://www.livemeeting.com/cc/{{0}}/view?id={0}&pw={1}";

		private string _recordingId = null;
		private string _title = null;
		private string _name = null;
		private string _owner = null;
		private string _password = null;

		private LMWebPartDirector _director = null;
		private DateTime _startTime = DateTime.MinValue;
		private TimeSpan _duration = TimeSpan.MinValue;

		public LMRecordingDataRow(LMWebPartDirector director_, DataRow row_)
		{
			_director = director_;

			if (row_.Table.Columns.Contains(RecordingIdCol) 
				&& !row_.IsNull(RecordingIdCol))
			{
				_recordingId = (string)row_[RecordingIdCol];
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
				// Seconds are kept as given, so 90000 seconds stays 25 hours here.
				long durationSeconds = Int64.Parse((string)row_[DurationCol]);
				_duration = TimeSpan.FromSeconds(durationSeconds);
			}
			if (row_.Table.Columns.Contains(PasswordCol) 
				&& !row_.IsNull(PasswordCol))
			{
				// Decoded before it is URL-encoded into both links.
				_password = HttpUtility.HtmlDecode((string)row_[PasswordCol]);
			}
		}

		public string RecordingId
		{
			get 
			{
				return _recordingId;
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

		public string Password
		{
			get 
			{
				return _password;
			}
		}

		public string PresenterLink
		{
			get 
			{
				// Both link properties URL-encode the same password; for password a&b the query
				// carries pw=a%26b.
				return _director.FillPresenterLink(string.Format(PresenterLinkFormat, _name, HttpUtility.UrlEncode(_password)));
			}
		}

		public string AudienceLink
		{
			get
			{
				return _director.FillAudienceLink(string.Format(AudienceLinkFormat, _name, HttpUtility.UrlEncode(_password)));
			}
		}

		public string Type
		{
			get
			{
				return RecordingType;
			}
		}

	}
}
