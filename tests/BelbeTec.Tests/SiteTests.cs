/*
 * Drives the example site over HTTP with SiteBrowser to test the Upcoming Live Meetings and Live
 * Meeting Recordings parts. The Live Meeting user, tool pane settings and lists all live on the
 * server and are shared by every test. For that reason all four test classes join one serial
 * collection and set the user back to alice, and tests that change a setting restore it in a
 * finally block. SiteFixture runs once for the collection and turns caching off on both parts, so
 * a switch of user shows up on the next page load.
 */
using System;
using System.Linq;
using Xunit;

namespace BelbeTec.Tests
{
	/// <summary>
	/// With parallelization disabled, tests in the "site" collection run one at a time, so one
	/// test's user switch or setting cannot leak into another running test.
	/// </summary>
	[CollectionDefinition("site", DisableParallelization = true)]
	public class SiteCollection : ICollectionFixture<SiteFixture>
	{
	}

	/// <summary>
	/// The example site as a user leaves it: caching off on both parts, so that switching the
	/// Live Meeting user shows that user's data at once.
	/// </summary>
	public class SiteFixture
	{
		public const string Upcoming = "UpcomingLiveMeetings";
		public const string Recordings = "LiveMeetingRecordings";

		public SiteFixture()
		{
			SiteBrowser.SetLiveMeetingUser("alice");
			// The null value means Submit posts nothing under that name and also drops the page's
			// own checked value, so the checkbox goes up unchecked and caching is turned off.
			new SiteBrowser().Open("Default.aspx").ApplyToolPane(Upcoming, "chkEnableCaching", null);
			new SiteBrowser().Open("Default.aspx").ApplyToolPane(Recordings, "chkEnableCaching", null);
		}

		/// <summary>Creates a calendar through the part's Configure Publishing and returns the page.</summary>
		public static SiteBrowser CreateCalendar(string part, string title)
		{
			// The menu command prefix is ULM for the upcoming part and LMR for recordings. OK is
			// clicked with the "create" radio choice and the title, and the page that comes back
			// is the part after OK.
			return new SiteBrowser().Open("Default.aspx").PostBack(part, "menu:" + (part == Upcoming ? "ULM" : "LMR") + "_PublishConfig")
				.Click(part + "$ctlConfigurePublishing$btnOk", part + "$ctlConfigurePublishing$publishConfigGroup", "rbCreateEventsCalendar",
					part + "$ctlConfigurePublishing$txtNewEventCalendarTitle", title);
		}
	}

	[Collection("site")]
	public class UpcomingMeetingsTests
	{
		/// <summary>
		/// Ctl is the name prefix of the controls inside the part's user control, such as the sort
		/// links, the paging links and the publish checkboxes.
		/// </summary>
		const string Part = SiteFixture.Upcoming, Ctl = Part + "$ctlUpcomingLiveMeetings$";

		public UpcomingMeetingsTests()
		{
			// Runs before each test to undo a user switch that another test could have left
			// behind.
			SiteBrowser.SetLiveMeetingUser("alice");
		}

		[Fact]
		public void ListsPagesAndSortsTheUpcomingMeetingsWithTheirLinks()
		{
			SiteBrowser page = new SiteBrowser().Open("Default.aspx");
			Assert.Equal(new[] { "Kickoff", "Design review", "Standup", "Budget", "Training" }, page.Titles(Part));
			Assert.Contains("Page 1 of 2", page.Html);
			Assert.Contains("present?id=alice-kickoff&amp;cn=Alice+Jones&amp;pw=pre1", page.Html);
			Assert.Contains("cc/belbetec/attend?id=alice-kickoff&amp;pw=aud1", page.Html);
			Assert.Contains("present?id=alice-place&amp;cn=Alice+Jones&amp;pw=prep&amp;recording_agreement=accepted", page.Html);
			Assert.DoesNotContain("Planning next quarter", page.Html);

			// PostBack returns the same browser, so page now holds page 2 with the last two of the
			// seven meetings.
			Assert.Equal(new[] { "All hands", "Retrospective" }, page.PostBack(Ctl + "lnkNext", "").Titles(Part));
			// Sorting from page 2 shows the first five titles of all seven in ascending order,
			// which includes meetings that were on page 2.
			Assert.Equal(new[] { "All hands", "Budget", "Design review", "Kickoff", "Retrospective" }, page.PostBack(Ctl + "sort_title", "").Titles(Part));
			// A second click on the same header reverses the order to descending.
			Assert.Equal(new[] { "Training", "Standup", "Retrospective", "Kickoff", "Design review" }, page.PostBack(Ctl + "sort_title", "").Titles(Part));
		}

