/*
 * Lets a user choose how a Live Meeting web part publishes events: to an existing events calendar
 * picked from a drop-down, to a new calendar created under a typed title, or not at all.
 * CreateChildControls builds the radio group, list, text box, validator and button from the
 * director's calendar list and its current EventCalendarId, and client-side onclick scripts enable
 * or disable the list and text box to match the chosen option. On postback the custom validator
 * checks the new title first. btnOk_Click then passes the choice to the director and either raises
 * EventCalendarConfigured or records a permission error, which Render shows in place of the form.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using BelbeTec.Business;

namespace BelbeTec
{
	/// <summary>
	/// Shows a control in the Live Meeting web part in order to configure the publishing mechanism.
	/// </summary>
	public class ConfigurePublishingCtrl : WebControl , INamingContainer
	{
		const string SelectOptionJavaScript = @"<script language='javascript'>
													function openAddinSelect(url){
		                                                var select = document.getElementById('ddlAddinsList');
														var newsrc = select.options[select.selectedIndex].value;
		                                                document.location.href = newsrc;
													}
												</script>";

		protected CustomValidator vldNewEventCalendarTitle = null;
		protected RequiredFieldValidator vldNewEventCalendarTitleRequired = null;
		protected RadioButton rbExistingEventsCalendar = null;
		protected DropDownList ddlExistingEventCalendars = null;
		protected RadioButton rbCreateEventsCalendar = null;
		protected TextBox txtNewEventCalendarTitle = null;
		protected RadioButton rbDisablePublishing = null;
		protected Button btnOk = null;
		
		/// <summary>
		/// Supplies the calendar list, the current calendar id, the resource path and the select
		/// and create operations. It is set once by the constructor and used by every method.
		/// </summary>
		private LMWebPartDirector _director = null;

		/// <summary>
		/// Raised by btnOk_Click only after the director accepted the choice without a permission
		/// exception.
		/// </summary>
		public event EventHandler EventCalendarConfigured;

		/// <summary>
		/// Set in btnOk_Click when the director throws a permission exception, so that Render shows
		/// PermissionDeniedCtrl with _unauthorizedAccessMessage instead of the form. Neither field
		/// is kept in view state, so the next request starts with the form again.
		/// </summary>
		private bool _unauthorizedAccess = false;
		private string _unauthorizedAccessMessage = string.Empty;

		public ConfigurePublishingCtrl(LMWebPartDirector director_)
		{
			_director = director_;
		}

		/// <summary>
		/// Create controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			// The list and the text box are created before the radio buttons because the buttons'
			// onclick scripts embed their UniqueIDs.
			ddlExistingEventCalendars = new DropDownList();
			ddlExistingEventCalendars.ID = "ddlExistingEventCalendars";
			// With view state off, the items are rebound from the director each time the child
			// controls are created.
			ddlExistingEventCalendars.EnableViewState = false;
			// GetEventCalendars returns a Hashtable, and binding enumerates its DictionaryEntry
			// items. Each option therefore shows an entry's Value as text and carries its Key as
			// value, in hash order rather than sorted. btnOk_Click later parses the selected value
			// as a Guid.
			ddlExistingEventCalendars.DataSource = _director.GetEventCalendars();
			ddlExistingEventCalendars.DataTextField = "Value";
			ddlExistingEventCalendars.DataValueField = "Key";
			ddlExistingEventCalendars.DataBind();
			Controls.Add(ddlExistingEventCalendars);

			txtNewEventCalendarTitle = new TextBox();
			txtNewEventCalendarTitle.ID = "txtNewEventCalendarTitle";
			txtNewEventCalendarTitle.EnableViewState = false;
			// Starts disabled; only the create option's onclick script enables it in the browser.
			txtNewEventCalendarTitle.Enabled = false;
			Controls.Add(txtNewEventCalendarTitle);
			
			rbCreateEventsCalendar = new RadioButton();
			rbCreateEventsCalendar.ID = "rbCreateEventsCalendar";
			rbCreateEventsCalendar.EnableViewState = false;
			rbCreateEventsCalendar.Text = Resources.Instance.GetString( "CPC_CreateEventsCalendar");
			rbCreateEventsCalendar.Style.Add("font-weight", "bold");
			rbCreateEventsCalendar.GroupName = "publishConfigGroup";
			// document.all finds elements by their name attribute, which ASP.NET sets to UniqueID.
			// This option disables the list and enables the title box, while the other two options
			// write the opposite state or disable both.
			rbCreateEventsCalendar.Attributes.Add("onclick", @"javascript:document.all('" + ddlExistingEventCalendars.UniqueID + @"').disabled = true;document.all('" + txtNewEventCalendarTitle.UniqueID + @"').disabled = false;");
			Controls.Add(rbCreateEventsCalendar);

			vldNewEventCalendarTitle = new CustomValidator();
			vldNewEventCalendarTitle.ID = "vldNewEventCalendarTitle";
			vldNewEventCalendarTitle.EnableViewState = false;
			// With no ControlToValidate, the CustomValidator raises ServerValidate on every
			// validation, even when the box is empty. This lets CalendarTitle_ServerValidate apply
			// its own empty-title check.
			vldNewEventCalendarTitle.ControlToValidate = "";
			vldNewEventCalendarTitle.Display = ValidatorDisplay.Dynamic;
			vldNewEventCalendarTitle.ServerValidate += new ServerValidateEventHandler(CalendarTitle_ServerValidate);
			Controls.Add(vldNewEventCalendarTitle);

			rbExistingEventsCalendar = new RadioButton();
			rbExistingEventsCalendar.ID = "rbExistingEventsCalendar";
			rbExistingEventsCalendar.EnableViewState = false;
			rbExistingEventsCalendar.Text = Resources.Instance.GetString("CPC_ExistingEventsCalendar");
			rbExistingEventsCalendar.Style.Add("font-weight", "bold");
			rbExistingEventsCalendar.GroupName = "publishConfigGroup";
			rbExistingEventsCalendar.Attributes.Add("onclick", @"javascript:document.all('" + ddlExistingEventCalendars.UniqueID + @"').disabled = false;document.all('" + txtNewEventCalendarTitle.UniqueID + @"').disabled = true;");
			// With no calendars to pick from, the existing-calendar option cannot be chosen.
			if (ddlExistingEventCalendars.Items.Count == 0)
				rbExistingEventsCalendar.Enabled = false;
			Controls.Add(rbExistingEventsCalendar);

			rbDisablePublishing = new RadioButton();
			rbDisablePublishing.ID = "rbDisablePublishing";
			rbDisablePublishing.EnableViewState = false;
			rbDisablePublishing.Text = Resources.Instance.GetString("CPC_DisablePublishing");
			rbDisablePublishing.Style.Add("font-weight", "bold");
			rbDisablePublishing.GroupName = "publishConfigGroup";
			rbDisablePublishing.Attributes.Add("onclick", @"javascript:document.all('" + ddlExistingEventCalendars.UniqueID + @"').disabled = true;document.all('" + txtNewEventCalendarTitle.UniqueID + @"').disabled = true;");
			Controls.Add(rbDisablePublishing);

			// Publishing counts as disabled when the stored id is empty, is the empty Guid, or
			// names a calendar the director cannot find. The short-circuit order keeps new Guid
			// from being called on an empty string, which would throw.
			if ((_director.EventCalendarId == string.Empty) || (_director.EventCalendarId == Guid.Empty.ToString()) || !(_director.EventCalendarExists(new Guid(_director.EventCalendarId))))
			{
				rbDisablePublishing.Checked = true;
				ddlExistingEventCalendars.Enabled = false;
			}
			else
			{
				rbExistingEventsCalendar.Checked = true;
				// If the stored id is not among the bound keys, the list keeps its default first
				// item selected.
				if (ddlExistingEventCalendars.Items.FindByValue(_director.EventCalendarId) != null)
				{
					ddlExistingEventCalendars.SelectedValue = _director.EventCalendarId;
				}
			}

			btnOk = new Button();
			btnOk.ID = "btnOk";
			btnOk.EnableViewState = false;
			btnOk.Text = Resources.Instance.GetString("CPC_OK");
			btnOk.CssClass = "small-button-blue";
			btnOk.Click += new EventHandler(btnOk_Click);
			Controls.Add(btnOk);
		}

		/// <summary>
		/// Render HTML.
		/// </summary>
		/// <param name="writer">Information being printed on screen.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// _unauthorizedAccess is set only by btnOk_Click, which runs during postback event
			// handling before Render, so a permission failure is shown in the same response.
			if (!_unauthorizedAccess)
			{
				//Use the same css as the Live Meeting win1 menu.
				writer.Write(string.Format(@"<link rel='stylesheet' type='text/css' href='{0}/live-meeting-win1.css'>", _director.ResourcePath));
				writer.Write(string.Format(@"<link rel='stylesheet' type='text/css' href='{0}/rapidStyle.css'>", _director.ResourcePath));
				writer.Write("<span style='height:3px;'>&nbsp;</span>");
				writer.Write(@"<table width=""100%"" class=""rapidBody"" cellpadding=""0"" cellspacing=""0"" border=""0"">");

				// Rows follow the display order: the existing-calendar option with its list, the
				// create option with its title box and validator, the disable option, then the OK
				// button.
				writer.Write(string.Format(@"<tr><td><p style=""margin-top: 10px"">{0}</p>", Resources.Instance.GetString("CPC_Info1")));
				writer.Write(string.Format(@"<p>{0}</p></td></tr>", Resources.Instance.GetString("CPC_Info2")));
				writer.Write("<tr><td>");
				rbExistingEventsCalendar.RenderControl(writer);
				writer.Write("</td></tr>");
				writer.Write(string.Format(@"<tr><td><span>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{0}&nbsp;</span>", Resources.Instance.GetString("CPC_ChooseOne")));
				ddlExistingEventCalendars.RenderControl(writer);
				writer.Write(string.Format(@"</tr></td><tr><td><span style=""color:#999999"">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{0}</span></td></tr>",Resources.Instance.GetString("CPC_FieldMods")));

				writer.Write("<tr><td>");
				rbCreateEventsCalendar.RenderControl(writer);
				writer.Write(string.Format(@"</tr></td><tr><td><span>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{0}&nbsp;</span>", Resources.Instance.GetString("CPC_EnterTitle")));
				txtNewEventCalendarTitle.RenderControl(writer);
				vldNewEventCalendarTitle.RenderControl(writer);
				writer.Write(@"</td></tr>");
				writer.Write("<tr><td>");
				rbDisablePublishing.RenderControl(writer);
				writer.Write("</td></tr><tr><td align=\"center\">");
				btnOk.RenderControl(writer);
				writer.Write("</td></tr></table>");
			}
			else
			{
				//Show permission denied
				PermissionDeniedCtrl ctrl = new PermissionDeniedCtrl(_director, _unauthorizedAccessMessage);
				ctrl.RenderControl(writer);
			}
		}
		/// <summary>
		/// Called when the Ok button is pushed.
		/// </summary>
		/// <param name="sender">Object sending the event.</param>
		/// <param name="e">Parameters of the event.</param>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// The button causes validation by default, so CalendarTitle_ServerValidate has already
			// run. An invalid title stops here, and the page redisplays with the validator
			// message.
			if (Page.IsValid)
			{
				if (rbExistingEventsCalendar.Checked)
				{
					try
					{
						// Parsing the selected Key as a Guid relies on the list holding calendar
						// ids as its keys.
						_director.SelectEventCalendar(new Guid(ddlExistingEventCalendars.SelectedValue));
					}
					catch (UnauthorizedAccessException)
					{
						// Each kind of permission exception selects a different resource message,
						// and the flag also suppresses EventCalendarConfigured below.
						_unauthorizedAccess = true;
						_unauthorizedAccessMessage = Resources.Instance.GetString("CPC_PermError2");
					}
					catch (WebPartPageUserException)
					{
						_unauthorizedAccess = true;
						_unauthorizedAccessMessage = Resources.Instance.GetString("CPC_PermError1");
					}
				}
				else if (rbCreateEventsCalendar.Checked)
				{
					try
					{
						// The validator has already checked that this title is non-empty and does
						// not equal an existing calendar name.
						_director.CreateEventCalendar(txtNewEventCalendarTitle.Text);
					}
					catch (UnauthorizedAccessException)
					{
						_unauthorizedAccess = true;
						_unauthorizedAccessMessage = Resources.Instance.GetString("CPC_PermError3");
					}
					catch (WebPartPageUserException)
					{
						_unauthorizedAccess = true;
						_unauthorizedAccessMessage = Resources.Instance.GetString("CPC_PermError1");
					}
				}
				else
				{
					try
					{
						// Disabling publishing is stored as the empty Guid, which
						// CreateChildControls reads back as the disabled state. This branch
						// handles only WebPartPageUserException; other exceptions pass to the
						// caller.
						_director.SelectEventCalendar(Guid.Empty);
					}
					catch (WebPartPageUserException)
					{
						_unauthorizedAccess = true;
						_unauthorizedAccessMessage = Resources.Instance.GetString("CPC_PermError1");
					}
				}
				//Fire event if no exception was raised.
				if ((EventCalendarConfigured != null) && !_unauthorizedAccess)
					EventCalendarConfigured(this, new EventArgs());
			}
		}

		/// <summary>
		/// Called when a new event calendar title is supplied in the textbox. Validates that
		/// the calendar does not exists.
		/// </summary>
		/// <param name="source">Object sending the event.</param>
		/// <param name="args">Parameters of the event.</param>
		private void CalendarTitle_ServerValidate(object source, ServerValidateEventArgs args)
		{
			// Titles are checked only when the create option is chosen; otherwise args.IsValid
			// stays at its default of true.
			if (rbCreateEventsCalendar.Checked)
			{
				if (txtNewEventCalendarTitle.Text.Length == 0)
				{
					vldNewEventCalendarTitle.ErrorMessage = Resources.Instance.GetString("CPC_TitleRequired");
					args.IsValid = false;
				}
				
				// Both checks run, so a title that fails both ends with the "exists" message.
				// ContainsValue uses string equality, which is case-sensitive, so "Events" and
				// "events" count as different titles.
				Hashtable calendars = _director.GetEventCalendars();
				if (calendars.ContainsValue(txtNewEventCalendarTitle.Text))
				{
					vldNewEventCalendarTitle.ErrorMessage = Resources.Instance.GetString("CPC_TitleExists");
					args.IsValid = false;
				}
			}
		}
	}
}
