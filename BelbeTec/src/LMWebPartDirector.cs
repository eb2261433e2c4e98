using System;
using System.Data;
using System.Collections;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using BelbeTec.Business;
using BelbeTec.Business.LiveMeeting;
using BelbeTec.Business.Exceptions;

namespace BelbeTec
{
	/// <summary>
	/// LMWebPartDirector acts as the business logic tier of all LM web parts.
	/// This class contains direct access to the middle tier and related properties.
	/// </summary>
	public class LMWebPartDirector
	{
		private const string MeetNowUrlFormat = "https://www.livemeeting.com/cc/{0}/meetNow";
		private const string EventCalendarDescriptionText = "Only the Organizer of Live Meetings or Recordings should modify their information in this list. Changes made to items in this events calendar will not change the Live Meetings or Recordings in the Live Meeting Service.";

		private string _portalUrl = null;
		private string _conferenceCenter = null;
		private string _postingUrl = null;
		private DataTable _data = null;
		private LMMeetingDataRow _meetNowRow = null;
		private ILMWebPart _storage = null;
		private ISpsFacade _spsFacade = null;
		private ILMFacade _lmFacade = null;
		private LMUser _currentUser = null;
		private DataStatusEnum _dataStatus = DataStatusEnum.None;
		private Exception _currentException = null;

		/// <summary>
		/// Constructs this object with the specified storage.
		/// </summary>
		/// <param name="storage_">ILMWebPart implementation.</param>
		public LMWebPartDirector(ILMWebPart storage_)
		{
			_storage = storage_;
		}

		/// <summary>
		/// Gets or sets the live meeting portal url.
		/// </summary>
		public string PortalUrl
		{
			get
			{
				// A null field means the value has not been read yet. An empty stored value falls
				// back to the registry. The setter writes only to storage, so this instance keeps
				// returning the earlier value.
				if (_portalUrl == null)
				{
					_portalUrl = _storage.PortalUrl;
					if (_portalUrl == string.Empty)
					{
						_portalUrl = Utility.GetRegistryValue("Software\\Microsoft\\Live Meeting Web Parts", "PortalUrl");
					}
				}

				return _portalUrl;
			}
			set
			{
				_storage.PortalUrl = value;
			}
		}

		/// <summary>
		/// Gets or sets the live meeting conference center.
		/// </summary>
		public string ConferenceCenter
		{
			get
			{
				// Same lazy read and registry fallback as PortalUrl.
				if (_conferenceCenter == null)
				{
					_conferenceCenter = _storage.ConferenceCenter;
					if (_conferenceCenter == string.Empty)
					{
						_conferenceCenter = Utility.GetRegistryValue("Software\\Microsoft\\Live Meeting Web Parts", "ConferenceCenter");
					}
				}

				return _conferenceCenter;
			}
			set
			{
				_storage.ConferenceCenter = value;
			}
		}

		/// <summary>
		/// Gets or sets the live meeting eventcalendar id.
		/// </summary>
		public string EventCalendarId
		{
			get
			{
				return _storage.EventCalendarId;
			}
			set
			{
				_storage.EventCalendarId = value;
			}
		}

		/// <summary>
		/// Gets or sets the query days, which is the maximum number of days to query into future.
		/// </summary>
		public int QueryDays
		{
			get
			{
				return _storage.QueryDays;
			}
			set
			{
				_storage.QueryDays = value;
			}
		}

		/// <summary>
		/// Gets or sets the page size.
		/// </summary>
		public int PageSize
		{
			get
			{
				return _storage.PageSize;
			}
			set
			{
				_storage.PageSize = value;
			}
		}

		/// <summary>
		/// Gets or sets how we will fill in name entry when joining a meeting or recording.
		/// It's either user's display name or user id.
		/// </summary>
		public string JoinEntryAs
		{
			get
			{
				return _storage.JoinEntryAs;
			}
			set
			{
				_storage.JoinEntryAs = value;
			}
		}

		/// <summary>
		/// Gets or sets whether or not to enable cache. PostingUrl will be cached for the duration
		/// of the session; DataTable of the active web part will be cached while switching between
		/// active and all meetings or recordings.
		/// </summary>
		public bool EnableCaching
		{
			get
			{
				return _storage.EnableCaching;
			}
			set
			{
				_storage.EnableCaching = value;
			}
		}

