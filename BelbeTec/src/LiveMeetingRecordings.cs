/*
 * Hosts a SharePoint web part that lists Live Meeting recordings, with a shared LMWebPartDirector
 * holding user status, data status, loaded data and any caught exception. OnInit asks the director
 * to initialize and, for a successful user, load recordings, then forces CreateChildControls so
 * the child panels are built against the final statuses. CreateChildControls adds either one error
 * panel or four hidden panels, shows one of them and may enable a publishing menu item.
 * RenderWebPart checks the director for an exception before drawing, and two handlers switch
 * panels when publishing is configured.
 */
using System;
using System.Data;
using System.Xml.Serialization;

using BelbeTec.Business.LiveMeeting;

using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;

namespace BelbeTec
{
    /// <summary>
    /// This class represents Live Meeting Recordings Web Part.
    /// </summary>
    [ToolboxData("<{0}:LiveMeetingRecordings runat=server></{0}:LiveMeetingRecordings>")]
    [DefaultProperty("Text"), XmlRoot(Namespace = "BelbeTec")]
    public class LiveMeetingRecordings : Microsoft.SharePoint.WebPartPages.WebPart, ILMWebPart
    {
        //open variables
        protected PlaceHolder ctlContent = new PlaceHolder();
        protected ErrorCtrl ctlError = null;
        /// <summary>
        /// These four panels stay null when CreateChildControls takes an error branch; they, and
        /// the handlers that touch them, are only assigned and wired on the non-error branch.
        /// </summary>
        protected NoAccountNotEntitledCtrl ctlNoAccountNotEntitled = null;
        protected ConfigurePublishingCtrl ctlConfigurePublishing = null;
        protected LiveMeetingRecordingsCtrl ctlLiveMeetingRecordings = null;
        protected NoMeetingsCtrl ctlNoMeetings = null;

        //private variables
        private LMWebPartDirector _director = null;
        private string _portalUrl = string.Empty;
        private string _conferenceCenter = string.Empty;
        private string _eventCalendarId = string.Empty;
        /// <summary>
        /// Initial field values match each property's DefaultValue attribute, so keep the two in
        /// step when changing a default.
        /// </summary>
        private int _pageSize = 5;
        /// <summary>
        /// Look-back window in days for the Administrator view; OnInit keeps only rows whose
        /// startTime is within this many days of now.
        /// </summary>
        private int _queryDays = 30;
        private string _joinEntryAs = "Display Name";
        private bool _enableCaching = true;

        //web part menu
        private Microsoft.SharePoint.WebPartPages.MenuItem miConfigurePublishing = null;

        /// <summary>
        /// Public constructor.
        /// </summary>
        public LiveMeetingRecordings()
        {
            _director = new LMWebPartDirector(this);
        }

        #region Properties ...
        /// <summary>
        /// Shared storage keeps one value for every user of the page, while PageSize, QueryDays and
        /// JoinEntryAs use Personal storage so each user can hold their own.
        /// </summary>
        [WebPartStorage(Storage.Shared),
        Browsable(false),
        DefaultValue("")]
        public string PortalUrl
        {
            get { return _portalUrl; }
            set { _portalUrl = value; }
        }

        [WebPartStorage(Storage.Shared),
        Browsable(false),
        DefaultValue("")]
        public string ConferenceCenter
        {
            get { return _conferenceCenter; }
            set { _conferenceCenter = value; }
        }

        [WebPartStorage(Storage.Shared),
        Browsable(false),
        DefaultValue("")]
        public string EventCalendarId
        {
            get { return _eventCalendarId; }
            set { _eventCalendarId = value; }
        }

        [WebPartStorage(Storage.Personal),
        Browsable(false),
        DefaultValue(5)]
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        [WebPartStorage(Storage.Personal),
        Browsable(false),
        DefaultValue(30)]
        public int QueryDays
        {
            get { return _queryDays; }
            set { _queryDays = value; }
        }

        [WebPartStorage(Storage.Shared),
        Browsable(false),
        DefaultValue(true)]
        public bool EnableCaching
        {
            get { return _enableCaching; }
            set { _enableCaching = value; }
        }

        [WebPartStorage(Storage.Personal),
        Browsable(false),
        DefaultValue("Display Name")]
        public string JoinEntryAs
        {
            get { return _joinEntryAs; }
            set { _joinEntryAs = value; }
        }

		public string ResourcePath
        {
			get { return base.ClassResourcePath; }
		}

        public void Save() {
			// Setting SaveProperties asks SharePoint to persist changed property values for this
			// part.
			SaveProperties = true;
        }

