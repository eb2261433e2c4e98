/*
 * Hosts the upcoming Live Meeting list as a SharePoint web part, showing one of several child
 * panels based on the user's status and the meeting data. OnInit initializes the director, loads
 * meetings for a successful user, then forces CreateChildControls. All of this runs inside a try,
 * so any failure is handed to the director. CreateChildControls builds every panel hidden and
 * makes at most one visible. RenderWebPart then draws that container, or an error control if the
 * director holds an exception.
 */
using System;

using System.Data;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Xml;
using System.Xml.Serialization;

using System.Security.Principal; 
using System.Text;
using System.Xml.Xsl;

using BelbeTec.Business;
using BelbeTec.Business.LiveMeeting;

namespace BelbeTec
{
	[System.Xml.Serialization.XmlRootAttribute(Namespace="BelbeTec"), ToolboxData("<{0}:UpcomingLiveMeetings runat=server></{0}:UpcomingLiveMeetings>"), DefaultProperty("Text")] 
	public class UpcomingLiveMeetings : WebPart, ILMWebPart
	{
		// data controls
		private LMWebPartDirector _director = null;
		/// <summary>
		/// Shared-storage settings hold one value for every user of the page; PageSize, QueryDays
		/// and JoinEntryAs below use personal storage and can differ per user.
		/// </summary>
		private string _portalUrl = string.Empty;
		private string _conferenceCenter = string.Empty;
		private string _eventCalendarId = string.Empty;

		// rendering controls
		private int _pageSize = 5;				// default page rows
		private int _queryDays = 30;			// default query days
		private string _joinEntryAs = "Display Name";			// default join entry as
		private bool _enableCaching = true;		// default to true

		// context menu items
		private Microsoft.SharePoint.WebPartPages.MenuItem miConfigurePublishing = null;

		// primary UI panel
		protected System.Web.UI.WebControls.PlaceHolder ctlContent = new PlaceHolder();

		// child controls
		protected ErrorCtrl ctlError = null;
		protected NoAccountNotEntitledCtrl ctlNoAccountNotEntitled = null;
		protected ConfigurePublishingCtrl ctlConfigurePublishing = null;
		protected UpcomingLiveMeetingsCtrl ctlUpcomingLiveMeetings = null;
		protected NoMeetingsCtrl ctlNoMeetings = null;

		public UpcomingLiveMeetings()
		{
			_director = new LMWebPartDirector(this);
		}

		#region Properties

		[
		Browsable(false),
		DefaultValue(""),
		WebPartStorage(Storage.Shared)
		]
		public string PortalUrl
		{
			get
			{
				return _portalUrl;
			}
			set
			{
				_portalUrl = value;
			}
		}

		[
		Browsable(false),
		DefaultValue(""),
		WebPartStorage(Storage.Shared)
		]
		public string ConferenceCenter
		{
			get
			{
				return _conferenceCenter;
			}
			set
			{
				_conferenceCenter = value;
			}
		}

		[
		Browsable(false),
		DefaultValue(""),
		WebPartStorage(Storage.Shared)
		]
		public string EventCalendarId
		{
			get
			{
				return _eventCalendarId;
			}
			set
			{
				_eventCalendarId = value;
			}
		}

		[
		Browsable(false),
		DefaultValue(5),
		WebPartStorage(Storage.Personal)
		]
		public int PageSize
		{
			get
			{
				return _pageSize;
			}
			set
			{
				_pageSize = value;
			}
		}

		[
		Browsable(false),
		DefaultValue(30),
		WebPartStorage(Storage.Personal)
		]
		public int QueryDays
		{
			get
			{
				return _queryDays;
			}
			set
			{
				_queryDays = value;
			}
		}

		[
		Browsable(false),
		DefaultValue("Display Name"),
		WebPartStorage(Storage.Personal)
		]
		public string JoinEntryAs
		{
			get
			{
				return _joinEntryAs;
			}
			set
			{
				_joinEntryAs = value;
			}
		}

		[
		Browsable(false),
		DefaultValue(true),
		WebPartStorage(Storage.Shared)
		]
		public bool EnableCaching
		{
			get
			{
				return _enableCaching;
			}
			set
			{
				_enableCaching = value;
			}
		}

		public string ResourcePath
		{
			get
			{
				return ClassResourcePath;
			}
		}		

		#endregion

		/// <summary>
		/// Setting SaveProperties asks SharePoint to persist the part's property values at the end
		/// of the request.
		/// </summary>
		public void Save()
		{
			SaveProperties = true;
		}

		/// <summary>
		/// Writes only non-null items and only while EnableCaching is on; entries expire after ten
		/// minutes (0 days, 0 hours, 10 minutes).
		/// </summary>
		public void InsertCacheItem(string key_, object item_, Storage storage_)
		{
			if (item_ != null && this.EnableCaching)
			{
				PartCacheWrite(storage_, key_, item_, new TimeSpan(0, 0, 10, 0, 0));
			}
		}

