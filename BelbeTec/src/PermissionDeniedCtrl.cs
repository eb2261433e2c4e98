/*
 * Renders a permission-denied panel from a director and a message. Render writes the two
 * stylesheet links from the director's resource path, then a two-column table. Its first row pairs
 * an error icon with the localized header, and its second row spans both columns with the message.
 * It builds no child controls and, unlike NoMeetingsCtrl, writes no script or timeout setup.
 */
using System;

using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebPartPages;

using Microsoft.SharePoint;

namespace BelbeTec
{
	public class PermissionDeniedCtrl : WebControl, INamingContainer
	{
		private LMWebPartDirector _director = null;

		private string _message = string.Empty;

		public PermissionDeniedCtrl(
			LMWebPartDirector director_,
			string message_
		)
		{
			_director = director_;

			_message = message_;
		}

		protected override void Render(HtmlTextWriter writer)
		{	
			writer.Write( String.Format( "<link rel='stylesheet' type='text/css' href='{0}/live-meeting-win1.css'>", _director.ResourcePath ) );	
			writer.Write( String.Format( "<link rel='stylesheet' type='text/css' href='{0}/rapidStyle.css'>", _director.ResourcePath ) );
			writer.Write( "<table width=\"100%\" class=\"rapidBody\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">" );
			writer.Write( String.Format( "<tr><td><img src=\"{0}/error.gif\"></td><td align=\"left\"><span><b>{1}</b></span></td></tr>", _director.ResourcePath, Resources.Instance.GetString("PDC_Header") ) );			
			writer.Write( "<tr><td align=\"left\" colspan=\"2\">" );
			writer.Write( String.Format( "<span>{0}</span></td></tr></table>", _message ) );
		}
	}
}
