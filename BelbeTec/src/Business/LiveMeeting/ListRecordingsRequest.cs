/*
 * Builds recording-list requests either by owner or by a start-time window, mirroring the meeting
 * request but naming the recording fields reid and password. The time window looks back: it ends
 * at the UTC moment the object was created and starts QueryDays earlier. One
 * ListRecordingsResponse is made on first access and reused.
 */
using System;
using System.Globalization;

namespace BelbeTec.Business.LiveMeeting
{
	/// <summary>
	/// Summary description for ListRecordingssRequest.
	/// </summary>
	/// 
	internal class ListRecordingsRequest : BaseRequest
	{
		private const string DateTimeFormat = @"yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'";

		private const string StartTimePostDataFormat = 
			@"<PlaceWareConfCenter authTicket='{0}'>" + 
			"<ListRecordings4Request listDeleted='False'>" +
			"<TimeIntervalQuery fieldName=\"startTime\">" +
			"<TimeInterval startTime=\"{1}\" endTime=\"{2}\"/>" +
			"</TimeIntervalQuery>" +
			"<FieldList>" +
			"<Name>name</Name>" +
			"<Name>reid</Name>" +
			"<Name>title</Name>" +
			"<Name>owner</Name>" +
			"<Name>startTime</Name>" +
			"<Name>duration</Name>" +
			"<Name>password</Name>" +
			"</FieldList>" +
			"</ListRecordings4Request>" +
			"</PlaceWareConfCenter>";

		private const string OwnerPostDataFormat = 
			@"<PlaceWareConfCenter authTicket='{0}'>" + 
			"<ListRecordings4Request listDeleted='False'>" +
			"<StringQuery fieldName=\"owner\" operator=\"=\" value=\"{1}\" />" +
			"<FieldList>" +
			"<Name>name</Name>" +
			"<Name>reid</Name>" +
			"<Name>title</Name>" +
			"<Name>owner</Name>" +
			"<Name>startTime</Name>" +
			"<Name>duration</Name>" +
			"<Name>password</Name>" +
			"</FieldList>" +
			"</ListRecordings4Request>" +
			"</PlaceWareConfCenter>";

		public enum RequestType
		{
			Owner,
			StartTime
		}

		private RequestType _requestType;
		/// <summary>
		/// Captured once at construction, so every PostData read uses the same end of the window.
		/// </summary>
		private DateTime _currentDate = DateTime.UtcNow;
		private ListRecordingsResponse _response = null;

		public ListRecordingsRequest(RequestType requestType_)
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
						// With QueryDays 30 the interval starts thirty days before construction
						// and ends at it; a negative count puts the start after the end.
						return string.Format(
							CultureInfo.CurrentCulture, 
							StartTimePostDataFormat, 
							ticket, 
							_currentDate.Subtract(new TimeSpan(queryDays, 0, 0, 0)).ToString(DateTimeFormat),
							_currentDate.ToString(DateTimeFormat)
							);
					default:
						// Only a cast value outside Owner and StartTime reaches this.
						throw new ArgumentOutOfRangeException("requestType_", 
							"Type of request must be either by owner or by date");
				}
			}
		}

		public override string PostDataUnformatted
		{
			get
			{
				// Always the start-time template, even in owner mode.
				return StartTimePostDataFormat;
			}
		}

		public override BaseResponse Response
		{
			get
			{
				if (_response == null)
				{
					_response = new ListRecordingsResponse();
				}
				return _response;
			}
		}
	}
}
