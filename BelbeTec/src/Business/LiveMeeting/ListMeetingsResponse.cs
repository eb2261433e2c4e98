using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace BelbeTec.Business.LiveMeeting
{
	/// <summary>
	/// Summary description for ListMeetingsResponse.
	/// </summary>
	/// 
	// For this input XML:
	//	<responseData>
	//		<PlaceWareConfCenter>
	//			<ListMeetingsReply>
	//				<OptionList>
	//					<StringOption name="name" value="xxx" />
	//					<StringOption name="mid" value="xxx" />
	//					<StringOption name="title" value="xxx" />
	//					<StringOption name="owner" value="xxx" />
	//					<TimeOption name="startTime" value="xxx" />
	//					<DurationOption name="duration" value="xxx" />
	//					<BooleanOption name="isOngoing" value="xxx" />
	//					<StringOption name="audiencePassword" value="xxx" />
	//					<StringOption name="presenterPassword" value="xxx" />
	//				</OptionList>
	//			</ListMeetingsReply>
	//		</PlaceWareConfCenter>
	//	</responseData>
	// the XSLT should transform it to:
	//	<root>
	//		<meeting name="xxx" mid="xxx" title="xxx" owner="xxx" 
	//				startTime="xxx" duration="xxx" isOngoing="xxx"
	//				audiencePassword="xxx" presenterPassword="xxx" />
	//	</root>
	// REMARKS:
	//		1.	Both XML input & output are treated as string
	//		2.	Input XML is not the entire LiveMeeting response,
	//			it must be wrapped in a root node

	internal class ListMeetingsResponse : BaseResponse
	{
		private DataSet _meetings;

		public ListMeetingsResponse()
		{
		}

		public string TransformedXML
		{
			get
			{
				StringBuilder strSb = new StringBuilder("<root>");
				XmlNodeList nodeList, nl;

				nodeList = responseData.DocumentElement.
					SelectNodes("//OptionList[not(StringOption[@name='opaque1'])]");

				foreach (XmlNode n in nodeList)
				{
					nl = n.SelectNodes(
						"StringOption|TimeOption|ApplicationSharingOption|BooleanOption|" +
						"DecimalOption|DurationOption|EmptyOption");

					strSb.Append("<meeting ");

					foreach (XmlNode xn in nl)
					{
						strSb.Append(string.Format(" {0}=\"{1}\" ",
							xn.Attributes["name"].Value,
							HttpUtility.HtmlEncode(xn.Attributes["value"].Value)));
					}
					strSb.Append(" />");								
				}
				strSb.Append("</root>");
				return strSb.ToString();
			}
		}

		public override DataTable Data
		{
			get
			{
				if(_meetings == null)
				{					
					_meetings = new DataSet("Meetings");

					StringReader strRdrXMLTransform = new StringReader(TransformedXML);
					_meetings.ReadXml(strRdrXMLTransform, XmlReadMode.InferSchema);

					if(_meetings.Tables.Count > 0)
					{
						_meetings.Tables[0].PrimaryKey 
							= new DataColumn[]{_meetings.Tables[0].Columns["mid"]};
					}
				}
				if(_meetings.Tables.Count > 0)
				{
					return _meetings.Tables[0];
				}
				return null;
			}
		}		
	}
}
