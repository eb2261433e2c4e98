namespace BelbeTec.Business
{
	/// <summary>
	/// The Live Meeting service as the web parts use it.
	/// </summary>
	public interface ILMFacade
	{
		void GetTicket(LMUser user_);
		string GetPostingURL(string ConferenceCenter);
		void SendRequest(LiveMeeting.BaseRequest request_, string postingUrl_);
	}
}
