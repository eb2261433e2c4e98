namespace BelbeTec
{
	/// <summary>
	/// Control for showing a failure to get the user's ticket.
	/// </summary>
	public class UserErrorCtrl : DataErrorCtrl
	{
		public UserErrorCtrl(LMWebPartDirector director_) : base(director_, "UEC_Header", "UEC_Body")
		{
		}
	}
}