		/// <summary>
		/// Returns null both when caching is off and when the key is absent, so callers see a
		/// disabled cache as a miss.
		/// </summary>
		public object RetrieveCacheItem(string key_, Storage storage_)
		{
			if (this.EnableCaching)
			{
				return PartCacheRead(storage_, key_);
			}

			return null;
		}

		public Storage CurrentStorageView
		{
			get
			{
				return EffectiveStorage;
			}
		}
			
		/// <summary>
		/// Array order sets the tool pane order: the custom UpcomingLiveMeetingsToolPart first,
		/// then the standard WebPartToolPart, then the custom property part.
		/// </summary>
		public override ToolPart[] GetToolParts()
		{		
			ToolPart[] toolparts = new ToolPart[3];
			UpcomingLiveMeetingsToolPart custom = new UpcomingLiveMeetingsToolPart(_director);
			
			WebPartToolPart wptp = new WebPartToolPart();
			CustomPropertyToolPart customtp = new CustomPropertyToolPart();

			toolparts[0] = custom;
			toolparts[1] = wptp;
			toolparts[2] = customtp;

			return toolparts;
		}

        // insert webpart menu item
        public override void CreateWebPartMenu()
        {
            base.CreateWebPartMenu();

            // miConfigurePublishing stays null when CreateChildControls returned early on an
            // error, and then no item is added.
            if (miConfigurePublishing != null)
            {
                // Insert at index 6 is valid when the count is exactly 6, placing the item last;
                // with 8 items it becomes the seventh, and with 4 it is appended as the fifth.
                if (WebPartMenu.MenuItems.Count >= 6)
                {
                    WebPartMenu.MenuItems.Insert(6, miConfigurePublishing);
                }
                else
                {
                    WebPartMenu.MenuItems.Add(miConfigurePublishing);
                }
            }
        }

		protected override void CreateChildControls()
		{
			ctlContent.ID = "ctlContent";

			#region catastrophic error

			// Both error branches clear the director's exception before returning. RenderWebPart
			// therefore draws this specific error panel rather than the generic ErrorCtrl. In
			// these branches no menu item or other panel is created.
			if (_director.CurrentUser.Status == UserStatusEnum.Error)
			{
				// error
				UserErrorCtrl ctlUserError = new UserErrorCtrl(_director);
				ctlUserError.ID = "ctlUserError";
				ctlContent.Controls.Add(ctlUserError);

				_director.ClearException();
				Controls.Add(ctlContent);
				return;
			}

			if (_director.DataStatus == DataStatusEnum.Error)
			{
				DataErrorCtrl ctlDataError = new DataErrorCtrl(_director);
				ctlDataError.ID = "ctlDataError";
				ctlContent.Controls.Add(ctlDataError);

				_director.ClearException();
				Controls.Add(ctlContent);
				return;
			}

			#endregion

			#region special context menu item
			
			// The item calls ConfigurePublishingClick; CreateWebPartMenu adds it only once this
			// object exists.
			miConfigurePublishing = new Microsoft.SharePoint.WebPartPages.MenuItem(Resources.Instance.GetString("ULM_ConfigurePublishing"), 
				"ULM_PublishConfig", 
				new EventHandler(ConfigurePublishingClick));

			// disabled unless the user may configure shared properties
			miConfigurePublishing.Enabled = false;
			
			#endregion

			#region no account - not entitled control

			ctlNoAccountNotEntitled = new NoAccountNotEntitledCtrl(_director);
			ctlNoAccountNotEntitled.ID = "ctlNoAccountNotEntitled";
			ctlNoAccountNotEntitled.Visible = false;
			ctlContent.Controls.Add(ctlNoAccountNotEntitled);

			#endregion

			#region configure publishing control

			ctlConfigurePublishing = new ConfigurePublishingCtrl(_director);
			ctlConfigurePublishing.ID = "ctlConfigurePublishing";
			ctlConfigurePublishing.Visible = false;
			// The publishing control raises EventCalendarConfigured when it is done, which brings
			// the meeting panels back.
			ctlConfigurePublishing.EventCalendarConfigured += new EventHandler(EventCalendarConfigured);
			ctlContent.Controls.Add(ctlConfigurePublishing);

			#endregion

			#region upcoming meetings control
			
			ctlUpcomingLiveMeetings = new UpcomingLiveMeetingsCtrl(_director);
			ctlUpcomingLiveMeetings.ID = "ctlUpcomingLiveMeetings";
			ctlUpcomingLiveMeetings.Visible = false;
			ctlContent.Controls.Add(ctlUpcomingLiveMeetings);

			#endregion
			
			#region no meetings scheduled

			ctlNoMeetings = new NoMeetingsCtrl(_director, Resources.Instance.GetString("NMC_MeetingsBody"));
			ctlNoMeetings.ID = "ctlNoMeetings";
			ctlNoMeetings.Visible = false;
			ctlContent.Controls.Add(ctlNoMeetings);
			
			#endregion
			
			// The checks run in this order, so account status wins over data status and NoData
			// wins over Success. Both no-account states show the same control, and a status
			// matching none leaves the container empty. The menu item is enabled only in the
			// NoData and Success branches, and only when the director allows shared configuration.
			if (_director.CurrentUser.Status == UserStatusEnum.NoAccountEntitled)
			{
				ctlNoAccountNotEntitled.Visible = true;
			}
			else if (_director.CurrentUser.Status == UserStatusEnum.NoAccountNotEntitled)
			{
				ctlNoAccountNotEntitled.Visible = true;
			}
			else if (_director.DataStatus == DataStatusEnum.NoData)
			{
				ctlNoMeetings.Visible = true;

				if (_director.AllowConfigureSharedProperties)
				{
					miConfigurePublishing.Enabled = true;
				}
			}
			else if (_director.CurrentUser.Status == UserStatusEnum.Success)
			{
				ctlUpcomingLiveMeetings.Visible = true;

				if (_director.AllowConfigureSharedProperties)
				{
					miConfigurePublishing.Enabled = true;
				}
			}

			Controls.Add(ctlContent);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			try
			{
				//
				// Initialize the LMWebPartDirector
				//
				_director.Initialize();

				// always initialize this, in case the license has changed
				_director.InitializePostingUrl();

				// always initialize data, in case a meeting is cancelled while
				// the user is in this webpart view
				if (_director.CurrentUser.Status == UserStatusEnum.Success)
				{
					// Administrator rows are narrowed to start times from now up to the director's
					// QueryDays ahead. With QueryDays 30, a meeting 20 days out stays and one 40
					// days out is filtered away. An empty view marks the data NoData, which
					// CreateChildControls turns into the no-meetings panel. Regular users get no
					// filter here.
					if (_director.CurrentUser.Role == "Administrator")
					{
						// admin users request the meetings by owner
						_director.InitializeData(new ListMeetingsRequest(ListMeetingsRequest.RequestType.Owner));

						if (_director.Data != null)
						{
							// admin sees meetings starting between now and QueryDays from now
							_director.Data.DefaultView.RowFilter = String.Format("[startTime] <= #{0}# AND [startTime] >= #{1}#", Utility.FormatDateTimeUtc(DateTime.Now.AddDays(_director.QueryDays)), Utility.FormatDateTimeUtc(DateTime.Now));

							// if view is empty, then no meetings are scheduled
							if (_director.Data.DefaultView.Count == 0)
							{
								_director.DataStatus = DataStatusEnum.NoData;
							}
						}
					}
					else
					{
						// regular users request the meetings by start time
						_director.InitializeData(new ListMeetingsRequest(ListMeetingsRequest.RequestType.StartTime));
					}

					// Runs for every successful user after the data request, whatever the role.
					_director.InitializeMeetNowLink();
				}
				// else, no data

				//
				// (Re)Create the Child Controls
				//
				EnsureChildControls();
			}
			catch (Exception ex)
			{
				// Exceptions from initialization or child creation are stored on the director
				// rather than thrown; RenderWebPart checks for them.
				_director.NotifyException(ex);
			}
		}

