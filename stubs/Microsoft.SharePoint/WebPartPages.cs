// Stand-in for the SharePoint host (Microsoft.SharePoint.WebPartPages): only the members the web
// parts call. It does the host's work in memory: the part menu, the tool pane, stored properties
// (shared, and personal per user), the part cache and the shared or personal view.
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
	public enum Storage { None, Personal, Shared }

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class WebPartStorageAttribute : Attribute
	{
		public readonly Storage Storage;

		public WebPartStorageAttribute(Storage storage)
		{
			Storage = storage;
		}
	}

	public class WebPartPageUserException : Exception
	{
		public WebPartPageUserException(string message) : base(message)
		{
		}
	}

	public class MenuItem
	{
		public readonly string Caption;
		public readonly string ID;
		public bool Enabled = true;
		internal readonly EventHandler Click;

		public MenuItem(string caption, string id, EventHandler click)
		{
			Caption = caption;
			ID = id;
			Click = click;
		}
	}

	public class MenuItemCollection : CollectionBase
	{
		public void Add(MenuItem item)
		{
			List.Add(item);
		}

		public void Insert(int index, MenuItem item)
		{
			List.Insert(index, item);
		}
	}

	public class WebPartMenu
	{
		public readonly MenuItemCollection MenuItems = new MenuItemCollection();
	}

	/// <summary>
	/// A part of the tool pane. The host adds it to the page, so Page and validation work.
	/// </summary>
	public abstract class ToolPart : Control, INamingContainer
	{
		public string Title = string.Empty;

		public virtual void ApplyChanges()
		{
		}

		public virtual void SyncChanges()
		{
		}

		public virtual void CancelChanges()
		{
		}

		internal void Prepare()
		{
			EnsureChildControls();
		}

		protected virtual void RenderToolPart(HtmlTextWriter output)
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<fieldset class=\"ms-ToolPart\"><legend>" + HttpUtility.HtmlEncode(Title) + "</legend>");
			RenderToolPart(writer);
			writer.Write("</fieldset>");
		}
	}

	/// <summary>Appearance settings of a part; this host has none to offer.</summary>
	public class WebPartToolPart : ToolPart
	{
		public WebPartToolPart()
		{
			Title = "Appearance";
		}
	}

	/// <summary>Shows a part's browsable custom properties; the parts here have none.</summary>
	public class CustomPropertyToolPart : ToolPart
	{
		public CustomPropertyToolPart()
		{
			Title = "Miscellaneous";
		}
	}

	public abstract class WebPart : Control, INamingContainer, IPostBackEventHandler
	{
		private const string ToolPaneField = "MSO_ToolPane";
		/// <summary>
		/// Stored properties last here only while the application domain runs; SharePoint keeps
		/// them in the site's content database.
		/// </summary>
		private static readonly Hashtable _store = new Hashtable();

		private WebPartMenu _menu = null;
		private PlaceHolder _toolPane = null;

		public string Title = null;
		public bool SaveProperties = false;

		public WebPartMenu WebPartMenu
		{
			get { return _menu; }
		}

		/// <summary>Where the site serves the part assembly's web resources.</summary>
		public string ClassResourcePath
		{
			get { return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/wpresources/" + GetType().Assembly.GetName().Name; }
		}

		public Storage EffectiveStorage
		{
			get { return string.Compare(Context.Request.QueryString["PageView"], "Personal", true) == 0 ? Storage.Personal : Storage.Shared; }
		}

		public virtual void CreateWebPartMenu()
		{
			string caption = EffectiveStorage == Storage.Shared ? "Modify Shared Web Part" : "Modify My Web Part";
			// Only the edit item is added; SharePoint's part menu also has items such as Minimize,
			// Close and Export.
			_menu.MenuItems.Add(new MenuItem(caption, "MSOMenu_Edit", new EventHandler(OpenToolPane)));
		}

		public virtual ToolPart[] GetToolParts()
		{
			return new ToolPart[] { new WebPartToolPart(), new CustomPropertyToolPart() };
		}

		protected virtual void RenderWebPart(HtmlTextWriter output)
		{
			RenderChildren(output);
		}

		protected void PartCacheWrite(Storage storage, string key, object value, TimeSpan timeout)
		{
			// Always uses the application's ASP.NET cache; SharePoint can also be set in
			// web.config to keep the part cache in its database.
			HttpRuntime.Cache.Insert(CacheKey(storage, key), value, null, DateTime.UtcNow.Add(timeout), Cache.NoSlidingExpiration);
		}

		protected object PartCacheRead(Storage storage, string key)
		{
			return HttpRuntime.Cache[CacheKey(storage, key)];
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Apply(SharedKey);
			if (EffectiveStorage == Storage.Personal) Apply(PersonalKey);
			Page.InitComplete += new EventHandler(PageInitComplete);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Page.ClientScript.GetPostBackEventReference(this, string.Empty);
		}

		protected override void OnUnload(EventArgs e)
		{
			if (SaveProperties)
			{
				StoreProperties();
			}
			base.OnUnload(e);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			EnsureMenu();
			writer.Write("<table class=\"ms-WPFrame\" width=\"100%\"><tr><td class=\"ms-WPTitle\"><b>{0}</b> <span class=\"ms-WPMenu\">", HttpUtility.HtmlEncode(Title == null ? GetType().Name : Title));
			foreach (MenuItem item in _menu.MenuItems)
			{
				if (item.Enabled)
				{
					writer.Write("[<a id=\"{0}_{1}\" href=\"{2}\">{3}</a>] ", ClientID, item.ID, Page.ClientScript.GetPostBackClientHyperlink(this, "menu:" + item.ID), HttpUtility.HtmlEncode(item.Caption));
				}
				else
				{
					writer.Write("[<span id=\"{0}_{1}\" class=\"ms-disabled\">{2}</span>] ", ClientID, item.ID, HttpUtility.HtmlEncode(item.Caption));
				}
			}
			writer.Write("</span></td></tr><tr><td valign=\"top\">");
			RenderWebPart(writer);
			writer.Write("</td>");
			if (_toolPane != null && _toolPane.Visible)
			{
				writer.Write("<td class=\"ms-ToolPane\" valign=\"top\" width=\"300\"><input type=\"hidden\" name=\"{0}\" value=\"{1}\">", ToolPaneField, UniqueID);
				_toolPane.RenderControl(writer);
				writer.Write("</td>");
			}
			writer.Write("</tr></table>");
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			EnsureMenu();
			foreach (MenuItem item in _menu.MenuItems)
			{
				if ("menu:" + item.ID == eventArgument && item.Enabled && item.Click != null)
				{
					item.Click(this, EventArgs.Empty);
				}
			}
		}

		private void EnsureMenu()
		{
			if (_menu == null)
			{
				_menu = new WebPartMenu();
				CreateWebPartMenu();
			}
		}

		private void PageInitComplete(object sender, EventArgs e)
		{
			// A tool pane posted back is opened again before its post data is loaded.
			if (Page.Request.Form[ToolPaneField] == UniqueID)
			{
				OpenToolPane(this, EventArgs.Empty);
			}
		}

		private void OpenToolPane(object sender, EventArgs e)
		{
			if (_toolPane != null)
			{
				_toolPane.Visible = true;
				return;
			}
			_toolPane = new PlaceHolder();
			_toolPane.ID = "ToolPane";
			Controls.Add(_toolPane);
			ToolPart[] parts = GetToolParts();
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i].ID = "ToolPart" + i;
				_toolPane.Controls.Add(parts[i]);
				parts[i].Prepare();
			}
			Button ok = new Button();
			ok.ID = "ToolPaneOk";
			ok.Text = "OK";
			ok.Click += new EventHandler(ApplyToolPane);
			_toolPane.Controls.Add(ok);
			Button cancel = new Button();
			cancel.ID = "ToolPaneCancel";
			cancel.Text = "Cancel";
			cancel.CausesValidation = false;
			cancel.Click += new EventHandler(CancelToolPane);
			_toolPane.Controls.Add(cancel);
		}

		/// <summary>The OK button has validated the page before this runs.</summary>
		private void ApplyToolPane(object sender, EventArgs e)
		{
			foreach (Control control in _toolPane.Controls)
			{
				if (control is ToolPart)
				{
					((ToolPart) control).ApplyChanges();
				}
			}
			if (Page.IsValid)
			{
				SaveProperties = true;
				_toolPane.Visible = false;
			}
		}

		private void CancelToolPane(object sender, EventArgs e)
		{
			foreach (Control control in _toolPane.Controls)
			{
				if (control is ToolPart)
				{
					((ToolPart) control).CancelChanges();
				}
			}
			_toolPane.Visible = false;
		}

		private string SharedKey
		{
			get { return Page.AppRelativeVirtualPath + "|" + UniqueID; }
		}

		private string PersonalKey
		{
			get { return SharedKey + "|" + SPWeb.CurrentUserName; }
		}

		private string CacheKey(Storage storage, string key)
		{
			return "MSO|" + (storage == Storage.Personal ? PersonalKey : SharedKey) + "|" + key;
		}

		private void Apply(string key)
		{
			lock (_store)
			{
				Hashtable values = (Hashtable) _store[key];
				if (values != null)
				{
					foreach (DictionaryEntry entry in values)
					{
						GetType().GetProperty((string) entry.Key).SetValue(this, entry.Value, null);
					}
				}
			}
		}

		/// <summary>
		/// In the shared view every stored property is saved for all users; in the personal view
		/// only the personal ones, for this user. The part's cache is dropped, as its data may
		/// depend on what changed.
		/// </summary>
		private void StoreProperties()
		{
			bool shared = EffectiveStorage == Storage.Shared;
			lock (_store)
			{
				string key = shared ? SharedKey : PersonalKey;
				Hashtable values = (Hashtable) _store[key];
				if (values == null)
				{
					values = new Hashtable();
					_store[key] = values;
				}
				foreach (PropertyInfo property in GetType().GetProperties())
				{
					WebPartStorageAttribute storage = (WebPartStorageAttribute) Attribute.GetCustomAttribute(property, typeof(WebPartStorageAttribute));
					if (storage != null && (shared || storage.Storage == Storage.Personal))
					{
						values[property.Name] = property.GetValue(this, null);
					}
				}
			}
			ArrayList stale = new ArrayList();
			foreach (DictionaryEntry entry in HttpRuntime.Cache)
			{
				if (((string) entry.Key).StartsWith("MSO|" + SharedKey + "|"))
				{
					stale.Add(entry.Key);
				}
			}
			foreach (string key in stale)
			{
				HttpRuntime.Cache.Remove(key);
			}
			SaveProperties = false;
		}
	}
}
