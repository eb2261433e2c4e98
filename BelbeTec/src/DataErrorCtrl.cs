/*
 * Renders a fixed error panel for the Live Meeting web part: the shared style sheets, an error
 * icon, and a bold header above a body text, both looked up by resource key through
 * Resources.Instance.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BelbeTec.Business;

namespace BelbeTec
{
	/// <summary>
	/// Control for showing data errors.
	/// </summary>
	public class DataErrorCtrl : WebControl, INamingContainer
	{
		private LMWebPartDirector _director = null;
		private string _headerKey = "DEC_Header";
		private string _bodyKey = "DEC_Body";

		public DataErrorCtrl(LMWebPartDirector director_)
		{
			_director = director_;
		}

		/// <summary>
		/// Lets derived controls show the same layout with other header and body resource keys,
		/// while the public constructor keeps the DEC_Header and DEC_Body defaults.
		/// </summary>
		protected DataErrorCtrl(LMWebPartDirector director_, string headerKey_, string bodyKey_) : this(director_)
		{
			_headerKey = headerKey_;
			_bodyKey = bodyKey_;
		}

		/// <summary>
		/// Renders HTML.
		/// </summary>
		/// <param name="writer">Information being printed on screen.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			//Use the same css as the Live Meeting menu.
			writer.Write(string.Format(@"<link rel='stylesheet' type='text/css' href='{0}/live-meeting-win1.css'>", _director.ResourcePath));
			writer.Write(string.Format(@"<link rel='stylesheet' type='text/css' href='{0}/rapidStyle.css'>", _director.ResourcePath));
			writer.Write(@"<table width=""100%"" class=""rapidBody"" cellpadding=""0"" cellspacing=""0"" border=""0"">");
			// The icon and style sheets load from the director's ResourcePath. The resource texts
			// are placed into the markup as returned, without encoding.
			writer.Write(string.Format(@"<tr><td><img src=""{0}/error.gif""></td><td align=""left""><span><b>{1}</b></span></td></tr>",_director.ResourcePath,Resources.Instance.GetString(_headerKey)));
			writer.Write(@"<tr><td align=""left"" colspan=""2"">");
			writer.Write(string.Format(@"<span>{0}</span></td></tr></table>",Resources.Instance.GetString(_bodyKey)));
		}
	}
}
