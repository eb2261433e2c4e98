using System;

namespace BelbeTec.Business.Exceptions 
{
	/// <summary>
	/// This class is used to represent SOAP Faults that are generated
	/// from LiveMeeting.  Faults from LiveMeeting contains error strings
	/// that identify the problem.  This class will contain enums that map
	/// to known error strings.  Ideally, these strings should be language
	/// independant so that translation of localized strings will not be
	/// needed.
	/// </summary>
	public class LiveMeetingException : ApplicationException
	{
		public LMFaultEnum FaultCondition = LMFaultEnum.Unknown;

        public LiveMeetingException(string code_) : base(code_)
		{
			switch (code_)
			{
                case "Client.Authorization.NotOrganizer":
					FaultCondition = LMFaultEnum.NotOrganizer;
					break;
				case "Client.InvalidRequest.AttributeList":
					FaultCondition = LMFaultEnum.AttributeList;
					break;
				default:
					FaultCondition = LMFaultEnum.Unknown;
					break;
			}
		}
	}

	public enum LMFaultEnum
	{
		NotOrganizer,
		AttributeList,
		Unknown
	}
}