		protected override void RenderWebPart(HtmlTextWriter output)
		{	
			// Without a stored exception, the container renders whichever panel
			// CreateChildControls made visible. Otherwise its panels are cleared and a new
			// ErrorCtrl is rendered in their place.
			if (_director.GetLastException() == null)
			{
				ctlContent.RenderControl(output);
			}
			else
			{		
				// clean up our rendering container...no telling what is not initialized
				ctlContent.Controls.Clear();

				ErrorCtrl ctlError = new ErrorCtrl(_director);
				ctlError.ID = "ctlError";
				ctlError.RenderControl(output);
			}
		}

		/// <summary>
		/// Hides the publishing panel and restores the panel that matches the data status; for the
		/// meeting list, the publishing column follows the director's current EventCalendarId.
		/// </summary>
		private void EventCalendarConfigured(object sender, EventArgs e)
		{
			//
			// Caller has configured publishing
			//  
			ctlConfigurePublishing.Visible = false;

			if (_director.DataStatus == DataStatusEnum.NoData)
			{
				ctlNoMeetings.Visible = true;
			}
			else
			{					
				ctlUpcomingLiveMeetings.Visible = true;

				// toggle publish column
				if (_director.EventCalendarId == new Guid().ToString())
				{
					ctlUpcomingLiveMeetings.HidePublishingColumn();
				}
				else
				{
					ctlUpcomingLiveMeetings.ShowPublishingColumn();
				}
			}
		}

		/// <summary>
		/// Shows only the publishing panel and leaves the no-account panel as it was. It is wired
		/// only to the menu item built in CreateChildControls, so the panels it touches exist
		/// whenever it runs.
		/// </summary>
		private void ConfigurePublishingClick(object sender, EventArgs e)
		{
			// Show the configure publishing control. no need to hook up an event handler

			ctlConfigurePublishing.Visible = true;
			ctlUpcomingLiveMeetings.Visible = false;
			ctlNoMeetings.Visible = false;
		}
	}
}
