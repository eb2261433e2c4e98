using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace BelbeTec.Business.LiveMeeting
{
	/// <summary>
	/// Summary description for ListRecordingsResponse.
	/// </summary>
	/// 
	// For this input XML:
	//	<responseData>
	//		<PlaceWareConfCenter>
	//			<ListRecordingsReply>
	//				<OptionList>
	//					<StringOption name="name" value="xxx" />
	//					<StringOption name="reid" value="xxx" />
	//					<StringOption name="title" value="xxx" />
	//					<StringOption name="owner" value="xxx" />
	//					<TimeOption name="startTime" value="xxx" />
	//					<DurationOption name="duration" value="xxx" />
	//					<StringOption name="password" value="xxx" />
	//				</OptionList>
	//			</ListRecordingsReply>
	//		</PlaceWareConfCenter>
	//	</responseData>
	// the XSLT should transform it to:
	//	<root>
	//		<recording name="xxx" reid="xxx" title="xxx" owner="xxx" 
	//				startTime="xxx" duration="xxx" password="xxx" />
	//	</root>
	// REMARKS:
	//		1.	Both XML input & output are treated as string
	//		2.	Input XML is not the entire LiveMeeting response,
	//			it must be wrapped in a root node

	internal class ListRecordingsResponse : BaseResponse
	{
		private DataSet _recordings;

		public ListRecordingsResponse()
		{
		}

		public string TransformedXML
		{
			get
			{
				// This is a temp fix for getting rid of OneClick ListRecordings EmptyNode
				// from the response, As a more of a generic nature we should be removing all empty nodes
				// from the response,
				StringBuilder strSb = new StringBuilder("<root>");
				XmlNodeList  nodeList,nl;

				nodeList = responseData.DocumentElement.
					SelectNodes("//OptionList[not(StringOption[@name='opaque1'])]");

				foreach(XmlNode n in nodeList)
				{
					nl = n.SelectNodes(
						"StringOption|TimeOption|ApplicationSharingOption|BooleanOption|" +
						"DecimalOption|DurationOption|EmptyOption");
					
					strSb.Append("<recording ");

					foreach(XmlNode xn in nl)
					{
						strSb.Append(String.Format(" {0}=\"{1}\" ", 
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
				if(_recordings == null)
				{					
					_recordings = new DataSet("Recordings");

					StringReader strRdrXMLTransform = new StringReader(TransformedXML);
					_recordings.ReadXml(strRdrXMLTransform, XmlReadMode.InferSchema);

					if(_recordings.Tables.Count > 0)
					{
						_recordings.Tables[0].PrimaryKey 
							= new DataColumn[]{_recordings.Tables[0].Columns["reid"]};
					}
				}
				if(_recordings.Tables.Count > 0)
				{
					return _recordings.Tables[0];
				}
				return null;
			}
		}
	}
}
