/*
 * Recordings version of the meeting list. It keeps the base class's paging, sorting and
 * publishing, and replaces only the header links, the cells of a row and the row type handed to
 * the director.
 */
using System.Data;
using System.Web;

using BelbeTec.Business;

namespace BelbeTec
{
	/// <summary>
	/// Lists the user's recordings the way UpcomingLiveMeetingsCtrl lists meetings, with their
	/// view links.
	/// </summary>
	public class LiveMeetingRecordingsCtrl : UpcomingLiveMeetingsCtrl
	{
		public LiveMeetingRecordingsCtrl(LMWebPartDirector director_) : base(director_)
		{
		}

		protected override string[][] HeaderLinks
		{
			get
			{
				return new string[][] {
					new string[] { "LMR_ViewRecordings", _director.ViewRecordingsUrl },
					new string[] { "ULM_MeetNow", _director.MeetNowUrl } };
			}
		}

		protected override string[] RowCells(DataRow row_)
		{
			LMRecordingDataRow row = new LMRecordingDataRow(_director, row_);
			return new string[] { HttpUtility.HtmlEncode(row.Title), row.StartTime.ToString(), row.Duration.ToString(), row.Type, HttpUtility.HtmlEncode(row.Owner),
				Link(row.AudienceLink, "LMR_View") + " " + Link(row.PresenterLink, "LMR_ViewAsYou") };
		}

		/// <summary>
		/// Wraps each checked row as a recording row, so the director's Publish overload for
		/// recordings is the one chosen.
		/// </summary>
		protected override void Publish(DataRow[] rows_)
		{
			LMRecordingDataRow[] rows = new LMRecordingDataRow[rows_.Length];
			for (int i = 0; i < rows_.Length; i++)
			{
				rows[i] = new LMRecordingDataRow(_director, rows_[i]);
			}
			_director.Publish(rows);
		}
	}
}
