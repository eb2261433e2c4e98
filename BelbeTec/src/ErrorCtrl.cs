using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BelbeTec.Business;

namespace BelbeTec
{
	/// <summary>
	/// Control for showing string representations of errors.
	/// </summary>
	public class ErrorCtrl : WebControl, INamingContainer
	{
		private LMWebPartDirector _director = null;
		private Exception _ex = null;

		public ErrorCtrl(LMWebPartDirector director_)
		{
			_director = director_;
			// The exception is taken once when the control is built, so it must be created after
			// the failure is recorded; a null result makes Render throw on _ex.Message.
			_ex = director_.GetLastException();
		}

		/// <summary>
		/// Render HTML.
		/// </summary>
		/// <param name="writer">Information being printed on screen.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			//Use the same css as the Live Meeting menu.
			writer.Write(string.Format(@"<link rel='stylesheet' type='text/css' href='{0}/live-meeting-win1.css'>", _director.ResourcePath));
			writer.Write(string.Format(@"<link rel='stylesheet' type='text/css' href='{0}/rapidStyle.css'>", _director.ResourcePath));
			writer.Write(@"<table width=""100%"" class=""rapidBody"" cellpadding=""0"" cellspacing=""0"" border=""0"">");
			writer.Write(string.Format(@"<tr><td><img src=""{0}/error.gif""></td><td align=""left""><span><b>{1}</b></span></td></tr>", _director.ResourcePath, Resources.Instance.GetString("EC_Header")));
			writer.Write(@"<tr><td align=""left"" colspan=""2"">");
			writer.Write(string.Format(@"<span>{0}</span></td></tr>",Resources.Instance.GetString("EC_Body")));
			//show error message and stack trace.
			writer.Write(@"<tr><td colspan='2'>");
			// Message and stack trace are HTML-encoded because they may hold text from user input
			// or paths.
			writer.Write(string.Format(@"<span>{0}</span><br>", HttpUtility.HtmlEncode(_ex.Message)));
			// Without encoding, markup in the trace would be interpreted by the browser.
			writer.Write(string.Format(@"<span>{0}</span></td></tr>", HttpUtility.HtmlEncode(_ex.StackTrace)));
			writer.Write(@"</table>");
		}
	}
}
