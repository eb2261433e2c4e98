using Microsoft.SharePoint.WebPartPages;

namespace BelbeTec
{
	/// <summary>
	/// The settings, cache and storage a Live Meeting web part offers its LMWebPartDirector.
	/// </summary>
	public interface ILMWebPart
	{
		string PortalUrl { get; set; }
		string ConferenceCenter { get; set; }
		string EventCalendarId { get; set; }
		int PageSize { get; set; }
		int QueryDays { get; set; }
		string JoinEntryAs { get; set; }
		bool EnableCaching { get; set; }
		string ResourcePath { get; }
		Storage CurrentStorageView { get; }

		void Save();
		void InsertCacheItem(string key_, object item_, Storage storage_);
		object RetrieveCacheItem(string key_, Storage storage_);
	}

	/// <summary>
	/// Status of the current user's Live Meeting account.
	/// </summary>
	public enum UserStatusEnum
	{
		None,
		Success,
		NoAccountEntitled,
		NoAccountNotEntitled,
		Error
	}

	/// <summary>
	/// Status of the data a web part shows.
	/// </summary>
	public enum DataStatusEnum
	{
		None,
		NoData,
		Error
	}
}
