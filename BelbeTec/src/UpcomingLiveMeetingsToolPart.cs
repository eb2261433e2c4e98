namespace BelbeTec
{
	/// <summary>
	/// UpcomingLiveMeetingsToolPart is the tool pane of the upcoming meetings web part; it holds
	/// the same settings as LiveMeetingRecordingsToolPart.
	/// </summary>
	public class UpcomingLiveMeetingsToolPart : LiveMeetingRecordingsToolPart
	{
		public UpcomingLiveMeetingsToolPart(LMWebPartDirector director_) : base(director_)
		{
			this.Title = "My Upcoming Live Meetings";
		}
	}
}
