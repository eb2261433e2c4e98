using System;
using System.Configuration.Install;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.IO;
using System.DirectoryServices;
using System.Xml;

namespace BelbeTec.Installer {

	#region Installer

	/// <summary>
	/// Custom installer class.
	/// Adds custom permissions for the Live Meeting web parts for
	/// the virtual sites passed in the VSPARAM parameter.
	/// </summary>
	[System.ComponentModel.RunInstallerAttribute(true)]
	public class AddCasPerms : System.Configuration.Install.Installer
	{
		#region Member Variables

		private CasEditor _editor = null;
		private Hashtable _webSiteMappings = new Hashtable();
		private NameValueCollection _webConfigPolicyConfigPairs = new NameValueCollection();
		private NameValueCollection _oldPolicyNewPolicyConfigPairs = new NameValueCollection();

		#endregion

		#region Constructor

		public AddCasPerms()
		{
		}

		#endregion 

		#region Overridden Methods

		protected override void OnAfterInstall(System.Collections.IDictionary savedState)
		{
			base.OnAfterInstall (savedState);
			// A missing VSPARAM gives null, which makes ParseServerBindings throw inside the try
			// below.
			string serverBindings = Context.Parameters["VSPARAM"];

			_editor = new CasEditor();

			try
			{
				// The server bindings passed to this installer will look somthing like this:
				// "server1:80;server2:8080"
				NameValueCollection serverPorts = ParseServerBindings(serverBindings);

				foreach(string serverName in serverPorts.Keys)
				{
					// One entry per port. Several ports arrive comma-joined when the same server
					// was named more than once.
					string[] serverPortStrings = serverPorts[serverName].Split(new char[]{','});

					foreach(string serverPortString in serverPortStrings)
					{
						// Determine the WebSite ADSI path
						string adsiPath = _editor.GetAdsiPath(serverName, int.Parse(serverPortString));

						if (adsiPath == null)
							throw new ApplicationException("could not determine adsi path for " + serverName + ":" + serverPortString);
						
						string directoryPath = _editor.GetDirectoryPath(adsiPath + "/ROOT");

						if (directoryPath == null)
							throw new ApplicationException("could not determine directory path for " + adsiPath + "/ROOT");

						string policyPath = _editor.GetPolicyFileLocation(directoryPath + "\\web.config");

						if (policyPath == null)
							throw new ApplicationException("could not determine policy file location for " + directoryPath + "\\web.config");

						// Hashtable.Add throws on a key it already holds, so a site listed twice
						// ends the resolve loop here and sends control to the catch below.
						_webSiteMappings.Add(directoryPath + "\\web.config", "http://" + serverName + ":" + serverPortString);
						_webConfigPolicyConfigPairs.Add(directoryPath + "\\web.config", policyPath);
						// Clears the read-only flag so that the later Save calls on this
						// web.config can write to it.
						File.SetAttributes(directoryPath + "\\web.config", File.GetAttributes(directoryPath + "\\web.config") & ~FileAttributes.ReadOnly);
					}
				}
			}
			catch
			{
				MessageBox.Show("An unexpected error occurred during CAS update.  No files have been modified.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				_webConfigPolicyConfigPairs.Clear();
			}

			// The collection holds every site only when all of them were resolved; after a failure
			// it is empty. Each one is updated on its own, so one failure does not stop the others.
			foreach(string webConfigPath in _webConfigPolicyConfigPairs.Keys)
			{
				UpdatePolicyFile(webConfigPath, _webConfigPolicyConfigPairs[webConfigPath]);
			}

			// The dialog appears only if at least one site was recorded as failed.
			_editor.Validator.ShowValidationDialog();
		}

		#endregion

		#region Policy File Editing Methods

		/// <summary>
		/// Updates the permission set xml files and web.config for the given
		/// web site.
		/// </summary>
		private void UpdatePolicyFile(string webConfigLocation_, string policyLocation_)
		{
			try
			{
				// Back up the web.config
				_editor.BackupFile(webConfigLocation_);

				// If we havent edited permissions for this policy file (multiple web.configs
				// can reference the same policy file), go ahead and edit it.
				string newCustomPolicyFileName = _oldPolicyNewPolicyConfigPairs[policyLocation_];
				
				if (newCustomPolicyFileName == null)
				{
					// We store our custom permissions in a unique policy file that derives
					// from the existing policy file.  We need a new name.
					newCustomPolicyFileName = _editor.CopyFile(policyLocation_, _editor.GetUniqueFilename(_editor.GetBaseDirectory(policyLocation_),"wss_custom.config"));
					
					string installDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Live Meeting 2005 Web Parts";
					
					// Insert and run these methods in this order
					_editor.InsertPermissionSet(installDir + "\\BelbeTecPermissionSet.xml", newCustomPolicyFileName);			
					_editor.InsertCodeGroup(installDir + "\\BelbeTecCodeGroup.xml", newCustomPolicyFileName);
					
					// Keep track of the fact that we did this once so we dont do it again
					// for a site that references the same policy file.
					_oldPolicyNewPolicyConfigPairs[policyLocation_] = newCustomPolicyFileName;
				}
								
				// The WSS_Custom trust level has to be declared in securityPolicy before
				// trust/@level is switched to it.
				_editor.InsertLevel(webConfigLocation_, "WSS_Custom", newCustomPolicyFileName);	
				_editor.ChangeCurrentLevel(webConfigLocation_, "WSS_Custom");
			}
			catch
			{
				// Something went wrong, revert back to the old web.config
				_editor.RestoreFile(webConfigLocation_);				

				_editor.Validator.AddFailedWebSite((string)_webSiteMappings[webConfigLocation_]);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Parses server bindings in the form of:
		/// hostname1:80;hostname2:8080
		/// </summary>
		private NameValueCollection ParseServerBindings(string serverBindings_)
		{
			NameValueCollection ret = new NameValueCollection();
			// Splitting on both separators gives alternating name and port, e.g.
			// "server1:80;server2:8080" becomes [server1, 80, server2, 8080]. An odd count makes
			// bindings[i+1] throw.
			string[] bindings = serverBindings_.Split(new char[]{':',';'});

			for (int i = 0; i < bindings.Length; i += 2)
			{
				// NameValueCollection.Add with a name that is already present keeps both values as
				// one comma-joined string, e.g. "srv:80;srv:81" gives srv = "80,81".
				// OnAfterInstall splits on ',' for this reason.
				ret.Add(bindings[i],bindings[i+1]);
			}

			return ret;
		}

		#endregion

	}

	#endregion

	#region CasEditor

	/// <summary>
	/// Provides methods to modify the CAS level of a web site.
	/// </summary>
	public class CasEditor
	{
		#region Member Variables

		private CasEditorValidation _validator = new CasEditorValidation();

		#endregion

		#region Constructors

		public CasEditor(){}

		#endregion

		#region Public Properties

		/// <summary>
		/// Encapsulates validation of changes to web.config files.
		/// </summary>
		public CasEditorValidation Validator
		{
			get
			{
				return _validator;
			}
		}


		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the ADSI path of the web site on serverName_ that is bound to serverPort_.
		/// </summary>
		public string GetAdsiPath(string serverName_, int serverPort_)
		{
			DirectoryEntry webServer = new DirectoryEntry("IIS://" + serverName_ + "/W3SVC");

			foreach(DirectoryEntry c in webServer.Children)
			{
				if (c.SchemaClassName != "IIsWebServer")
					continue;

				// Match the server bindings port number to the passed in port number.
				string[] serverBindings = ((string)c.Properties["ServerBindings"][0]).Split(new char[]{':'});
				bool secureBinding = false;

				try
				{
					// A site without SecureBindings has an empty property value collection, so [0]
					// throws ArgumentOutOfRangeException. That is caught below and treated as no
					// secure binding.
					string[] tmp = ((string)c.Properties["SecureBindings"][0]).Split(new char[]{':'});
					if (int.Parse(tmp[1]) == serverPort_)
					{
						secureBinding = true;
					}
				}
				catch(System.ArgumentOutOfRangeException){}

				if (int.Parse(serverBindings[1]) == serverPort_ || secureBinding)
				{
					// Found the server.  Return its ADSI path.
					return c.Path;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the phsyical path for an ADSI path.
		/// </summary>
		public string GetDirectoryPath(string adsiPath_)
		{
			string ret = null;
			DirectoryEntry adsiPath = new DirectoryEntry(adsiPath_);
			try
			{
				// The Path property of the ROOT virtual directory is the physical folder. Any
				// failure leaves ret null, and the caller turns that into an error.
				ret = (string)adsiPath.Properties["Path"][0];
			}
			catch{}

			return ret;
		}

		/// <summary>
		/// Gets the location for the CAS policy file location for the given 
		/// web site/trust level.
		/// </summary>
		public string GetPolicyFileLocation(string webConfigPath_)
		{
			string policyTrustLevel = null;
			string policyFileLocation = null;

			XmlDocument webConfig = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while loading.
			webConfig.XmlResolver = null;
			webConfig.Load(webConfigPath_);

			// Get the configured trust level name
			XmlNode trust = webConfig.SelectSingleNode("//configuration/system.web/trust");

			if (trust != null)
			{
				foreach(XmlAttribute attr in trust.Attributes)
				{
					if (attr.Name == "level" )
					{
						policyTrustLevel = attr.Value;
					}
				}
			}

			// Get the configured policy file for the configured trust level			
			XmlNode securityPolicy = webConfig.SelectSingleNode("//configuration/system.web/securityPolicy");

			if (securityPolicy != null)
			{
				XmlAttribute levelAttribute;

				foreach(XmlNode level in securityPolicy.ChildNodes)
				{
					levelAttribute = level.Attributes["name"];
					
					// If there is no trust element, policyTrustLevel stays null. An attribute
					// value is never null, so nothing matches and the method returns null.
					if (levelAttribute != null && levelAttribute.Value == policyTrustLevel)
					{
						levelAttribute = level.Attributes["policyFile"];
						
						if (levelAttribute != null )
						{
							policyFileLocation = levelAttribute.Value;
							break;
						}
					}
				}
			}

			return policyFileLocation;
		}

		/// <summary>
		/// Copies the original file to a file with the new filename in the same 
		/// directory that the original file resided.
		/// </summary>
		public string CopyFile(string fileLocation_, string newFilename_)
		{
			int lastIndexOfSlash = fileLocation_.LastIndexOf('\\');
			string baseDirectory = fileLocation_.Substring(0, lastIndexOfSlash + 1);
			string newPolicyFileLocation = baseDirectory + newFilename_;

			// Overwrite is true, so a file that is already at the target name is replaced.
			File.Copy(fileLocation_, newPolicyFileLocation, true);

			return newPolicyFileLocation;
		}

		/// <summary>
		/// Backs up the file to "(filename).BelbeTec".
		/// </summary>
		public string  BackupFile(string policyFileLocation_)
		{
			string ret = policyFileLocation_ + ".BelbeTec";
			// Overwrite is true, so each run replaces the previous backup with the current file.
			File.Copy(policyFileLocation_, ret, true);

			return ret;
		}

		/// <summary>
		/// Restore a file for path (policyFileLocation_) that was previously backed up.
		/// </summary>
		public void RestoreFile(string policyFileLocation_)
		{
			File.Copy(policyFileLocation_ + ".BelbeTec", policyFileLocation_, true);
		}
		
		/// <summary>
		/// Inserts the NamedPermissionSets from the given permission set XML file 
		/// into the policy fileat /configuration/mscorlib/security/policy/PolicyLevel[@version='1']/NamedPermissionSets.
		/// </summary>
		/// <param name="customPermissionSetXmlLocation_">path to the permission set xml file</param>
		/// <param name="policyFileLocation_">path to the policy file</param>
		public void InsertPermissionSet(string customPermissionSetXmlLocation_, string policyFileLocation_)
		{
			XmlDocument customPermissionSetXml = new XmlDocument();
			customPermissionSetXml.XmlResolver = null;
			customPermissionSetXml.PreserveWhitespace = true;
			customPermissionSetXml.Load(customPermissionSetXmlLocation_);

			XmlDocument policyFile = new XmlDocument();
			policyFile.XmlResolver = null;
			policyFile.Load(policyFileLocation_);

			XmlNode namedPermissionSets = policyFile.SelectSingleNode("//configuration/mscorlib/security/policy/PolicyLevel[@version='1']/NamedPermissionSets");

			// The check on the BelbeTec name keeps a second run from adding a duplicate
			// permission set. The file is saved only when something was added.
			if (namedPermissionSets != null && namedPermissionSets.SelectSingleNode("PermissionSet[@Name='BelbeTec']") == null)
			{
				namedPermissionSets.AppendChild(policyFile.ImportNode(customPermissionSetXml.DocumentElement, true));
				policyFile.Save(policyFileLocation_);
			}
		}

		/// <summary>
		/// Inserts the &lt;CodeGroup&gt; into the policy file.
		/// </summary>
		public void InsertCodeGroup(string codeGroupXmlLocation_, string policyFileLocation_)
		{
			XmlDocument customCodeGroup = new XmlDocument();
			customCodeGroup.XmlResolver = null;
			customCodeGroup.PreserveWhitespace = true;
			customCodeGroup.Load(codeGroupXmlLocation_);

			XmlDocument policyFile = new XmlDocument();
			policyFile.XmlResolver = null;
			policyFile.Load(policyFileLocation_);

			XmlNode rootCodeGroup = policyFile.SelectSingleNode("//configuration/mscorlib/security/policy/PolicyLevel[@version='1']/CodeGroup[@class='FirstMatchCodeGroup']");
			
			// The same idempotence check as for the permission set. A root without the
			// FirstMatchCodeGroup class leaves the file untouched.
			if (rootCodeGroup != null && rootCodeGroup.SelectSingleNode("CodeGroup[@PermissionSetName='BelbeTec']") == null)
			{
				// Put this one right after the first child of the root <FirstMatchCodeGroup>.
				XmlNode firstNode = rootCodeGroup.FirstChild;
				// With a null reference node, InsertAfter places the new node at the start of the
				// root group.
				rootCodeGroup.InsertAfter(policyFile.ImportNode(customCodeGroup.DocumentElement, true), firstNode);
				
				// Save the document
				policyFile.Save(policyFileLocation_);
			}
		}

		/// <summary>
		/// Inserts a new &lt;trustLevel&gt; entry into the configuration/system.web/securityPolicy
		/// node in a web.config file.
		/// </summary>
		public void InsertLevel(string webConfigLocation_, string level_, string policyLocation_)
		{
			XmlDocument webConfig = new XmlDocument();
			webConfig.XmlResolver = null;
			webConfig.PreserveWhitespace = true;
			webConfig.Load(webConfigLocation_);

			// If we already added a trust level ourselves, just use the new policy location,
			// othrwise add a new trust level entry.
			XmlNode trustLevel = webConfig.SelectSingleNode("//configuration/system.web/securityPolicy/trustLevel[@name='WSS_Custom']");

			if (trustLevel != null)
			{
				// A WSS_Custom entry left by an earlier run is repointed at the new policy file
				// instead of being duplicated.
				trustLevel.Attributes["policyFile"].Value = policyLocation_;
			}
			else
			{
				XmlNode securityPolicy = webConfig.SelectSingleNode("//configuration/system.web/securityPolicy");

				if (securityPolicy != null)
				{
					XmlElement newTrustLevel = webConfig.CreateElement("trustLevel");
					XmlAttribute nameAttribute = webConfig.CreateAttribute("name");

					nameAttribute.Value = level_;
					newTrustLevel.Attributes.Append(nameAttribute);

					nameAttribute = webConfig.CreateAttribute("policyFile");
					nameAttribute.Value = policyLocation_;
					newTrustLevel.Attributes.Append(nameAttribute);

					securityPolicy.AppendChild(newTrustLevel);
				}
				else
				{
					throw new ApplicationException("cannot find the 'securityPolicy' element");
				}
			}
			
			webConfig.Save(webConfigLocation_);
		}

		/// <summary>
		/// Sets the 'level' attribute in the configuration/system.web/trust
		/// node of a web.config file.
		/// </summary>
		public void ChangeCurrentLevel(string webConfigLocation_, string level_)
		{
			XmlDocument webConfig = new XmlDocument();
			webConfig.XmlResolver = null;
			webConfig.PreserveWhitespace = true;
			webConfig.Load(webConfigLocation_);

			XmlNode trust = webConfig.SelectSingleNode("//configuration/system.web/trust");

			if (trust != null)
			{
				XmlAttribute levelAttribute = trust.Attributes["level"];

				// Only an existing level attribute is changed. The document is saved either way.
				if (levelAttribute != null)
				{
					levelAttribute.Value = level_;
				}
			}

			webConfig.Save(webConfigLocation_);
		}

		/// <summary>
		/// Gets the directory part, including the trailing backslash, of a file path.
		/// </summary>
		public string GetBaseDirectory(string path_)
		{
			int lastSlash = path_.LastIndexOf('\\');
			// A path with no backslash gives lastSlash = -1 and so returns an empty string.
			return path_.Substring(0,lastSlash + 1);
		}

		/// <summary>
		/// Gets a unique filename for a given directory. 
		/// </summary>
		public string GetUniqueFilename(string directory_, string suggestedName_)
		{
			string[] fileList = Directory.GetFiles(directory_);
			ArrayList listOfFiles = new ArrayList();
			
			foreach(string file in fileList)
			{
				listOfFiles.Add(file);
			}

			// Directory.GetFiles returns full paths, so the candidate is combined with directory_
			// before the comparison.
			if (!listOfFiles.Contains(Path.Combine(directory_, suggestedName_)))
			{
				return suggestedName_;
			}
			else
			{
				int i = 1;

				int lastPeriod = suggestedName_.LastIndexOf('.');

				string newname = null;

				while (true)
				{	
					// suggestedName_ must contain a period. For "wss_custom.config", lastPeriod is
					// 10 and i = 1 gives "wss_custom1.config".
					newname = suggestedName_.Insert(lastPeriod, i.ToString());
				
					if (!listOfFiles.Contains(Path.Combine(directory_, newname)))
					{
						return newname;
					}

					i++;
				}
			}
		}

		#endregion
	}

	#endregion

	#region CasEditorValidation

	/// <summary>
	/// Encapsulates validation of changes to web.config files.
	/// </summary>
	public class CasEditorValidation
	{
		#region Member Variables

		/// <summary>
		/// A list of web sites that CAS editing failed for.
		/// </summary>
		private ArrayList _errors = new ArrayList();

		#endregion

		#region Constructors

		public CasEditorValidation(){}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds the name of a web site that failed CAS editing.
		/// </summary>
		/// <param name="webSite_">the name of the web site</param>
		public void AddFailedWebSite(string webSite_)
		{
			_errors.Add(webSite_);
		}

		/// <summary>
		/// If any errors exist, displays a dialog box to that effect.
		/// </summary>
		public void ShowValidationDialog()
		{
			string msg = null;

			// With no recorded failures, nothing is shown.
			if (_errors.Count > 0)
			{
				msg = "Setup was unable to update the policy file(s) / web.config(s) for the following sites:";
				foreach(string error in _errors)
				{
					msg += "\r\n" + error;
				}
				MessageBox.Show(msg);
			}
		}

		#endregion
	}

	#endregion


}