		[Fact]
		public void PublishesTheCheckedMeetingsOnceToTheCalendarItCreated()
		{
			// Lists persist on the server, so a GUID title keeps each run's calendar apart from
			// earlier ones.
			string title = "Meetings " + Guid.NewGuid();
			SiteBrowser page = SiteFixture.CreateCalendar(Part, title);
			Assert.Contains(Ctl + "btnPublish", page.Html);
			// The first row ListRows returns is the header row of the calendar's table.
			Assert.Equal(new[] { "Subject", "Start Time", "End", "Location", "Identification", "Duration", "Organizer", "Type", "Link" }, SiteBrowser.ListRows(title)[0]);

			// Repeating the publish field name posts two checked boxes, m1 and m2, because Submit
			// appends each pair.
			page.Click(Ctl + "btnPublish", Ctl + "publish", "m1", Ctl + "publish", "m2");
			Assert.Contains("have been published", page.Html);
			page.Click(Ctl + "btnPublish", Ctl + "publish", "m1", Ctl + "publish", "m2");
			var rows = SiteBrowser.ListRows(title).Skip(1).ToList();
			// The second publish must not add rows, so exactly m1 and m2 remain; column 4 is
			// Identification.
			Assert.Equal(new[] { "m1", "m2" }, rows.Select(r => r[4]).OrderBy(x => x));
			var kickoff = rows.Single(r => r[4] == "m1");
			Assert.Equal(new[] { "Kickoff", "01:00:00", "alice", "One-time" }, new[] { kickoff[0], kickoff[5], kickoff[6], kickoff[7] });
			// The Link cell holds the URL followed by ", " and the meeting title.
			Assert.StartsWith("https://www.livemeeting.com/cc/belbetec/attend?id=alice-kickoff&pw=aud1, Kickoff", kickoff[8]);
		}

		[Fact]
		public void ConfigurePublishingAsksForANewTitle()
		{
			string title = "Taken " + Guid.NewGuid();
			SiteFixture.CreateCalendar(Part, title);
			Assert.Contains("Enter a title for the new events calendar.", SiteFixture.CreateCalendar(Part, "").Html);
			Assert.Contains("An events calendar with this title already exists.", SiteFixture.CreateCalendar(Part, title).Html);
			// The calendar under that title holds only its header row.
			Assert.Single(SiteBrowser.ListRows(title));
		}

		[Fact]
		public void PublishSaysWhenTheCalendarWasRemoved()
		{
			string title = "Removed " + Guid.NewGuid();
			SiteBrowser page = SiteFixture.CreateCalendar(Part, title);
			// The calendar's id is read from its delete button on Lists.aspx.
			string id = System.Text.RegularExpressions.Regex.Match(new SiteBrowser().Open("Lists.aspx").Html, "<h2>" + title + "</h2><button name='delete' value='([^']*)'").Groups[1].Value;
			new SiteBrowser().Open("Lists.aspx").Submit("delete", id);
			// page still holds the form from before the calendar was deleted, so publishing from
			// it targets a list that no longer exists.
			page.Click(Ctl + "btnPublish", Ctl + "publish", "m1");
			Assert.Contains("The events calendar has been removed.", page.Html);
		}
	}

	[Collection("site")]
	public class RecordingsTests
	{
		const string Part = SiteFixture.Recordings, Ctl = Part + "$ctlLiveMeetingRecordings$";

		public RecordingsTests()
		{
			SiteBrowser.SetLiveMeetingUser("alice");
		}

