using System;
using System.Collections;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using BelbeTec.Business.Exceptions;

namespace BelbeTec.Business
{
	/// <summary>
	/// The SharePoint site as the web parts use it.
	/// </summary>
	public interface ISpsFacade
	{
		bool IsAdministrator { get; }
		Hashtable GetEventCalendars();
		Guid CreateEventCalendar(string title_, string description_);
		void ChangeName(Guid listId_, string fieldName_, string newName_);
		void AddField(Guid listId_, string fieldName_, SPFieldType type_, bool required_);
		void Publish(Guid listId_, LMMeetingDataRow[] rows_);
		void Publish(Guid listId_, LMRecordingDataRow[] rows_);
	}

	/// <summary>
	/// SpsFacade works on the SharePoint site of the current request.
	/// </summary>
	internal sealed class SpsFacade : ISpsFacade
	{
		private SPWeb Web
		{
			get { return SPControl.GetContextWeb(HttpContext.Current); }
		}

		public bool IsAdministrator
		{
			get { return Web.CurrentUser.IsSiteAdmin; }
		}

		/// <summary>
		/// Gets the site's events lists, list id to title.
		/// </summary>
		public Hashtable GetEventCalendars()
		{
			Hashtable calendars = new Hashtable();
			foreach (SPList list in Web.Lists)
			{
				if (list.BaseTemplate == SPListTemplateType.Events)
				{
					calendars[list.ID] = list.Title;
				}
			}
			return calendars;
		}

		public Guid CreateEventCalendar(string title_, string description_)
		{
			return Web.Lists.Add(title_, description_, SPListTemplateType.Events);
		}

		/// <summary>
		/// Renames the field with the given display name; a field renamed before is left as it is.
		/// </summary>
		public void ChangeName(Guid listId_, string fieldName_, string newName_)
		{
			foreach (SPField field in GetList(listId_).Fields)
			{
				if (field.Title == fieldName_)
				{
					field.Title = newName_;
					field.Update();
				}
			}
		}

		/// <summary>
		/// Adds a field unless the list has it already.
		/// </summary>
		public void AddField(Guid listId_, string fieldName_, SPFieldType type_, bool required_)
		{
			SPFieldCollection fields = GetList(listId_).Fields;
			if (!fields.ContainsField(fieldName_))
			{
				fields.Add(fieldName_, type_, required_);
			}
		}

		public void Publish(Guid listId_, LMMeetingDataRow[] rows_)
		{
			SPList list = GetList(listId_);
			foreach (LMMeetingDataRow row in rows_)
			{
				PublishItem(list, row.MeetingId, row.Title, row.StartTime, row.Duration, row.Owner, row.Type, row.AudienceJoinLink);
			}
		}

		public void Publish(Guid listId_, LMRecordingDataRow[] rows_)
		{
			SPList list = GetList(listId_);
			foreach (LMRecordingDataRow row in rows_)
			{
				PublishItem(list, row.RecordingId, row.Title, row.StartTime, row.Duration, row.Owner, row.Type, row.AudienceLink);
			}
		}

		/// <summary>
		/// Adds an item, or updates the one that has the same Identification.
		/// </summary>
		private void PublishItem(SPList list_, string id_, string title_, DateTime startTime_, TimeSpan duration_, string owner_, string type_, string link_)
		{
			SPListItem item = null;
			foreach (SPListItem existing in list_.Items)
			{
				if ((string) existing["Identification"] == id_)
				{
					item = existing;
				}
			}
			if (item == null)
			{
				item = list_.Items.Add();
			}
			item["Title"] = title_;
			item["EventDate"] = startTime_;
			item["Identification"] = id_;
			item["Duration"] = duration_.ToString();
			item["Organizer"] = owner_;
			item["Type"] = type_;
			item["Link"] = link_ + ", " + title_;
			item.Update();
		}

		private SPList GetList(Guid listId_)
		{
			if (!GetEventCalendars().ContainsKey(listId_))
			{
				throw new ListRemovedException();
			}
			return Web.Lists[listId_];
		}
	}
}
