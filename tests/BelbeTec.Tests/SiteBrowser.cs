using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace BelbeTec.Tests
{
	/// <summary>
	/// Uses the example site (example/run) as a browser would: posts its form back with the
	/// fields the page holds, the way __doPostBack and the buttons do.
	/// </summary>
	public class SiteBrowser
	{
		public const string Site = "http://127.0.0.1:8080/";
		public string Html = string.Empty;
		private string _url;

		public static void SetLiveMeetingUser(string id)
		{
			Fetch("http://127.0.0.1:8081/_user?id=" + id, null);
		}

		public SiteBrowser Open(string page)
		{
			_url = Site + page;
			Html = Fetch(_url, null);
			return this;
		}

		/// <summary>Raises a postback event, as a link made by __doPostBack does.</summary>
		public SiteBrowser PostBack(string target, string argument, params string[] fields)
		{
			return Submit(new[] { "__EVENTTARGET", target, "__EVENTARGUMENT", argument }.Concat(fields).ToArray());
		}

		/// <summary>Clicks the submit button with this name.</summary>
		public SiteBrowser Click(string button, params string[] fields)
		{
			return Submit(new[] { button, "clicked" }.Concat(fields).ToArray());
		}

		/// <summary>Posts the form; the given name/value pairs replace the page's values.</summary>
		public SiteBrowser Submit(params string[] fields)
		{
			var values = new List<KeyValuePair<string, string>>();
			foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
			{
				string type = Attr(input.Value, "type") ?? "text", name = Attr(input.Value, "name");
				bool include = type == "text" || type == "hidden" || ((type == "checkbox" || type == "radio") && input.Value.Contains("checked"));
				if (name != null && include && !Named(fields, name))
				{
					values.Add(new KeyValuePair<string, string>(name, Attr(input.Value, "value") ?? "on"));
				}
			}
			foreach (Match select in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				Match option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*>");
				if (!option.Success) option = Regex.Match(select.Groups[2].Value, "<option[^>]*>");
				if (option.Success && !Named(fields, select.Groups[1].Value))
				{
					values.Add(new KeyValuePair<string, string>(select.Groups[1].Value, Attr(option.Value, "value")));
				}
			}
			for (int i = 0; i < fields.Length; i += 2)
			{
				if (fields[i + 1] != null) values.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
			}
			string action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value;
			_url = new Uri(new Uri(_url), HttpUtility.HtmlDecode(action)).ToString();
			Html = Fetch(_url, string.Join("&", values.Select(v => HttpUtility.UrlEncode(v.Key) + "=" + HttpUtility.UrlEncode(v.Value))));
			return this;
		}

		/// <summary>The cells of the rows of a web part's list, title first.</summary>
		public List<string> Titles(string part)
		{
			string content = Regex.Match(Html, "id=\"" + part + "_MSOMenu_Edit\".*?</table>\\s*</td>", RegexOptions.Singleline).Value;
			return Regex.Matches(content, "<tr class=\"rapidRow\">(?:<td><input[^>]*></td>)?<td>([^<]*)</td>").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();
		}

		/// <summary>Opens a part's tool pane from its menu and presses OK with the given settings.</summary>
		public SiteBrowser ApplyToolPane(string part, params string[] settings)
		{
			PostBack(part, "menu:MSOMenu_Edit");
			return Click(part + "$ToolPaneOk", settings.Select((v, i) => i % 2 == 0 ? part + "$ToolPart0$" + v : v).ToArray());
		}

		/// <summary>The rows of a list shown on the site's list page, as cell texts.</summary>
		public static List<string[]> ListRows(string title)
		{
			string html = Fetch(Site + "Lists.aspx", null);
			string table = Regex.Match(html, "<h2>" + HttpUtility.HtmlEncode(title) + "</h2>.*?</table>", RegexOptions.Singleline).Value;
			return Regex.Matches(table, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
				.Select(r => Regex.Matches(r.Groups[1].Value, "<t[dh]>([^<]*)</t[dh]>").Cast<Match>().Select(c => HttpUtility.HtmlDecode(c.Groups[1].Value)).ToArray()).ToList();
		}

		private static bool Named(string[] fields, string name)
		{
			for (int i = 0; i < fields.Length; i += 2)
			{
				if (fields[i] == name) return true;
			}
			return false;
		}

		private static string Attr(string tag, string name)
		{
			Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		private static string Fetch(string url, string form)
		{
			using (var client = new WebClient())
			{
				client.Proxy = null;
				client.Encoding = Encoding.UTF8;
				if (form == null) return client.DownloadString(url);
				client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				return client.UploadString(url, form);
			}
		}
	}
}
