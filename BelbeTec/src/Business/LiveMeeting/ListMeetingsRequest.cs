/*
 * Builds list-meetings requests in one of two modes chosen at construction: by owner, matching the
 * user id, or by a start-time window running forward. The window start is captured in UTC when the
 * object is made, so reading PostData later still uses that instant. The reply is parsed by a
 * single ListMeetingsResponse made on first access.
 */
using System;
using System.Globalization;

namespace BelbeTec.Business.LiveMeeting
{
	/// <summary>
	/// Summary description for ListMeetingsRequest.
	/// </summary>
	/// 
	internal class ListMeetingsRequest : BaseRequest
	{
		/// <summary>
		/// Literal separators and a trailing Z give an ISO 8601 UTC stamp, which holds because the
		/// captured time comes from UtcNow.
		/// </summary>
		private const string DateTimeFormat = @"yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'";

		private const string StartTimePostDataFormat = 
			@"<PlaceWareConfCenter authTicket='{0}'>" + 
				"<ListMeetingsRequest listDeleted='False'>" +
				"<TimeIntervalQuery fieldName=\"startTime\">" +
				"<TimeInterval startTime=\"{1}\" endTime=\"{2}\"/>" +
				"</TimeIntervalQuery>" +
					"<FieldList>" +
						"<Name>name</Name>" +
						"<Name>mid</Name>" +
						"<Name>title</Name>" +
						"<Name>owner</Name>" +
						"<Name>startTime</Name>" +
						"<Name>duration</Name>" +
						"<Name>isOngoing</Name>" +
						"<Name>audiencePassword</Name>" +
						"<Name>presenterPassword</Name>" +
					"</FieldList>" +
				"</ListMeetingsRequest>" +
			"</PlaceWareConfCenter>";

		private const string OwnerPostDataFormat = 
			@"<PlaceWareConfCenter authTicket='{0}'>" + 
			"<ListMeetingsRequest listDeleted='False'>" +
			"<StringQuery fieldName=\"owner\" operator=\"=\" value=\"{1}\" />" +
			"<FieldList>" +
			"<Name>name</Name>" +
			"<Name>mid</Name>" +
			"<Name>title</Name>" +
			"<Name>owner</Name>" +
			"<Name>startTime</Name>" +
			"<Name>duration</Name>" +
			"<Name>isOngoing</Name>" +
			"<Name>audiencePassword</Name>" +
			"<Name>presenterPassword</Name>" +
			"</FieldList>" +
			"</ListMeetingsRequest>" +
			"</PlaceWareConfCenter>";

		public enum RequestType
		{
			Owner,
			StartTime
		}

		private RequestType _requestType;
		private DateTime _currentDate = DateTime.UtcNow;
		private ListMeetingsResponse _response = null;

		public ListMeetingsRequest(RequestType requestType_)
		{
			_requestType = requestType_;
		}

		public override string PostData
		{
			get
			{
				switch(_requestType)
				{
					case RequestType.Owner:
						return string.Format(CultureInfo.CurrentCulture, OwnerPostDataFormat, ticket, userId);
					case RequestType.StartTime:
						// With QueryDays 7 the window runs from construction time to seven days
						// later; QueryDays 0 makes start and end equal.
						return string.Format(
							CultureInfo.CurrentCulture, 
							StartTimePostDataFormat, 
							ticket, 
							_currentDate.ToString(DateTimeFormat),
							_currentDate.Add(new TimeSpan(queryDays, 0, 0, 0, 0)).ToString(DateTimeFormat)
							);
					// Reached only for a value cast outside the enum.
					default:
						throw new ArgumentOutOfRangeException("requestType_", 
							"Type of request must be either by owner or by date");
				}
			}
		}

		public override string PostDataUnformatted
		{
			get
			{
				// Returns the start-time template whichever mode was chosen.
				return StartTimePostDataFormat;
			}
		}

		public override BaseResponse Response
		{
			get
			{
				if (_response == null)
				{
					_response = new ListMeetingsResponse();
				}
				return _response;
			}
		}
	}
}