        public void InsertCacheItem(string key_, object item_, Storage storage_) {

            // Null items and disabled caching both skip the write; the TimeSpan arguments are
            // days, hours, minutes, seconds, so entries live for 10 minutes.
            if (item_ != null && this.EnableCaching) {
                PartCacheWrite(storage_, key_, item_, new System.TimeSpan(0, 0, 10, 0));
            }
        }

        public object RetrieveCacheItem(string key_, Storage storage_) {

            // With caching off this returns null, which callers cannot tell apart from a missing
            // entry.
            if (this.EnableCaching) {
                return PartCacheRead(storage_, key_);
            }

            return null;
        }

        public Storage CurrentStorageView {

            // Reports whether the part is currently seen in shared or personal view.
            get { return EffectiveStorage; }
        }
        #endregion Properties

        #region web part overrides ...

		public override ToolPart[] GetToolParts() {
		    // The custom tool part, built with the director, comes first in the tool pane, ahead
		    // of the standard WebPartToolPart and CustomPropertyToolPart.
		    ToolPart[] toolparts = new ToolPart[3];
            
            LiveMeetingRecordingsToolPart tp1 = new LiveMeetingRecordingsToolPart( _director );
		    WebPartToolPart tp2 = new WebPartToolPart();
		    CustomPropertyToolPart tp3 = new CustomPropertyToolPart();

		    toolparts[0] = tp1;
            toolparts[1] = tp2;
            toolparts[2] = tp3;
        
 		    return toolparts;
		}

		public override void CreateWebPartMenu() {
			base.CreateWebPartMenu();

            // The item is only created on the non-error branch of CreateChildControls, so nothing
            // is added when child controls have not been built or ended in an error.
            if (miConfigurePublishing != null)
            {
                // With six or more items the entry goes at index 6, so with exactly six it lands
                // at the end; with fewer it is appended.
                if (WebPartMenu.MenuItems.Count >= 6) {
                    WebPartMenu.MenuItems.Insert(6, miConfigurePublishing);
                    return;
                }
                WebPartMenu.MenuItems.Add(miConfigurePublishing);
            }
        }

        protected override void CreateChildControls() {

            ctlContent.ID = "ctlContent";

            // A user error wins over a data error; either way a single error panel replaces all
            // normal content.
            if (_director.CurrentUser.Status == UserStatusEnum.Error) {

                UserErrorCtrl ctlUserError = new UserErrorCtrl(_director);
                ctlUserError.ID = "ctlUserError";

                ctlContent.Controls.Add(ctlUserError);

                // RenderWebPart draws ctlContent only when GetLastException returns null, so the
                // exception is cleared after the specific panel is added.
                _director.ClearException();
            }
            else if (_director.DataStatus == DataStatusEnum.Error) {

                DataErrorCtrl ctlDataError = new DataErrorCtrl(_director);
                ctlDataError.ID = "ctlDataError";

                ctlContent.Controls.Add(ctlDataError);

                _director.ClearException();
            }
            else {
                #region menu items ...

                this.miConfigurePublishing = new Microsoft.SharePoint.WebPartPages.MenuItem(Resources.Instance.GetString("LMR_ConfigurePublishing"), 
                    "LMR_PublishConfig",
                    new System.EventHandler(this.ConfigurePublishingClick)
                    );
                // The menu item starts disabled and is enabled only in the NoData or Success cases
                // when the director allows configuring shared properties.
                this.miConfigurePublishing.Enabled = false;
                #endregion

                #region controls ...

                ctlNoAccountNotEntitled  = new NoAccountNotEntitledCtrl(_director);
                ctlNoAccountNotEntitled.ID = "ctlNoAccountNotEntitled";
                ctlNoAccountNotEntitled.Visible = false;

                ctlContent.Controls.Add(ctlNoAccountNotEntitled);

                ctlConfigurePublishing = new ConfigurePublishingCtrl(_director);
                ctlConfigurePublishing.ID = "ctlConfigurePublishing";
                ctlConfigurePublishing.Visible = false;
                // Subscribing here lets EventCalendarConfigured swap panels when this control
                // raises the event.
                ctlConfigurePublishing.EventCalendarConfigured += new EventHandler(EventCalendarConfigured);

                ctlContent.Controls.Add(ctlConfigurePublishing);

                ctlLiveMeetingRecordings = new LiveMeetingRecordingsCtrl(_director);
                ctlLiveMeetingRecordings.ID = "ctlLiveMeetingRecordings";
                ctlLiveMeetingRecordings.Visible = false;

                ctlContent.Controls.Add(ctlLiveMeetingRecordings);

                ctlNoMeetings = new NoMeetingsCtrl(_director, Resources.Instance.GetString("NMC_RecordingsBody"));
                ctlNoMeetings.ID = "ctlNoMeetings";
                ctlNoMeetings.Visible = false;

                ctlContent.Controls.Add(ctlNoMeetings);

                #endregion

                #region determine visible control ...

                // Both no-account statuses share one panel; NoData is tested before Success, so a
                // successful user without rows sees ctlNoMeetings, and any other status leaves
                // every panel hidden.
                if (_director.CurrentUser.Status == UserStatusEnum.NoAccountEntitled) {
                    ctlNoAccountNotEntitled.Visible = true;
                }
                else if (_director.CurrentUser.Status == UserStatusEnum.NoAccountNotEntitled) {
                    ctlNoAccountNotEntitled.Visible = true;
                }
                else if (_director.DataStatus == DataStatusEnum.NoData) {
                    ctlNoMeetings.Visible = true;

                    if (_director.AllowConfigureSharedProperties) {
                        this.miConfigurePublishing.Enabled = true;
                    }
                }
                else if (_director.CurrentUser.Status == UserStatusEnum.Success) {
                    ctlLiveMeetingRecordings.Visible = true;

                    if (_director.AllowConfigureSharedProperties) {
                        this.miConfigurePublishing.Enabled = true;
                    }
                }
                #endregion
            }

            // ctlContent is added on every branch, error or not.
            Controls.Add(ctlContent);
        }

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);

