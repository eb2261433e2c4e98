// Stand-in for the SharePoint object model (Microsoft.SharePoint): the site's lists, fields and
// items, held in memory for the life of the web application. Who is signed in and who
// administers the site are the appSettings "SharePoint.CurrentUser" and
// "SharePoint.SiteAdministrators" (comma separated) of the site. Only an administrator may
// change the site's lists; anyone may add items.
using System;
using System.Collections;
using System.Configuration;
using System.Web;

namespace Microsoft.SharePoint
{
	public enum SPFieldType { Text, DateTime, URL }

	public enum SPListTemplateType { Events = 106 }

	public class SPUser
	{
		public readonly bool IsSiteAdmin;

		internal SPUser(bool isSiteAdmin)
		{
			IsSiteAdmin = isSiteAdmin;
		}
	}

	public class SPWeb
	{
		internal static readonly SPWeb Site = new SPWeb();

		public readonly SPListCollection Lists;

		private SPWeb()
		{
			Lists = new SPListCollection(this);
		}

		internal static string CurrentUserName
		{
			get { return ConfigurationManager.AppSettings["SharePoint.CurrentUser"]; }
		}

		public SPUser CurrentUser
		{
			get
			{
				string admins = "," + ConfigurationManager.AppSettings["SharePoint.SiteAdministrators"] + ",";
				return new SPUser(admins.IndexOf("," + CurrentUserName + ",") >= 0);
			}
		}

		internal void CheckCanManageLists()
		{
			if (!CurrentUser.IsSiteAdmin)
			{
				throw new UnauthorizedAccessException("Access denied: " + CurrentUserName + " may not change the lists of this site.");
			}
		}
	}

	public class SPListCollection : IEnumerable
	{
		private readonly SPWeb _web;
		private readonly ArrayList _lists = ArrayList.Synchronized(new ArrayList());

		internal SPListCollection(SPWeb web)
		{
			_web = web;
		}

		public SPList this[Guid id]
		{
			get
			{
				foreach (SPList list in ToArray())
				{
					if (list.ID == id)
					{
						return list;
					}
				}
				throw new ArgumentException("No list with the id " + id + " exists in this site.");
			}
		}

		public Guid Add(string title, string description, SPListTemplateType template)
		{
			_web.CheckCanManageLists();
			SPList list = new SPList(_web, title, description, template);
			_lists.Add(list);
			return list.ID;
		}

		public void Delete(Guid id)
		{
			_web.CheckCanManageLists();
			_lists.Remove(this[id]);
		}

		private SPList[] ToArray()
		{
			return (SPList[]) _lists.ToArray(typeof(SPList));
		}

		public IEnumerator GetEnumerator()
		{
			return ToArray().GetEnumerator();
		}
	}

	public class SPList
	{
		public readonly Guid ID = Guid.NewGuid();
		public readonly string Title;
		public readonly SPListTemplateType BaseTemplate;
		public readonly SPFieldCollection Fields;
		public readonly SPListItemCollection Items;

		/// <summary>
		/// The description argument is not kept, and an events list gets only Title, EventDate,
		/// EndDate and Location. SharePoint stores the description and gives an events list more
		/// fields, such as Description.
		/// </summary>
		internal SPList(SPWeb web, string title, string description, SPListTemplateType template)
		{
			Title = title;
			BaseTemplate = template;
			Fields = new SPFieldCollection(web);
			Items = new SPListItemCollection(this);
			Fields.Create("Title", "Title");
			if (template == SPListTemplateType.Events)
			{
				Fields.Create("EventDate", "Begin");
				Fields.Create("EndDate", "End");
				Fields.Create("Location", "Location");
			}
		}
	}

	public class SPField
	{
		private readonly SPWeb _web;
		private string _title;
		private string _newTitle;
		public readonly string InternalName;

		internal SPField(SPWeb web, string internalName, string title)
		{
			_web = web;
			InternalName = internalName;
			_title = _newTitle = title;
		}

		/// <summary>The display name; a new one takes effect on Update.</summary>
		public string Title
		{
			get { return _title; }
			set { _newTitle = value; }
		}

		public void Update()
		{
			_web.CheckCanManageLists();
			_title = _newTitle;
		}
	}

	public class SPFieldCollection : IEnumerable
	{
		private readonly SPWeb _web;
		private readonly ArrayList _fields = new ArrayList();

		internal SPFieldCollection(SPWeb web)
		{
			_web = web;
		}

		/// <summary>True when a field has this display name or internal name.</summary>
		public bool ContainsField(string name)
		{
			return Find(name) != null;
		}

		public string Add(string name, SPFieldType type, bool required)
		{
			_web.CheckCanManageLists();
			if (ContainsField(name))
			{
				throw new ArgumentException("A field with the name " + name + " already exists.");
			}
			// The type and required arguments are ignored; SharePoint creates the field with that
			// type and required setting.
			return Create(name, name).InternalName;
		}

		internal SPField Create(string internalName, string title)
		{
			SPField field = new SPField(_web, internalName, title);
			_fields.Add(field);
			return field;
		}

		internal SPField Find(string name)
		{
			foreach (SPField field in _fields)
			{
				if (field.Title == name || field.InternalName == name)
				{
					return field;
				}
			}
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return _fields.GetEnumerator();
		}
	}

	public class SPListItemCollection : IEnumerable
	{
		private readonly SPList _list;
		private readonly ArrayList _items = ArrayList.Synchronized(new ArrayList());

		internal SPListItemCollection(SPList list)
		{
			_list = list;
		}

		/// <summary>A new item; it joins the list on Update.</summary>
		public SPListItem Add()
		{
			return new SPListItem(_list);
		}

		internal void Commit(SPListItem item)
		{
			if (!_items.Contains(item))
			{
				_items.Add(item);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _items.ToArray().GetEnumerator();
		}
	}

	public class SPListItem
	{
		private readonly SPList _list;
		private readonly Hashtable _values = Hashtable.Synchronized(new Hashtable());

		internal SPListItem(SPList list)
		{
			_list = list;
		}

		/// <summary>A field's value, by display name or internal name.</summary>
		public object this[string fieldName]
		{
			get { return _values[Field(fieldName)]; }
			set { _values[Field(fieldName)] = value; }
		}

		public void Update()
		{
			_list.Items.Commit(this);
		}

		private string Field(string fieldName)
		{
			SPField field = _list.Fields.Find(fieldName);
			if (field == null)
			{
				throw new ArgumentException("Value does not fall within the expected range: no field " + fieldName);
			}
			return field.InternalName;
		}
	}
}

namespace Microsoft.SharePoint.WebControls
{
	public class SPControl
	{
		/// <summary>The site of the request; this host serves one.</summary>
		public static SPWeb GetContextWeb(HttpContext context)
		{
			// The context argument is ignored and the one shared site is returned; SharePoint
			// returns the site that the request's URL addresses.
			return SPWeb.Site;
		}
	}
}
