/*
 * Renders the user's meeting data as an HTML table, one page at a time, with sortable column
 * headers and header links that ask for confirmation through page script. When an existing event
 * calendar is configured, it also shows a check box per row and a Publish button. Child controls
 * are created in CreateChildControls, but the data is fetched from the director only in Render.
 * Sort column, direction and page index live in view state, and the postback handlers, which run
 * before Render, only change that state or the message Render shows. Subclasses override
 * HeaderLinks, RowCells and Publish to list other rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using BelbeTec.Business;
using BelbeTec.Business.Exceptions;

namespace BelbeTec
{
	/// <summary>
	/// Lists the user's upcoming meetings a page at a time, sortable by column, with their join
	/// links and, while publishing is configured, a check box per meeting and a Publish button.
	/// </summary>
	public class UpcomingLiveMeetingsCtrl : WebControl, INamingContainer
	{
		private const string LiveMeetingImageFile = "lmwp_managemeetings.bmp";
		private const string PublishField = "publish";
		/// <summary>
		/// Only these columns get sort links; duration, type and links are plain headers. Each name
		/// is passed to GetData as the sort column and is the suffix of a COL_ resource key.
		/// </summary>
		private static readonly string[] SortColumns = { "title", "startTime", "owner" };

		protected LinkButton lnkPrevious = null;
		protected LinkButton lnkNext = null;
		protected Button btnPublish = null;

		protected LMWebPartDirector _director = null;
		private ArrayList _headerLinks = new ArrayList();
		private Hashtable _sortLinks = new Hashtable();
		/// <summary>
		/// Set in CreateChildControls from the configured calendar; ShowPublishingColumn and
		/// HidePublishingColumn change it afterwards.
		/// </summary>
		private bool _showPublishing = false;
		/// <summary>
		/// Set by PublishClick during a postback and written into the table by Render; empty means
		/// no message row.
		/// </summary>
		private string _message = string.Empty;

		public UpcomingLiveMeetingsCtrl(LMWebPartDirector director_)
		{
			_director = director_;
		}

		/// <summary>
		/// Shows the check boxes and the Publish button.
		/// </summary>
		public void ShowPublishingColumn()
		{
			// EnsureChildControls comes first so that CreateChildControls, which sets
			// _showPublishing from the calendar setting, cannot run later and undo this choice.
			EnsureChildControls();
			_showPublishing = true;
		}

		/// <summary>
		/// Hides the check boxes and the Publish button.
		/// </summary>
		public void HidePublishingColumn()
		{
			EnsureChildControls();
			_showPublishing = false;
		}

		/// <summary>
		/// The header links, each a resource key and its url.
		/// </summary>
		protected virtual string[][] HeaderLinks
		{
			get
			{
				return new string[][] {
					new string[] { "ULM_MeetNow", _director.MeetNowUrl },
					new string[] { "ULM_ScheduleMeeting", _director.ScheduleMeetingUrl },
					new string[] { "ULM_ManageMeetings", _director.ManageMeetingsUrl } };
			}
		}

		/// <summary>
		/// The row's title, start time, duration, type, organizer and links, as HTML.
		/// </summary>
		protected virtual string[] RowCells(DataRow row_)
		{
			LMMeetingDataRow row = new LMMeetingDataRow(_director, row_);
			// Title and organizer are HTML-encoded because the cells are written as they are;
			// start time and duration use the default ToString of the current culture.
			return new string[] { HttpUtility.HtmlEncode(row.Title), row.StartTime.ToString(), row.Duration.ToString(), row.Type, HttpUtility.HtmlEncode(row.Owner),
				Link(row.PresenterJoinLink, "ULM_JoinPresenter") + " " + Link(row.AudienceJoinLink, "ULM_JoinAudience") };
		}

		/// <summary>
		/// Hands the checked rows to the director.
		/// </summary>
		protected virtual void Publish(DataRow[] rows_)
		{
			LMMeetingDataRow[] rows = new LMMeetingDataRow[rows_.Length];
			for (int i = 0; i < rows_.Length; i++)
			{
				rows[i] = new LMMeetingDataRow(_director, rows_[i]);
			}
			_director.Publish(rows);
		}

		protected static string Link(string url_, string textKey_)
		{
			// The url is attribute-encoded, but the link text comes from resources unencoded;
			// target="new" sends every link to the same named window.
			return string.Format("<a href=\"{0}\" target=\"new\">{1}</a>", HttpUtility.HtmlAttributeEncode(url_), Resources.Instance.GetString(textKey_));
		}

		/// <summary>
		/// Creates the links and buttons; the data is read only when rendering, as it may be
		/// missing when the web part failed.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Render writes the header links in the order HeaderLinks lists them.
			foreach (string[] headerLink in HeaderLinks)
			{
				ImageTextLink link = new ImageTextLink();
				link.ImageUrl = _director.ResourcePath + "/" + LiveMeetingImageFile;
				link.NavigateUrl = headerLink[1];
				link.Text = Resources.Instance.GetString(headerLink[0]);
				// The link is followed only if the confirmation function returns true.
				link.OnClick = String.Format("javascript:return LMWP_ShowTicketTimeoutConfirmation('{0}');", Resources.Instance.GetString("LMWP_TimeoutMessage"));
				_headerLinks.Add(link);
				Controls.Add(link);
			}

			foreach (string column in SortColumns)
			{
				LinkButton sort = new LinkButton();
				// Fixed IDs keep the control tree the same on every request, so a sort link's
				// postback finds its control and reaches Sort, which reads the column from
				// CommandArgument.
				sort.ID = "sort_" + column;
				sort.CommandArgument = column;
				sort.Text = Resources.Instance.GetString("COL_" + column);
				sort.Command += new CommandEventHandler(Sort);
				_sortLinks[column] = sort;
				Controls.Add(sort);
			}

			lnkPrevious = new LinkButton();
			lnkPrevious.ID = "lnkPrevious";
			lnkPrevious.Text = Resources.Instance.GetString("ULM_Previous");
			lnkPrevious.Click += new EventHandler(Previous);
			Controls.Add(lnkPrevious);

			lnkNext = new LinkButton();
			lnkNext.ID = "lnkNext";
			lnkNext.Text = Resources.Instance.GetString("ULM_Next");
			lnkNext.Click += new EventHandler(Next);
			Controls.Add(lnkNext);

			btnPublish = new Button();
			btnPublish.ID = "btnPublish";
			btnPublish.Text = Resources.Instance.GetString("ULM_Publish");
			btnPublish.CssClass = "small-button-blue";
			btnPublish.Click += new EventHandler(PublishClick);
			Controls.Add(btnPublish);

			string calendarId = _director.EventCalendarId;
			// The empty string is tested before new Guid is called, since new Guid("") throws a
			// FormatException. Publishing shows only for a set, non-empty Guid whose calendar
			// still exists.
			_showPublishing = calendarId != string.Empty && calendarId != Guid.Empty.ToString() && _director.EventCalendarExists(new Guid(calendarId));
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write(String.Format("<link rel='stylesheet' type='text/css' href='{0}/live-meeting-win1.css'>", _director.ResourcePath));
			writer.Write(String.Format("<link rel='stylesheet' type='text/css' href='{0}/rapidStyle.css'>", _director.ResourcePath));
			writer.Write(String.Format("<script src='{0}/BelbeTec.js'></script>", _director.ResourcePath));
			// Hands the current user's ticket timeout to LMWP_SetTimeout in BelbeTec.js, which is
			// loaded just above.
			writer.Write(String.Format("<script language='javascript'>LMWP_SetTimeout({0});</script>", _director.CurrentUser.TicketTimeout.ToString()));
			writer.Write("<span style='height:3px;'>&nbsp;</span>");
			writer.Write("<table width=\"100%\" class=\"rapidBody\" cellpadding=\"2\" cellspacing=\"0\" border=\"0\">");

			// Seven columns with the check box, otherwise six (title, start time, duration, type,
			// organizer, links); every full-width row spans this count.
			int columns = _showPublishing ? 7 : 6;
			writer.Write(String.Format("<tr><td class=\"blue-header-cap-left\" colspan=\"{0}\">", columns));
			foreach (ImageTextLink link in _headerLinks)
			{
				link.RenderControl(writer);
				writer.Write("&nbsp;&nbsp;");
			}
			writer.Write("</td></tr>");

			if (_message != string.Empty)
			{
				writer.Write(String.Format("<tr><td class=\"lmwp-message\" colspan=\"{0}\">{1}</td></tr>", columns, _message));
			}

			writer.Write("<tr class=\"rapidHeader\">");
			if (_showPublishing)
			{
				writer.Write(String.Format("<th>{0}</th>", Resources.Instance.GetString("COL_Publish")));
			}
			RenderHeaderCell(writer, "title");
			RenderHeaderCell(writer, "startTime");
			writer.Write(String.Format("<th>{0}</th><th>{1}</th>", Resources.Instance.GetString("COL_duration"), Resources.Instance.GetString("COL_type")));
			RenderHeaderCell(writer, "owner");
			writer.Write(String.Format("<th>{0}</th></tr>", Resources.Instance.GetString("COL_links")));

			// Sort column and direction come from view state, defaulting to startTime ascending.
			DataView view = _director.GetData(this.SortColumn, this.SortDirection);
			int pageSize = _director.PageSize;
			// Ceiling division: 23 rows with pageSize 10 give (23 + 9) / 10 = 3 pages, and 0 rows
			// give 0 pages. PageSize must be positive, as it is the divisor.
			int pageCount = (view.Count + pageSize - 1) / pageSize;
			// An index past the last page, for example after the data shrank, falls back to the
			// first page; with 0 pages it becomes 0 and no rows are drawn.
			if (this.PageIndex >= pageCount)
			{
				this.PageIndex = 0;
			}

			// The first primary key column gives each check box its value, which PublishClick
			// passes to Rows.Find, so the table needs a primary key with string values.
			string keyColumn = view.Table.PrimaryKey[0].ColumnName;
			// Example: PageIndex 2 with pageSize 10 draws view rows 20 to 29, or fewer on the last
			// page.
			for (int i = this.PageIndex * pageSize; i < view.Count && i < (this.PageIndex + 1) * pageSize; i++)
			{
				writer.Write("<tr class=\"rapidRow\">");
				if (_showPublishing)
				{
					// Every check box has the same name, prefixed with the control's UniqueID, so
					// the form posts all checked keys as one field with several values.
					writer.Write(String.Format("<td><input type=\"checkbox\" name=\"{0}\" value=\"{1}\"></td>", UniqueID + IdSeparator + PublishField, HttpUtility.HtmlAttributeEncode((string) view[i][keyColumn])));
				}
				// view[i].Row is the underlying DataRow, so RowCells reads the row itself, not its
				// sorted position.
				foreach (string cell in RowCells(view[i].Row))
				{
					writer.Write(String.Format("<td>{0}</td>", cell));
				}
				writer.Write("</tr>");
			}

			writer.Write(String.Format("<tr><td colspan=\"{0}\" align=\"right\">", columns));
			if (this.PageIndex > 0)
			{
				lnkPrevious.RenderControl(writer);
			}
			// ULM_PageOf gets the 1-based page and the page count, at least 1, so an empty list
			// shows page 1 of 1.
			writer.Write(String.Format("&nbsp;{0}&nbsp;", String.Format(Resources.Instance.GetString("ULM_PageOf"), this.PageIndex + 1, Math.Max(pageCount, 1))));
			if (this.PageIndex + 1 < pageCount)
			{
				lnkNext.RenderControl(writer);
			}
			writer.Write("</td></tr>");

			if (_showPublishing)
			{
				writer.Write(String.Format("<tr><td colspan=\"{0}\" align=\"center\">", columns));
				btnPublish.RenderControl(writer);
				writer.Write("</td></tr>");
			}
			writer.Write("</table>");
		}

		private void RenderHeaderCell(HtmlTextWriter writer, string column_)
		{
			writer.Write("<th>");
			((LinkButton) _sortLinks[column_]).RenderControl(writer);
			writer.Write("</th>");
		}

		private string SortColumn
		{
			// View state is empty until a sort or paging click sets it, so the defaults are
			// startTime, ascending and page 0.
			get { return ViewState["SortColumn"] == null ? "startTime" : (string) ViewState["SortColumn"]; }
			set { ViewState["SortColumn"] = value; }
		}

		private string SortDirection
		{
			get { return ViewState["SortDirection"] == null ? "ASC" : (string) ViewState["SortDirection"]; }
			set { ViewState["SortDirection"] = value; }
		}

		private int PageIndex
		{
			get { return ViewState["PageIndex"] == null ? 0 : (int) ViewState["PageIndex"]; }
			set { ViewState["PageIndex"] = value; }
		}

		/// <summary>
		/// Sorts by the clicked column; a second click on the same column reverses the order.
		/// </summary>
		private void Sort(object sender, CommandEventArgs e)
		{
			string column = (string) e.CommandArgument;
			// Example: clicking title while sorted by title ASC gives DESC; clicking it again, or
			// clicking any other column, gives ASC.
			this.SortDirection = (column == this.SortColumn && this.SortDirection == "ASC") ? "DESC" : "ASC";
			this.SortColumn = column;
			// The rows on each page change with the order, so paging restarts at the first page.
			this.PageIndex = 0;
		}

		private void Previous(object sender, EventArgs e)
		{
			this.PageIndex = Math.Max(this.PageIndex - 1, 0);
		}

		private void Next(object sender, EventArgs e)
		{
			// There is no upper bound here; Render resets an index past the last page to 0.
			this.PageIndex = this.PageIndex + 1;
		}

		private void PublishClick(object sender, EventArgs e)
		{
			// Unchecked boxes are not posted, so GetValues gives null when nothing is checked and
			// otherwise every checked key.
			string[] keys = Page.Request.Form.GetValues(UniqueID + IdSeparator + PublishField);
			if (keys == null)
			{
				_message = Resources.Instance.GetString("ULM_NothingChecked");
				return;
			}

			ArrayList rows = new ArrayList();
			foreach (string key in keys)
			{
				// Keys are looked up in the director's current data; a key no longer found is
				// skipped, so fewer rows than were checked may be published.
				DataRow row = _director.Data.Rows.Find(key);
				if (row != null)
				{
					rows.Add(row);
				}
			}

			// A removed calendar becomes a message; any other exception passes to the caller.
			try
			{
				Publish((DataRow[]) rows.ToArray(typeof(DataRow)));
				_message = Resources.Instance.GetString("ULM_Published");
			}
			catch (ListRemovedException)
			{
				_message = Resources.Instance.GetString("ULM_CalendarRemoved");
			}
		}
	}
}
