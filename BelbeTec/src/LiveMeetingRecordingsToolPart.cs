/*
 * Shows the Live Meeting settings held by an LMWebPartDirector in a SharePoint tool pane, checks
 * them and writes them back. CreateChildControls builds the inputs from the director's current
 * values and wires up the validators, RenderToolPart lays them out as a table, and on submit
 * ApplyChanges copies the values back to the director only when every validator passed. The portal
 * URL's server-side validator fetches the URL's WSDL, either under the current identity for
 * localhost addresses or under the identity obtained after RevertToSelfW otherwise, and then
 * restores the original identity. Shared settings are disabled unless the director allows
 * configuring shared properties.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

namespace BelbeTec
{
	/// <summary>
	/// LiveMeetingRecordingsToolPart is a custom tool pane to present various LMWebPartDirector properties to the user.
	/// </summary>
	public class LiveMeetingRecordingsToolPart : ToolPart
	{
		/// <summary>
		/// Every validator uses ValidatorDisplay.None, so its message appears only in vldSummary.
		/// </summary>
		protected CustomValidator vldPortalUrl = null;
		protected RequiredFieldValidator vldPortalUrlRequired = null;
		protected RangeValidator vldQueryDaysRange = null;
		protected RequiredFieldValidator vldQueryDaysRequired = null;
		protected ValidationSummary vldSummary = null;

		protected TextBox txtPortalUrl = null;
		protected TextBox txtConferenceCenter = null;
		protected DropDownList ddlEventCalendars = null;
		protected DropDownList ddlPageSize = null;
		protected TextBox txtQueryDays = null;
		protected CheckBox chkEnableCaching = null;
		protected RadioButtonList rblJoinEntryAs = null;

		/// <summary>
		/// Supplies the initial values shown in the controls and receives the saved ones; it is
		/// passed in by the constructor, not created here.
		/// </summary>
		private LMWebPartDirector _director = null;

		/// <summary>
		/// LiveMeetingRecordingsToolPart constructor, set the title of this toolpart and save off the LMWebPartDirector object this toolpart holds settings for.
		/// </summary>
		/// <param name="director_">LMWebPartDirector object that this toolpart holds settings for.</param>
		public LiveMeetingRecordingsToolPart(LMWebPartDirector director_)
		{
			this.Title = "My Live Meeting Recordings";
			_director = director_;
		}

		/// <summary>
		/// Save the properties this toolpart holds and send to the LMWebPartDirector object.
		/// </summary>
		public override void ApplyChanges()
		{
			// Page.IsValid includes the server-side WSDL check in vldPortalUrl_ServerValidate, so
			// a portal URL that fails that check blocks all of these writes, not just the URL.
			if (Page.IsValid)
			{
				_director.PortalUrl = txtPortalUrl.Text;
				_director.ConferenceCenter = txtConferenceCenter.Text;
				// Both int.Parse calls depend on the controls: ddlPageSize offers only 5, 10 and
				// 30, and vldQueryDaysRange has already limited txtQueryDays to an integer from 1
				// to 99.
				_director.PageSize = int.Parse(ddlPageSize.SelectedValue);
				_director.QueryDays = int.Parse(txtQueryDays.Text);
				_director.EnableCaching = chkEnableCaching.Checked;
				_director.JoinEntryAs = rblJoinEntryAs.SelectedValue;
				
				// An empty selection occurs when the list was left disabled and unbound; the
				// stored calendar is then kept. SelectEventCalendar also renames and adds fields
				// on the chosen list and saves storage.
				if (ddlEventCalendars.SelectedValue != string.Empty)
				{
					_director.SelectEventCalendar(new Guid(ddlEventCalendars.SelectedValue));
				}
			}
		}

		/// <summary>
		/// Sync changes server-side between the BelbeTec and this toolpart, not implemented.
		/// </summary>
		public override void SyncChanges()
		{
		}

		/// <summary>
		/// Cancel any changes the user made in UI, not implemented.
		/// </summary>
		public override void CancelChanges()
		{
		}

		/// <summary>
		/// Initialize the controls to be put into this toolpart.
		/// </summary>
		protected override void CreateChildControls()
		{
			txtPortalUrl = new TextBox();
			txtPortalUrl.ID = "txtPortalUrl";
			// The PortalUrl getter falls back to a registry value when storage holds an empty
			// string, so the box may show a machine-wide default rather than a saved value.
			txtPortalUrl.Text = _director.PortalUrl;
			txtPortalUrl.Width = Unit.Percentage(100);
			// Portal URL, conference center, calendar and caching are editable only by an
			// administrator viewing shared storage.
			txtPortalUrl.Enabled = _director.AllowConfigureSharedProperties;
			this.Controls.Add(txtPortalUrl);

			txtConferenceCenter = new TextBox();
			txtConferenceCenter.ID = "txtConferenceCenter";
			txtConferenceCenter.Text = _director.ConferenceCenter;
			txtConferenceCenter.Enabled = _director.AllowConfigureSharedProperties;
			this.Controls.Add(txtConferenceCenter);

			ddlEventCalendars = new DropDownList();
			ddlEventCalendars.ID = "ddlEventCalendars";

			// With no calendar chosen yet, the list is left empty and disabled, so ApplyChanges
			// sees an empty SelectedValue and skips calendar selection.
			if (_director.EventCalendarId == string.Empty || _director.EventCalendarId == Guid.Empty.ToString())
			{
				ddlEventCalendars.Width = Unit.Pixel(100);
				ddlEventCalendars.Enabled = false;
			}
			else
			{
				// The Hashtable binds as DictionaryEntry items: Key, the calendar Guid, becomes
				// the item value and Value, the title, becomes the text, so item values match the
				// Guid.ToString() form stored in EventCalendarId.
				ddlEventCalendars.DataSource = _director.GetEventCalendars();
				ddlEventCalendars.DataTextField = "Value";
				ddlEventCalendars.DataValueField = "Key";
				ddlEventCalendars.DataBind();
				
				// Selecting only when the stored id is present keeps a calendar that no longer
				// exists in the farm from being assigned as SelectedValue.
				if (ddlEventCalendars.Items.FindByValue(_director.EventCalendarId) != null)
				{
					ddlEventCalendars.SelectedValue = _director.EventCalendarId;
				}
				
				ddlEventCalendars.Enabled = _director.AllowConfigureSharedProperties;
			}

			this.Controls.Add(ddlEventCalendars);

			ddlPageSize = new DropDownList();
			ddlPageSize.Items.Add(new ListItem("5", "5"));
			ddlPageSize.Items.Add(new ListItem("10", "10"));
			ddlPageSize.Items.Add(new ListItem("30", "30"));
			// The stored page size is expected to be one of the three values just added.
			ddlPageSize.SelectedValue = _director.PageSize.ToString();
			this.Controls.Add(ddlPageSize);

			txtQueryDays = new TextBox();
			txtQueryDays.ID = "txtQueryDays";
			txtQueryDays.Text = _director.QueryDays.ToString();
			// Two characters match the 1 to 99 range checked by vldQueryDaysRange.
			txtQueryDays.MaxLength = 2;
			txtQueryDays.Width = Unit.Pixel(50);
			this.Controls.Add(txtQueryDays);

			rblJoinEntryAs = new RadioButtonList();
			rblJoinEntryAs.ID = "rblJoinEntryAs";
			rblJoinEntryAs.Items.Add(new ListItem(Resources.Instance.GetString("JoinEntryAs_DisplayName"), "Display Name"));
			rblJoinEntryAs.Items.Add(new ListItem(Resources.Instance.GetString("JoinEntryAs_UserId"), "User Id"));
			// The item values "Display Name" and "User Id" are the exact strings FillPresenterLink
			// compares JoinEntryAs with; any other value leaves the user part of a presenter link
			// empty.
			rblJoinEntryAs.SelectedValue = _director.JoinEntryAs;
			this.Controls.Add(rblJoinEntryAs);

			chkEnableCaching = new CheckBox();
			chkEnableCaching.ID = "chkEnableCaching";
			chkEnableCaching.Text = Resources.Instance.GetString("LMRTP_EnableCaching");
			chkEnableCaching.Font.Bold = true;
			chkEnableCaching.Checked = _director.EnableCaching;
			chkEnableCaching.Enabled = _director.AllowConfigureSharedProperties;
			this.Controls.Add(chkEnableCaching);

			vldQueryDaysRequired = new RequiredFieldValidator();
			vldQueryDaysRequired.ID = "vldQueryDaysRequired";
			vldQueryDaysRequired.ControlToValidate = "txtQueryDays";
			vldQueryDaysRequired.EnableClientScript = true;
			vldQueryDaysRequired.Display = ValidatorDisplay.None;
			vldQueryDaysRequired.ErrorMessage = Resources.Instance.GetString("LMRTP_QueryDaysRequired");
			this.Controls.Add(vldQueryDaysRequired);

			vldQueryDaysRange = new RangeValidator();
			vldQueryDaysRange.ID = "vldQueryDaysRange";
			vldQueryDaysRange.ControlToValidate = "txtQueryDays";
			// Type Integer makes non-numeric text fail as well, so "0", "100" and "abc" are all
			// rejected before ApplyChanges parses the text.
			vldQueryDaysRange.MinimumValue = "1";
			vldQueryDaysRange.MaximumValue = "99";
			vldQueryDaysRange.Type = ValidationDataType.Integer;
			vldQueryDaysRange.EnableClientScript = true;
			vldQueryDaysRange.ErrorMessage = Resources.Instance.GetString("LMRTP_QueryDaysRange");
			vldQueryDaysRange.Display = ValidatorDisplay.None;
			this.Controls.Add(vldQueryDaysRange);

			vldPortalUrlRequired = new RequiredFieldValidator();
			vldPortalUrlRequired.ID = "vldPortalUrlRequired";
			vldPortalUrlRequired.ControlToValidate = "txtPortalUrl";
			vldPortalUrlRequired.EnableClientScript = true;
			vldPortalUrlRequired.Display = ValidatorDisplay.None;
			vldPortalUrlRequired.ErrorMessage = Resources.Instance.GetString("LMRTP_PortalUrlRequired");
			this.Controls.Add(vldPortalUrlRequired);

			// No client script is involved; this check runs only on the server during page
			// validation, through vldPortalUrl_ServerValidate.
			vldPortalUrl = new CustomValidator();
			vldPortalUrl.ControlToValidate = "txtPortalUrl";
			vldPortalUrl.Display = ValidatorDisplay.None;
			vldPortalUrl.ErrorMessage = Resources.Instance.GetString("LMRTP_PortalUrlInvalid");
			vldPortalUrl.ServerValidate += new ServerValidateEventHandler(vldPortalUrl_ServerValidate);
			this.Controls.Add(vldPortalUrl);

			vldSummary = new ValidationSummary();
			vldSummary.ID = "vldSummary";
			vldSummary.DisplayMode = ValidationSummaryDisplayMode.BulletList;
			vldSummary.HeaderText = Resources.Instance.GetString("LMRTP_ValidationSummaryHeader");
			this.Controls.Add(vldSummary);

		}

		/// <summary>
		/// Render HTML to HtmlTextWriter of the controls contained in this toolpart.
		/// </summary>
		/// <param name="output">HtmlTextWriter of the toolpane with this toolpart.</param>
		protected override void RenderToolPart(HtmlTextWriter output)
		{
			// Makes sure the fields are created even if rendering happens before
			// CreateChildControls has been called.
			EnsureChildControls();

			output.Write("<table width=\"100%\" cellspacing=\"0\" cellpadding=\"10\">");
			output.Write("<tr>");
			output.Write("<td>");

			vldPortalUrlRequired.RenderControl(output);
			vldPortalUrl.RenderControl(output);
			vldQueryDaysRequired.RenderControl(output);
			vldQueryDaysRange.RenderControl(output);
			vldSummary.RenderControl(output);

			output.Write("</td>");

			output.Write("<tr>");
			output.Write("<td>");
			output.Write(string.Format("<span><b>{0}</b></span><br>", Resources.Instance.GetString("LMRTP_PortalUrl")));
			txtPortalUrl.RenderControl(output);
			output.Write(string.Format("<br><span>{0}</span>", Resources.Instance.GetString("LMRTP_PortalUrlDesc")));
			output.Write("</td>");
			output.Write("</tr>");

			output.Write("<tr>");
			output.Write("<td>");
			output.Write(string.Format("<span><b>{0}</b></span><br>", Resources.Instance.GetString("LMRTP_ConferenceCenter")));
			txtConferenceCenter.RenderControl(output);
			output.Write("</td>");
			output.Write("</tr>");

			output.Write("<tr>");
			output.Write("<td>");
			output.Write(string.Format("<span><b>{0}</b></span><br>", Resources.Instance.GetString("LMRTP_EventCalendar")));
			ddlEventCalendars.RenderControl(output);
			output.Write("</td>");
			output.Write("</tr>");

			output.Write("<tr>");
			output.Write("<td>");
			output.Write(string.Format("<span><b>{0}</b></span><br>", Resources.Instance.GetString("LMRTP_PageSize")));
			ddlPageSize.RenderControl(output);
			output.Write("</td>");
			output.Write("</tr>");

			output.Write("<tr>");
			output.Write("<td>");
			output.Write(string.Format("<span><b>{0}</b></span><br>", Resources.Instance.GetString("LMRTP_QueryDays")));
			txtQueryDays.RenderControl(output);
			output.Write(string.Format("<br><span>{0}</span>", Resources.Instance.GetString("LMRTP_QueryDaysDesc")));
			output.Write("</td>");
			output.Write("</tr>");

			output.Write("<tr>");
			output.Write("<td>");
			output.Write(string.Format("<span><b>{0}</b></span><br>", Resources.Instance.GetString("ULMTP_JoinEntryAs")));
			rblJoinEntryAs.RenderControl(output);
			output.Write("</td>");
			output.Write("</tr>");

			output.Write("<tr>");
			output.Write("<td>");
			chkEnableCaching.RenderControl(output);
			output.Write(string.Format("<br><span>{0}</span>", Resources.Instance.GetString("LMRTP_EnableCachingDesc")));
			output.Write("</td>");
			output.Write("</tr>");

			output.Write("</table>");
		}

		/// <summary>
		/// Checks to see if the portal url entered is valid by trying to get wsdl of the portal Url. Self-signed certificates are accepted only for a portal on the local host.
		/// </summary>
		/// <param name="url_">Url of the portal.</param>
		/// <returns>True if we can get wsdl from this portal Url.</returns>
		private bool ValidatePortalUrl(string url_)
		{
			// Stays true; the false results are returned directly from inside the try block.
			bool rv = true;
			HttpWebResponse response = null;
			StreamReader sr = null;
			try
			{
				HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create(url_ + "?WSDL" );
				// Sends the credentials of whatever identity vldPortalUrl_ServerValidate has put
				// in place.
				request.Credentials = CredentialCache.DefaultCredentials;	
				ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
				request.Method = "GET";
				response = (HttpWebResponse) request.GetResponse();
				Encoding enc = System.Text.Encoding.GetEncoding(1252);
				sr = new StreamReader(response.GetResponseStream(), enc);
				XmlDocument doc = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the response are not
				// fetched while parsing.
				doc.XmlResolver = null;
				doc.LoadXml(sr.ReadToEnd());
				// Only a document whose root element is in the WSDL 1.1 namespace counts as valid;
				// an HTML page or other XML returned by the URL fails here.
				if (doc.DocumentElement.NamespaceURI != @"http://schemas.xmlsoap.org/wsdl/")
				{
					return false;
				}
			}
			catch (Exception)
			{
				// Any failure, such as a malformed URI, a network or HTTP error status, or text
				// that is not XML, makes the URL invalid instead of raising an error.
				return false;
			}
			finally
			{
				// Runs on the early returns too, so the response and reader are closed on every
				// path.
				if (response != null)response.Close();
				if (sr != null)sr.Close();
			}

			return rv;
		}

		/// <summary>
		/// Accepts valid server certificates, and any certificate of a server on the local host.
		/// </summary>
		private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// A certificate with no policy errors is accepted for any host.
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			// Otherwise the certificate is accepted only when the sender is an HttpWebRequest
			// whose URI is a loopback address; any other sender is rejected.
			HttpWebRequest request = sender as HttpWebRequest;
			return request != null && request.RequestUri.IsLoopback;
		}

		/// <summary>
		/// Handles the event of validating portal url.
		/// </summary>
		/// <param name="source">The source of the event.</param>
		/// <param name="args">The event data.</param>
		private void vldPortalUrl_ServerValidate(object source, ServerValidateEventArgs args)
		{
			if (txtPortalUrl.Text.StartsWith("https://localhost"))
			{
				args.IsValid = this.ValidatePortalUrl(txtPortalUrl.Text);

			}
			else
			{
				// Kept so the finally block can return the thread to this identity.
				WindowsIdentity origIdentity = WindowsIdentity.GetCurrent();
				try
				{
					// After Business.Utility.RevertToSelfW, the identity then current is
					// impersonated and read back to decide whether the check may run.
					Business.Utility.RevertToSelfW();
					WindowsIdentity.GetCurrent().Impersonate();
					WindowsIdentity impersonationIdentity = WindowsIdentity.GetCurrent();

					// A name starting with the machine name or "NT AUTHORITY", such as a local
					// account, marks the URL invalid without any request; a name like
					// DOMAIN\svcaccount lets the WSDL check run.
					if (!impersonationIdentity.Name.StartsWith(System.Environment.MachineName) && !impersonationIdentity.Name.StartsWith("NT AUTHORITY"))
					{
						args.IsValid = this.ValidatePortalUrl(txtPortalUrl.Text);
					}
					else
					{
						args.IsValid = false;
					}
				}
				finally
				{
					// Restores the caller's identity whether the check succeeded, failed or threw.
					origIdentity.Impersonate();
				}
			}
		}
	}
}
