using System.Data;
using System.Xml;
using BelbeTec.Business.Exceptions;

namespace BelbeTec.Business.LiveMeeting
{
	/// <summary>
	/// Summary description for BaseResponse.
	/// </summary>
	public abstract class BaseResponse
	{
		protected XmlDocument responseData = null;

		public BaseResponse()
		{
		}

		private void CheckForFault()
		{
			// Expects a document element with at least one child, so a null or empty document
			// throws here. A Fault element must have a child whose text becomes the exception
			// message.
			XmlNode node = responseData.DocumentElement.FirstChild;
			if (node.Name == "Fault")
			{
				// Got a server side fault, translate it to an exception.
				throw new LiveMeetingException(node.FirstChild.InnerText);
			}
		}

		public XmlDocument ResponseData
		{
			set	// No need to return raw response data.
			{
				responseData = value;

				// Checking on assignment makes a server fault throw as soon as the response is
				// stored.
				CheckForFault();
			}
		}

		public abstract DataTable Data
		{
			get;
		}
	}
}
