/*
 * Client proxy for the portal's SOAP service that asks for a Live Meeting ticket, either for the
 * calling identity or for a named user. Both calls go through SoapHttpClientProtocol.Invoke with a
 * document/literal, wrapped binding. They unpack the returned array in one shared helper, so both
 * read the response the same way.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace BelbeTec.LMPortal
{
	/// <summary>
	/// Proxy of the Live Meeting portal web service, which makes tickets for its users.
	/// </summary>
	[WebServiceBinding(Name = "LMWebServiceSoap", Namespace = LMWebService.ServiceNamespace)]
	public class LMWebService : SoapHttpClientProtocol
	{
		public const string ServiceNamespace = "urn:LMPortal";

		/// <summary>
		/// Makes a ticket for the identity that calls the service.
		/// </summary>
		[SoapDocumentMethod(ServiceNamespace + "/GetTicket", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public Status GetTicket(out string userId, out string name, out string role, out string ticket, out int ticketTimeout)
		{
			object[] results = this.Invoke("GetTicket", new object[0]);
			return Results(results, out userId, out name, out role, out ticket, out ticketTimeout);
		}

		/// <summary>
		/// Makes a ticket for the named user.
		/// </summary>
		[SoapDocumentMethod(ServiceNamespace + "/GetTicketFor", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public Status GetTicketFor(string userName, out string userId, out string name, out string role, out string ticket, out int ticketTimeout)
		{
			object[] results = this.Invoke("GetTicketFor", new object[] { userName });
			return Results(results, out userId, out name, out role, out ticket, out ticketTimeout);
		}

		/// <summary>
		/// Invoke returns the method's return value first and then its out parameters in
		/// declaration order. Index 0 is therefore the Status, and 1 to 5 are userId, name, role,
		/// ticket and ticketTimeout.
		/// </summary>
		private static Status Results(object[] results, out string userId, out string name, out string role, out string ticket, out int ticketTimeout)
		{
			userId = (string) results[1];
			name = (string) results[2];
			role = (string) results[3];
			ticket = (string) results[4];
			ticketTimeout = (int) results[5];
			return (Status) results[0];
		}
	}

	/// <summary>
	/// XmlSerializer reads enum values by name, so these names must match the strings the service
	/// sends.
	/// </summary>
	public enum Status
	{
		Undefined,
		Success,
		NoAccount_Entitled,
		NoAccount_NotEntitled,
		Error
	}
}