		[Fact]
		public void ListsTheRecordingsOfTheQueryDaysWithTheirViewLinks()
		{
			SiteBrowser page = new SiteBrowser().Open("Default.aspx");
			Assert.Equal(new[] { "Review recording", "Kickoff recording" }, page.Titles(Part));
			Assert.Contains("cc/belbetec/view?id=rec-kickoff&amp;pw=rp1", page.Html);
			Assert.Contains("View Recordings", page.Html);
			// Query days persist on the server, so finally resets the value to the default of 30.
			try
			{
				new SiteBrowser().Open("Default.aspx").ApplyToolPane(Part, "txtQueryDays", "1");
				Assert.Equal(new[] { "Kickoff recording" }, new SiteBrowser().Open("Default.aspx").Titles(Part));
				// This reuses page, which was opened before the query days changed; ApplyToolPane
				// still posts from that stale form.
				page.ApplyToolPane(Part, "txtQueryDays", "45");
				Assert.Equal(new[] { "Old recording", "Review recording", "Kickoff recording" }, new SiteBrowser().Open("Default.aspx").Titles(Part));
				// Two sort clicks give ascending and then descending order, as in the upcoming
				// part.
				Assert.Equal(new[] { "Review recording", "Old recording", "Kickoff recording" }, page.PostBack(Ctl + "sort_title", "").PostBack(Ctl + "sort_title", "").Titles(Part));
			}
			finally
			{
				new SiteBrowser().Open("Default.aspx").ApplyToolPane(Part, "txtQueryDays", "30");
			}
		}

		[Fact]
		public void PublishesRecordingsToTheCalendarTheOtherPartCreated()
		{
			string title = "Shared " + Guid.NewGuid();
			SiteFixture.CreateCalendar(SiteFixture.Upcoming, title);
			SiteBrowser page = new SiteBrowser().Open("Default.aspx").PostBack(Part, "menu:LMR_PublishConfig");
			// The calendar's id is read from the value of its option in the existing-calendars
			// dropdown.
			string id = System.Text.RegularExpressions.Regex.Match(page.Html, "<option value=\"([^\"]*)\">" + title + "<").Groups[1].Value;
			page.Click(Part + "$ctlConfigurePublishing$btnOk", Part + "$ctlConfigurePublishing$publishConfigGroup", "rbExistingEventsCalendar",
				Part + "$ctlConfigurePublishing$ddlExistingEventCalendars", id);
			page.Click(Ctl + "btnPublish", Ctl + "publish", "r1");
			var row = SiteBrowser.ListRows(title).Skip(1).Single();
			Assert.Equal(new[] { "Kickoff recording", "r1", "01:00:00", "Recording" }, new[] { row[0], row[4], row[5], row[7] });
		}
	}

	[Collection("site")]
	public class StatusViewTests
	{
		/// <summary>
		/// Returns the page as the given user, and finally switches back to alice even if the fetch
		/// throws.
		/// </summary>
		static string PageFor(string user)
		{
			SiteBrowser.SetLiveMeetingUser(user);
			try
			{
				return new SiteBrowser().Open("Default.aspx").Html;
			}
			finally
			{
				SiteBrowser.SetLiveMeetingUser("alice");
			}
		}

		[Fact]
		public void AnAdministratorSeesTheOwnerQueryInTheSameWindows()
		{
			SiteBrowser.SetLiveMeetingUser("admin");
			try
			{
				SiteBrowser page = new SiteBrowser().Open("Default.aspx");
				Assert.Equal(new[] { "Board meeting" }, page.Titles(SiteFixture.Upcoming));
				Assert.Equal(new[] { "Board recording" }, page.Titles(SiteFixture.Recordings));
				Assert.Contains("https://www.livemeeting.com/cc/belbetec/meetNow", page.Html);
			}
			finally
			{
				SiteBrowser.SetLiveMeetingUser("alice");
			}
		}

		[Fact]
		public void UsersWithoutAccountOrDataSeeTheirViews()
		{
			// A count of 2 means each of the two parts shows the message once.
			Assert.Equal(2, CountOf(PageFor("entitled"), "You do not have a Live Meeting account"));
			Assert.Equal(2, CountOf(PageFor("outsider"), "You do not have a Live Meeting account"));
			string none = PageFor("nobody");
			Assert.Contains("You have no meetings scheduled.", none);
			Assert.Contains("You have no recordings.", none);
		}

