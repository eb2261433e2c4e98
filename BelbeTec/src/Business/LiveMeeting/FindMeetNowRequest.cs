/*
 * Builds a list-meetings request that selects meetings whose personalPlaceOf field equals the user
 * id, asking for the same nine fields the meeting row reads.
 */
using System.Globalization;

namespace BelbeTec.Business.LiveMeeting
{
	/// <summary>
	/// Summary description for FindMeetNowRequest.
	/// </summary>
	/// 
	internal class FindMeetNowRequest : BaseRequest
	{
		private const string PostDataFormat = 
			@"<PlaceWareConfCenter authTicket='{0}'>" + 
				"<ListMeetingsRequest listDeleted='False'>" +
				"<StringQuery fieldName=\"personalPlaceOf\" operator=\"=\" value=\"{1}\" />" +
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

		ListMeetingsResponse _response = null;

		public FindMeetNowRequest()
		{
		}

		public override string PostData
		{
			get
			{
				// Ticket and user id are placed into the XML as given, so they must contain no
				// quotes or markup.
				return string.Format(CultureInfo.CurrentCulture, PostDataFormat, ticket, userId);
			}
		}

		public override string PostDataUnformatted
		{
			get
			{
				return PostDataFormat;
			}
		}

		public override BaseResponse Response
		{
			get
			{
				// Created once and reused, so the reply stored through Response is the one later
				// read back.
				if (_response == null)
				{
					_response = new ListMeetingsResponse();
				}
				return _response;
			}
		}
	}
}
