using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Xsl;
using Microsoft.SharePoint;

namespace BelbeTec
{
	/// <summary>
	/// Displays a HTML table with information on how to become entitled to the Live Meeting service.
	/// </summary>
	public class NoAccountNotEntitledCtrl : WebControl, INamingContainer
	{
		private LMWebPartDirector _director = null;

		/// <summary>
		/// NoAccountNotEntitledCtrl contructor.
		/// </summary>
		/// <param name="director_">LMWebPartDirector to relay Live Meeting web part settings.</param>
		public NoAccountNotEntitledCtrl(LMWebPartDirector director_)
		{
			_director = director_;
		}

		/// <summary>
		/// Initializes the control hierarchy.
		/// </summary>
		protected override void CreateChildControls()
		{
		}

		/// <summary>
		/// Outputs HTML content to the browser.
		/// </summary>
		/// <param name="writer">The HTML writer in which to write the output.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// The resource path is inserted into the markup as it stands, and both stylesheets are
			// linked again on every render.
			writer.Write(string.Format("<link rel='stylesheet' type='text/css' href='{0}/live-meeting-win1.css'>", _director.ResourcePath));
			writer.Write(string.Format("<link rel='stylesheet' type='text/css' href='{0}/rapidStyle.css'>", _director.ResourcePath));
			writer.Write("<span style='height:3px;'>&nbsp;</span>");
			writer.Write("<table width=\"100%\" class=\"rapidBody\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
			// The header and body text come from resources, so changing the wording needs no code
			// change.
			writer.Write(string.Format("<tr><td align=\"center\"><span><b>{0}</b></span></td></tr>", Resources.Instance.GetString("NANEC_Header")));
			writer.Write("<tr><td align=\"center\">");
			writer.Write(string.Format("<span>{0}</span></td></tr></table>", Resources.Instance.GetString("NANEC_Body")));
		}
	}
}