		[Fact]
		public void FailuresShowTheirErrorViews()
		{
			Assert.Equal(2, CountOf(PageFor("broken"), "Your Live Meeting account could not be reached"));
			string late = PageFor("late");
			// The page also shows the raw fault code.
			Assert.Equal(2, CountOf(late, "An error occurred"));
			Assert.Contains("Client.Authorization.TicketExpired", late);
			try
			{
				// The conference center "nosuch" makes the data unreadable; finally puts back
				// "belbetec", the center that appears in the expected links.
				new SiteBrowser().Open("Default.aspx").ApplyToolPane(SiteFixture.Upcoming, "txtConferenceCenter", "nosuch");
				Assert.Contains("The Live Meeting data could not be read", new SiteBrowser().Open("Default.aspx").Html);
			}
			finally
			{
				new SiteBrowser().Open("Default.aspx").ApplyToolPane(SiteFixture.Upcoming, "txtConferenceCenter", "belbetec");
			}
		}

		static int CountOf(string html, string text)
		{
			// Splitting on the text gives one more piece than there are occurrences: "a X b X c"
			// splits into 3 pieces, so the count is 2.
			return html.Split(new[] { text }, StringSplitOptions.None).Length - 1;
		}
	}

	[Collection("site")]
	public class ToolPaneTests
	{
		const string Part = SiteFixture.Upcoming, Field = Part + "$ToolPart0$";

		[Fact]
		public void QueryDaysMustBeInRangeAndAreKept()
		{
			// A value of 0 is outside 1 to 99, so the message appears and the tool pane stays
			// open, with its OK button still on the page.
			SiteBrowser page = new SiteBrowser().Open("Default.aspx").ApplyToolPane(Part, "txtQueryDays", "0");
			Assert.Contains("Query days must be a number from 1 to 99.", page.Html);
			Assert.Contains(Part + "$ToolPaneOk", page.Html);
			try
			{
				page.Click(Part + "$ToolPaneOk", Field + "txtQueryDays", "10");
				Assert.DoesNotContain(Part + "$ToolPaneOk", page.Html);
				SiteBrowser again = new SiteBrowser().Open("Default.aspx").PostBack(Part, "menu:MSOMenu_Edit");
				// Reopening the tool pane shows the saved 10 in the field's value attribute.
				Assert.Matches("value=\"10\"[^>]*name=\"" + System.Text.RegularExpressions.Regex.Escape(Field) + "txtQueryDays\"", again.Html);
			}
			finally
			{
				new SiteBrowser().Open("Default.aspx").ApplyToolPane(Part, "txtQueryDays", "30");
			}
		}

		[Fact]
		public void ThePersonalViewLeavesSharedSettingsAlone()
		{
			SiteBrowser page = new SiteBrowser().Open("Default.aspx?PageView=Personal");
			// In the personal view the Configure Publishing menu item is rendered disabled, and
			// posting its command anyway does not open the dialog.
			Assert.Contains("<span id=\"" + Part + "_ULM_PublishConfig\" class=\"ms-disabled\">", page.Html);
			Assert.DoesNotContain("ctlConfigurePublishing$btnOk", page.PostBack(Part, "menu:ULM_PublishConfig").Html);
			page.PostBack(Part, "menu:MSOMenu_Edit");
			Assert.Matches("name=\"" + System.Text.RegularExpressions.Regex.Escape(Field) + "txtPortalUrl\"[^>]*disabled", page.Html);
			try
			{
				// Setting ctl00 to 10 in the personal view shows seven rows, while the shared view
				// below still shows five.
				Assert.Equal(7, new SiteBrowser().Open("Default.aspx?PageView=Personal").ApplyToolPane(Part, "ctl00", "10").Titles(Part).Count);
				SiteBrowser shared = new SiteBrowser().Open("Default.aspx").ApplyToolPane(Part, "rblJoinEntryAs", "User Id");
				Assert.Equal(5, shared.Titles(Part).Count);
				Assert.Contains("cn=alice&amp;", shared.Html);
				// The shared change of rblJoinEntryAs leaves the personal ctl00 value in place, so
				// seven rows remain.
				Assert.Equal(7, new SiteBrowser().Open("Default.aspx?PageView=Personal").Titles(Part).Count);
			}
			finally
			{
				new SiteBrowser().Open("Default.aspx?PageView=Personal").ApplyToolPane(Part, "ctl00", "5");
				new SiteBrowser().Open("Default.aspx").ApplyToolPane(Part, "rblJoinEntryAs", "Display Name");
			}
		}
	}
}