            try {
				_director.Initialize( );
                _director.InitializePostingUrl( );

                // Data is loaded only for a successful user; other statuses reach
                // CreateChildControls with no data request made.
                if (_director.CurrentUser.Status == UserStatusEnum.Success) {

                    // The role test is an exact, case-sensitive string match.
                    if (_director.CurrentUser.Role == "Administrator") {

                        _director.InitializeData( new ListRecordingsRequest( ListRecordingsRequest.RequestType.Owner ) );

                        if (_director.Data != null) {
                            // Example: with QueryDays at 30 the filter keeps rows whose startTime
                            // is on or after now minus 30 days, formatted by FormatDateTimeUtc; an
                            // empty filtered view marks the data as NoData.
                            _director.Data.DefaultView.RowFilter = string.Format("[startTime] >= #{0}#",
                                BelbeTec.Business.Utility.FormatDateTimeUtc(System.DateTime.Now.Subtract(
                                new System.TimeSpan(this.QueryDays, 0, 0, 0))));

                            if (_director.Data.DefaultView.Count == 0) {
                                _director.DataStatus = DataStatusEnum.NoData;
                            }
                        }
                    }
                    else {
                        // The non-administrator request gets no date filter here.
                        _director.InitializeData(new ListRecordingsRequest(ListRecordingsRequest.RequestType.StartTime));
                    }

                    _director.InitializeMeetNowLink();
                }

                // Running after data loading means the panel choice sees the final DataStatus; if
                // anything above throws, this call is skipped and the exception goes to the
                // director.
                EnsureChildControls();
            }
            catch (Exception ex) {
				_director.NotifyException( ex );
            }
        }

        protected override void RenderWebPart(HtmlTextWriter output) {

            if (_director.GetLastException() == null) {
                ctlContent.RenderControl(output);
            }
            else {
                // The normal panels are dropped and a new ErrorCtrl is rendered directly without
                // joining the control tree.
                ctlContent.Controls.Clear();

                ErrorCtrl ctlError = new ErrorCtrl(_director);
                ctlError.ID = "ctlError";

                ctlError.RenderControl(output);
            }
		}
        #endregion

        #region event handlers ...

        private void EventCalendarConfigured(object sender, EventArgs e) {

            ctlConfigurePublishing.Visible = false;

            if (_director.DataStatus == DataStatusEnum.NoData) {
                ctlNoMeetings.Visible = true;
            }
            else {
                ctlLiveMeetingRecordings.Visible = true;

                // The publishing column is hidden when the director's calendar id equals the empty
                // Guid's string form and shown for any other value.
                if (_director.EventCalendarId == System.Guid.Empty.ToString()) {
                    ctlLiveMeetingRecordings.HidePublishingColumn();
                }
                else {
                    ctlLiveMeetingRecordings.ShowPublishingColumn();
                }
            }
        }

        private void ConfigurePublishingClick(Object sender, EventArgs e) {

            // ctlNoAccountNotEntitled is left alone, since the menu item that fires this stays
            // disabled whenever that panel is shown.
            ctlConfigurePublishing.Visible = true;

            ctlLiveMeetingRecordings.Visible = false;
            ctlNoMeetings.Visible = false;
        }
        #endregion
    }
}