		/// <summary>
		/// Gets the resource path.
		/// </summary>
		public string ResourcePath
		{
			get
			{
				return _storage.ResourcePath;
			}
		}

		/// <summary>
		/// Gets whether we can configure shared properties.
		/// </summary>
		public bool AllowConfigureSharedProperties
		{
			get
			{
				// _spsFacade is assigned in Initialize, so this must not be read before Initialize
				// runs. It is true only for an administrator editing the shared view.
				return _spsFacade.IsAdministrator && _storage.CurrentStorageView == Storage.Shared;
			}
		}

		/// <summary>
		/// Gets or sets the data status.
		/// </summary>
		public DataStatusEnum DataStatus
		{
			get
			{ 
				return _dataStatus; 
			}
			set
			{ 
				_dataStatus = value; 
			}
		}

		/// <summary>
		/// Gets or sets the current user.
		/// </summary>
		public LMUser CurrentUser
		{ 
			get
			{ 
				return _currentUser; 
			}
			set
			{ 
				_currentUser = value; 
			}
		}

		/// <summary>
		/// Gets the home url.
		/// </summary>
		public string HomeUrl
		{
			get
			{
				return _currentUser.Ticket;
			}
		}

		/// <summary>
		/// Gets the schedule meeting url.
		/// </summary>
		public string ScheduleMeetingUrl
		{
			get
			{
				return _currentUser.Ticket;
			}
		}

		/// <summary>
		/// Gets the manage meetings url.
		/// </summary>
		public string ManageMeetingsUrl
		{
			get
			{
				return _currentUser.Ticket;
			}
		}

		/// <summary>
		/// Gets the view recordings url.
		/// </summary>
		public string ViewRecordingsUrl
		{
			get
			{
				return _currentUser.Ticket;
			}
		}

		/// <summary>
		/// Gets the meet now url.
		/// </summary>
		public string MeetNowUrl
		{
			get
			{
				// When no meet-now meeting was found, this falls back to the generic URL built
				// from the conference center.
				if (_meetNowRow == null)
				{
					return string.Format(MeetNowUrlFormat, this.ConferenceCenter);
				}
				else
				{
					return _meetNowRow.PresenterJoinLink + "&recording_agreement=accepted&placewareLicenseCookie=true";
				}
			}
		}

		/// <summary>
		/// Gets the data.
		/// </summary>
		public DataTable Data
		{
			get
			{
				return _data;
			}
		}

		/// <summary>
		/// Initializes the LMUser and LMFacade objects.
		/// </summary>
		public void Initialize()
		{
			_spsFacade = new SpsFacade();
			_lmFacade = new LMFacade(this);

			//get user ticket
			//try to get the ticket from HttpContext first for LMUser obj creation optimization
			//if not exist, create a new LMUser obj
			//store the LMUser obj into HttpContext for later use
			_currentUser = (LMUser) HttpContext.Current.Items["LMWP_CurrentUser"];		

			// One LMUser is shared by all web parts in the same HTTP request. It is stored before
			// GetTicket runs, so after a failure the other parts in that request get the same
			// user, marked Error, with no new ticket attempt.
			if (_currentUser == null)
			{
				_currentUser = new LMUser();
				HttpContext.Current.Items["LMWP_CurrentUser"] = _currentUser;

				try
				{
					_lmFacade.GetTicket(_currentUser);
				}
				catch
				{
					_currentUser.Status = UserStatusEnum.Error;
					throw;
				}
			}
		}

		/// <summary>
		/// Initializes the PostingUrl of the live meeting service, for later use like data query.
		/// </summary>
		public void InitializePostingUrl()
		{
			try
			{
				//always cache this variable for entire session because this is expected to be static within a session
				_postingUrl = (string) _storage.RetrieveCacheItem("LMWP_PostingUrl", Storage.Shared);

				if (_postingUrl == null)
				{
					_postingUrl = _lmFacade.GetPostingURL(this.ConferenceCenter);
					_storage.InsertCacheItem("LMWP_PostingUrl", _postingUrl, Storage.Shared);
				}
			}
			catch
			{
				_dataStatus = DataStatusEnum.Error;
				throw;
			}
		}

