using System;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Xml;

namespace BelbeTec.Business
{
	/// <summary>
	/// LMFacade is a Facade that encapsulates SharePoint/Portal/LM
	/// interaction into a single interface.   Normally, you would
	/// create an interface then have multiple Facade implementations
	/// for your facade.  In this example, there is a single implementation
	/// for the initial framework.
	/// </summary>
	internal sealed class LMFacade : ILMFacade
	{
		private LMWebPartDirector _director = null;

		public LMFacade(LMWebPartDirector director_)
		{
			_director = director_;
		}

		public void GetTicket(LMUser user_)
		{
			LMPortal.LMWebService portal = new LMPortal.LMWebService();
			portal.Url = _director.PortalUrl;
			portal.Credentials = System.Net.CredentialCache.DefaultCredentials;
		
			// This component communicates with an untrusted certificate.
			ServicePointManager.CertificatePolicy = new LocalCertificatePolicy();

			// Allow Portal to make a Ticket for the user.
			LMPortal.Status ticketStatus = LMPortal.Status.Undefined;

			// If the site URL starts with "https://localhost" assume it's this server.
			// If the site URL else, it is NOT this server as external servers always 
			// have a FQDN, even those servers that are on the intranet.
			if (_director.PortalUrl.StartsWith("https://localhost"))
				ticketStatus = GetTicketInternal(portal, user_);
			else 
				ticketStatus = GetTicketExternal(portal, user_);

			switch (ticketStatus)
			{
				case LMPortal.Status.Success:
					user_.Status = UserStatusEnum.Success;
					user_.AuthCode = ExtractAuthCode(user_.Ticket);
					break;

				case LMPortal.Status.NoAccount_Entitled:
					user_.Status = UserStatusEnum.NoAccountEntitled;
					break;

				case LMPortal.Status.NoAccount_NotEntitled:
					user_.Status = UserStatusEnum.NoAccountNotEntitled;
					break;

				default:
					user_.Status = UserStatusEnum.Error;
					break;
			}
		}

		private LMPortal.Status GetTicketInternal(LMPortal.LMWebService portal_, LMUser user_)
		{
			// Calling from a custom server-side components means that
			// we are running as the AppPool identity.  This identity
			// must be entitled to see all users who visit this webpart.
			return portal_.GetTicket(out user_.UserId, out user_.Name, out user_.Role, out user_.Ticket, out user_.TicketTimeout);
		}

		private LMPortal.Status GetTicketExternal(LMPortal.LMWebService portal_, LMUser user_)
		{
			// Calling from external server means the remote is running as
			// its AppPool identity.  Revert to the process identity for the
			// call and restore the current identity afterwards.
			WindowsIdentity current = WindowsIdentity.GetCurrent();
			try
			{
				Utility.RevertToSelfW();
				WindowsIdentity.GetCurrent().Impersonate();
				return portal_.GetTicketFor
					(HttpContext.Current.User.Identity.Name, out user_.UserId, out user_.Name, 
					out user_.Role, out user_.Ticket, out user_.TicketTimeout);
			}
			finally
			{
				current.Impersonate();
			}
		}

		private string ExtractAuthCode(string url_)
		{
			// Extract meeting auth code from ticket (AuthenzURL)
            // NOTE: This function only supports Latin-1 charset encoding of the auth code
			// This is ok since 2004/02/23 as LM does not support any other encoding anyway
			string []authCodeHolder = url_.Split(new char[]{'?', '='});
			for(int i=0; i<authCodeHolder.Length; i++)
			{
				// take value after the 'ticket=' parameter
				if (String.Compare(authCodeHolder[i], "ticket", true) == 0)
				{
					return authCodeHolder[i+1];
				}
			}
			return null;
		}

		public string GetPostingURL(string ConferenceCenter)
		{
			if (ConferenceCenter == null) 
			{
				throw new ArgumentNullException("ConferenceCenter", "ConferenceCenter must not be null");
			}
			
			if (ConferenceCenter.Length == 0 || ConferenceCenter.Length > 64) 
			{
				throw new ArgumentException("ConferenceCenter is not valid", "ConferenceCenter");
			}

			XmlDocument doc = new XmlDocument();
			doc.Load(string.Format("http://www.livemeeting.com/cc/{0}/xml/4.0/GetPostingURLRequest", ConferenceCenter));
			return doc.SelectSingleNode("//GetPostingURLReply").Attributes.GetNamedItem("url").Value;
		}

		public void SendRequest(LiveMeeting.BaseRequest request_, string postingUrl_)
		{
			HttpWebResponse response = null;
			StreamReader reader = null;

			try 
			{
				// Create request.
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postingUrl_);
				request.Method = "POST";

				// Add form values to the request buffer.
				byte[] buffer = Encoding.GetEncoding(1252).GetBytes(request_.PostData);

				// Send the request. 
				request.ContentLength = buffer.Length;
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(buffer, 0, buffer.Length);
				}

				// Get a response.
				response = (HttpWebResponse)request.GetResponse();

				// Get a read stream for the response body.
				Encoding enc = System.Text.Encoding.GetEncoding(1252);
				reader = new StreamReader(response.GetResponseStream(), enc);

				// Load to XML and sent to caller
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(reader.ReadToEnd());
				request_.Response.ResponseData = xmlDoc;
			} 
			finally 
			{
				// release the response and the reader
				if (null != response)
				{
					response.Close();
				}
				if (null != reader)
				{
					reader.Close();
				}
			}
		}
	}
}
