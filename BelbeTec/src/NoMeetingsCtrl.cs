/*
 * Renders a notice panel with one image link to the Live Meeting home page and a message beneath
 * it. The constructor takes the director and the message. The director supplies the resource path,
 * the home URL and the user's ticket timeout. CreateChildControls builds the link. Render then
 * writes the stylesheet and script includes, the timeout setup, and a table around the link and
 * message, so the link must exist before Render runs.
 */
using System;

using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebPartPages;

using BelbeTec.Business;
using BelbeTec.Business.LiveMeeting;

namespace BelbeTec
{
	public class NoMeetingsCtrl : WebControl, INamingContainer
	{
		private const string LiveMeetingImageFile = "lmwp_managemeetings.bmp";

		protected ImageTextLink lnkLiveMeeting = null;

		private LMWebPartDirector _director = null;

		private string _message = string.Empty;

		public NoMeetingsCtrl(
			LMWebPartDirector director_,
			string message_
		)
		{
			_director = director_;

			_message = message_;
		}

		protected override void CreateChildControls()
		{
			lnkLiveMeeting = new ImageTextLink();
			lnkLiveMeeting.ImageUrl = _director.ResourcePath + "/" + LiveMeetingImageFile;
			lnkLiveMeeting.NavigateUrl = _director.HomeUrl;
			lnkLiveMeeting.Text = Resources.Instance.GetString("NMC_LiveMeeting");
			// The click script returns the result of LMWP_ShowTicketTimeoutConfirmation, which
			// gets the localized timeout text as a quoted JavaScript string.
			lnkLiveMeeting.OnClick = String.Format( "javascript:return LMWP_ShowTicketTimeoutConfirmation('{0}');", Resources.Instance.GetString("LMWP_TimeoutMessage"));
			Controls.Add(lnkLiveMeeting);
		}

		/// <summary>
		/// Overriding Render skips WebControl's own begin and end tags, so only this markup is
		/// emitted.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{	
			writer.Write( String.Format( "<link rel='stylesheet' type='text/css' href='{0}/live-meeting-win1.css'>", _director.ResourcePath ) );	
			writer.Write( String.Format( "<link rel='stylesheet' type='text/css' href='{0}/rapidStyle.css'>", _director.ResourcePath ) );
			writer.Write( String.Format( "<script src='{0}/BelbeTec.js'></script>", _director.ResourcePath ) );
			// The timeout script must follow the BelbeTec.js include, because LMWP_SetTimeout is
			// called inline while the page parses.
			writer.Write( String.Format( "<script language='javascript'>LMWP_SetTimeout({0});</script>", _director.CurrentUser.TicketTimeout.ToString() ) );
			
			writer.Write( "<span style='height:3px;'>&nbsp;</span>" );
			writer.Write( "<table width=\"100%\" class=\"rapidBody\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">" );

			writer.Write( "<tr><td class=\"blue-header-cap-left\">" );
			lnkLiveMeeting.RenderControl(writer);
			// Closes the header cell, adds a second row holding the message, then ends the table
			// opened above.
			writer.Write( String.Format( "</td></tr><tr><td><p style=\"margin-top: 10px\">{0}</p></td></tr>" + "</table>", _message ) );
		}
	}
}