		/// <summary>
		/// Initializes the data table.
		/// </summary>
		/// <param name="request_">LiveMeeting.BaseRequest object that contains query information.</param>
		public void InitializeData(BaseRequest request_)
		{
			try
			{
				request_.Ticket = _currentUser.AuthCode;
				request_.UserID = _currentUser.UserId;
				request_.QueryDays = this.QueryDays;
				// The cache key is the hash of the unformatted post data, so identical queries
				// reuse the same cached table.
				_data = (DataTable) _storage.RetrieveCacheItem(request_.PostDataUnformatted.GetHashCode().ToString(), Storage.Personal);

				if (_data == null)
				{
					_lmFacade.SendRequest(request_, _postingUrl);
					_data = request_.Response.Data;

					if (_data == null)
					{
						_dataStatus = DataStatusEnum.NoData;
					}

					_storage.InsertCacheItem(request_.PostDataUnformatted.GetHashCode().ToString(), _data, Storage.Personal);
				}
			}
			catch (LiveMeetingException ex)
			{
				// An AttributeList fault is treated as no data. Other Live Meeting faults are
				// rethrown without setting Error, because the general catch below does not catch
				// exceptions rethrown from this handler.
				if (ex.FaultCondition == LMFaultEnum.AttributeList)
				{
					_dataStatus = DataStatusEnum.NoData;
				}
				else
				{
					throw;
				}
			}
			catch
			{
				_dataStatus = DataStatusEnum.Error;
				throw;
			}
		}

		/// <summary>
		/// Initializes the meet now link.
		/// </summary>
		public void InitializeMeetNowLink()
		{
			try
			{
				BaseRequest request = new FindMeetNowRequest();
				request.Ticket = _currentUser.AuthCode;
				request.UserID = _currentUser.UserId;
				request.QueryDays = this.QueryDays;
				_lmFacade.SendRequest(request, _postingUrl);
				DataTable dataTable = request.Response.Data;

				if (dataTable != null)
				{
					// Only the first row is used. If the request fails, _meetNowRow stays null and
					// MeetNowUrl falls back to the generic link.
					_meetNowRow = new LMMeetingDataRow(this, dataTable.Rows[0]);
				}
			}
			catch
			{
				_meetNowRow = null;
			}
		}

		/// <summary>
		/// Gets the data with the specified sort order.
		/// </summary>
		/// <param name="sortColumn_">The column to sort by.</param>
		/// <param name="sortDirection_">The sort direction.</param>
		/// <returns></returns>
		public DataView GetData(string sortColumn_, string sortDirection_)
		{
			// An unknown sort column is ignored, and any earlier sort stays in effect.
			if (_data.Columns.Contains(sortColumn_))
			{
				_data.DefaultView.Sort = sortColumn_ + " " + sortDirection_;
			}
			return _data.DefaultView;
		}

		/// <summary>
		/// Gets the list of event calendars in this farm.
		/// </summary>
		/// <returns>The list of event calendars in this farm.</returns>
		public Hashtable GetEventCalendars()
		{
			return _spsFacade.GetEventCalendars();
		}

