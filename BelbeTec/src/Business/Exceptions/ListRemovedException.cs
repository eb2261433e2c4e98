using System;

namespace BelbeTec.Business.Exceptions 
{
	/// <summary>
	/// Used to indicate on the UI when a SharePoint list has been removed.
	/// </summary>
	public class ListRemovedException : ApplicationException
	{
		/// <summary>
		/// Carries no message or inner exception, so callers can tell it apart only by its type.
		/// </summary>
		public ListRemovedException()
		{
		}
	}
}