		/// <summary>
		/// Gets the selected events calendar's title.
		/// </summary>
		/// <returns>The selected events calendar's title.</returns>
		public string GetSelectedEventCalendarTitle()
		{
			if (this.EventCalendarId != string.Empty)
			{
				Hashtable calendarTitles = _spsFacade.GetEventCalendars();
				// This returns null if the calendar no longer exists, and the Guid constructor
				// throws if the stored id is not a GUID.
				return (string) calendarTitles[new Guid(this.EventCalendarId)];
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Checks if the specified events calendar exists.
		/// </summary>
		/// <param name="listId_">The events calendar id.</param>
		/// <returns>True if the events calendar exists.</returns>
		public bool EventCalendarExists(Guid listId_)
		{
			Hashtable calendarTitles = _spsFacade.GetEventCalendars();
			return calendarTitles.ContainsKey(listId_);
		}

		/// <summary>
		/// Publishes the specified data rows to an event calendar.
		/// </summary>
		/// <param name="rows_">The array of LMMeetingDataRow objects.</param>
		public void Publish(LMMeetingDataRow[] rows_)
		{
			// EventCalendarId must hold a GUID string; an empty id makes the Guid constructor
			// throw.
			_spsFacade.Publish(new Guid(this.EventCalendarId), rows_);
		}

		/// <summary>
		/// Publishes the specified data rows to an event calendar.
		/// </summary>
		/// <param name="rows_">The array of LMRecordingDataRow object.</param>
		public void Publish(LMRecordingDataRow[] rows_)
		{
			_spsFacade.Publish(new Guid(this.EventCalendarId), rows_);
		}

		/// <summary>
		/// Creates an event calendar with the specified title.
		/// </summary>
		/// <param name="title_">The event calendar title.</param>
		public void CreateEventCalendar(string title_)
		{
			Guid calendarId = _spsFacade.CreateEventCalendar(title_, EventCalendarDescriptionText);
			// The new id is saved before the fields are changed, so a failure in
			// ModifyFieldSettings still leaves the calendar selected.
			_storage.EventCalendarId = calendarId.ToString();
			_storage.Save();
			this.ModifyFieldSettings(calendarId);
		}

		/// <summary>
		/// Selects an existing events calendar with the specified listId.
		/// </summary>
		/// <param name="listId_">The events calendar listId.</param>
		public void SelectEventCalendar(Guid listId_)
		{
			// Passing Guid.Empty clears the selection without touching any list. It is stored as
			// the all-zero GUID string, which the tool part treats as no calendar.
			if (listId_ != Guid.Empty)
			{
				this.ModifyFieldSettings(listId_);
			}
			_storage.EventCalendarId = listId_.ToString();
			_storage.Save();
		}

		/// <summary>
		/// Notify to the director object that it has encountered an exception.
		/// </summary>
		/// <param name="ex">The exception.</param>
		public void NotifyException(Exception ex)
		{
			_currentException = ex;
		}
		
		/// <summary>
		/// Gets the last exception.
		/// </summary>
		/// <returns>The last exception.</returns>
		public Exception GetLastException()
		{
			return _currentException;
		}

		/// <summary>
		/// Clears the exception.
		/// </summary>
		public void ClearException()
		{
			_currentException = null;
		}

		/// <summary>
		/// Fills the specified link with user's information.
		/// Must have exactly 2 replaceable string in the url_ parameter, first for confrence center, second for user id.
		/// </summary>
		/// <param name="link_">The url to fill with user inforamtion.</param>
		/// <returns>The filled url.</returns>
		public string FillPresenterLink(string link_)
		{
			string userId = string.Empty;
			
			// Any value other than these two strings leaves the name part of the link empty.
			if (this.JoinEntryAs == "Display Name")
			{
				userId = _currentUser.Name;
			}
			else if (this.JoinEntryAs == "User Id")
			{
				userId = _currentUser.UserId;
			}
			
			//replace conference center and user id info
			return string.Format(link_, this.ConferenceCenter, HttpUtility.UrlEncode(userId));
		}

		/// <summary>
		/// Fills the specified link with conference center.
		/// Must have exactly 1 replaceable string in the url_ parameter, for conference center.
		/// </summary>
		/// <param name="link_">The url to fill with conference center.</param>
		/// <returns>The filled url.</returns>
		public string FillAudienceLink(string link_)
		{
			return string.Format(link_, this.ConferenceCenter);
		}

		/// <summary>
		/// Modifies the underlining SharePoint settings.
		/// </summary>
		/// <param name="listId_">The id of the calendar to modify settings for.</param>
		private void ModifyFieldSettings(Guid listId_)
		{
			//re-assign native fields
			_spsFacade.ChangeName(listId_, "Title", "Subject");
			// The native Title and Begin fields are renamed before the Live Meeting columns are
			// added, so the calendar shows the service's field names.
			_spsFacade.ChangeName(listId_, "Begin", "Start Time");
			// Identification is added with the flag set to true; the other four columns are added
			// with it set to false.
			_spsFacade.AddField(listId_, "Identification", SPFieldType.Text, true);
			_spsFacade.AddField(listId_, "Duration", SPFieldType.Text, false);
			_spsFacade.AddField(listId_, "Organizer", SPFieldType.Text, false);
			_spsFacade.AddField(listId_, "Type", SPFieldType.Text, false);
			_spsFacade.AddField(listId_, "Link", SPFieldType.URL, false);
		}
	}
}
