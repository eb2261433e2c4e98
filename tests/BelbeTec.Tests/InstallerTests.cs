/*
 * Tests CasEditor, which edits a site's web.config and its code access security policy file,
 * against files made fresh for each test. The constructor writes a web.config whose WSS_Minimal
 * trust level names the policy file by absolute path, and a minimal policy level beside it.
 * Dispose deletes the whole directory, so no test sees another's edits.
 */
using System;
using System.IO;
using System.Xml;
using BelbeTec.Installer;
using Xunit;

namespace BelbeTec.Tests
{
	/// <summary>
	/// The CAS policy editing of the installer, on a site's files made here. Paths use '\' as the
	/// installer's do (MONO_IOMAP=all maps them).
	/// </summary>
	public class InstallerTests : IDisposable
	{
		/// <summary>
		/// The {0} placeholder takes the policy file's path, and the &lt;trust&gt; element makes
		/// WSS_Minimal the current level.
		/// </summary>
		const string WebConfig = "<configuration><system.web><securityPolicy><trustLevel name=\"WSS_Minimal\" policyFile=\"{0}\" /></securityPolicy><trust level=\"WSS_Minimal\" originUrl=\"\" /></system.web></configuration>";
		/// <summary>
		/// The root FirstMatchCodeGroup holds its membership condition at child index 0 and a
		/// FullTrust group at index 1; the code group test relies on that layout.
		/// </summary>
		const string Policy = "<configuration><mscorlib><security><policy><PolicyLevel version=\"1\"><NamedPermissionSets><PermissionSet class=\"NamedPermissionSet\" version=\"1\" Name=\"Nothing\" /></NamedPermissionSets>"
			+ "<CodeGroup class=\"FirstMatchCodeGroup\" version=\"1\" PermissionSetName=\"Nothing\"><IMembershipCondition class=\"AllMembershipCondition\" version=\"1\" /><CodeGroup class=\"UnionCodeGroup\" version=\"1\" PermissionSetName=\"FullTrust\" /></CodeGroup></PolicyLevel></policy></security></mscorlib></configuration>";

		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own GUID-named
		/// directory.
		/// </summary>
		readonly string _dir = Path.Combine(Path.GetTempPath(), "cas" + Guid.NewGuid().ToString("N"));
		readonly string _webConfig, _policy;
		readonly CasEditor _editor = new CasEditor();

		public InstallerTests()
		{
			Directory.CreateDirectory(_dir);
			// Built with '\' by hand rather than Path.Combine, so the expected paths in the
			// assertions below match exactly.
			_webConfig = _dir + "\\web.config";
			_policy = _dir + "\\wss_minimaltrust.config";
			File.WriteAllText(_webConfig, string.Format(WebConfig, _policy));
			File.WriteAllText(_policy, Policy);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		static XmlDocument Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			return doc;
		}

		static string Shipped(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
		}

		[Fact]
		public void FindsThePolicyOfTheTrustLevelAndCopiesItUnderAUniqueName()
		{
			// With no <trust> element and policyFile "x", the lookup returns null.
			Assert.Equal(_policy, _editor.GetPolicyFileLocation(_webConfig));
			File.WriteAllText(_webConfig, "<configuration><system.web><securityPolicy><trustLevel name=\"WSS_Minimal\" policyFile=\"x\" /></securityPolicy></system.web></configuration>");
			Assert.Null(_editor.GetPolicyFileLocation(_webConfig));

			// The base directory keeps its trailing '\', and a free name comes back unchanged.
			Assert.Equal(_dir + "\\", _editor.GetBaseDirectory(_policy));
			Assert.Equal("wss_custom.config", _editor.GetUniqueFilename(_dir, "wss_custom.config"));
			string copy = _editor.CopyFile(_policy, "wss_custom.config");
			Assert.Equal(_dir + "\\wss_custom.config", copy);
			Assert.Equal(Policy, File.ReadAllText(copy));
			// Once the copy exists, the next free name puts a 1 before the extension, so
			// wss_custom.config becomes wss_custom1.config.
			Assert.Equal("wss_custom1.config", _editor.GetUniqueFilename(_dir, "wss_custom.config"));
		}

		[Fact]
		public void InsertsThePermissionSetAndCodeGroupOnce()
		{
			// On the second pass the BelbeTec entries already exist, so nothing more may be added.
			for (int i = 0; i < 2; i++)
			{
				_editor.InsertPermissionSet(Shipped("BelbeTecPermissionSet.xml"), _policy);
				_editor.InsertCodeGroup(Shipped("BelbeTecCodeGroup.xml"), _policy);
			}
			XmlNode level = Load(_policy).SelectSingleNode("//PolicyLevel");
			Assert.Equal(1, level.SelectNodes("NamedPermissionSets/PermissionSet[@Name='BelbeTec']").Count);
			XmlNodeList groups = level.SelectNodes("CodeGroup/CodeGroup[@PermissionSetName='BelbeTec']");
			Assert.Equal(1, groups.Count);
			// Index 1 is right after the IMembershipCondition, so the new group must come before
			// the existing FullTrust group.
			Assert.Same(groups[0], level.SelectSingleNode("CodeGroup").ChildNodes[1]);
		}

		[Fact]
		public void AddsOrRepointsTheCustomTrustLevelAndMakesItCurrent()
		{
			_editor.InsertLevel(_webConfig, "WSS_Custom", _dir + "\\wss_custom.config");
			// A second call for the same name repoints its policyFile rather than adding another
			// trustLevel.
			_editor.InsertLevel(_webConfig, "WSS_Custom", _dir + "\\wss_custom1.config");
			_editor.ChangeCurrentLevel(_webConfig, "WSS_Custom");
			XmlDocument doc = Load(_webConfig);
			XmlNodeList custom = doc.SelectNodes("//securityPolicy/trustLevel[@name='WSS_Custom']");
			Assert.Equal(1, custom.Count);
			Assert.Equal(_dir + "\\wss_custom1.config", custom[0].Attributes["policyFile"].Value);
			Assert.Equal("WSS_Custom", doc.SelectSingleNode("//trust").Attributes["level"].Value);
			Assert.Equal(_dir + "\\wss_custom1.config", _editor.GetPolicyFileLocation(_webConfig));
		}

		[Fact]
		public void AWebConfigWithoutSecurityPolicyThrowsAndTheBackupBringsItBack()
		{
			string original = "<configuration><system.web><trust level=\"Full\" /></system.web></configuration>";
			File.WriteAllText(_webConfig, original);
			Assert.Equal(_webConfig + ".BelbeTec", _editor.BackupFile(_webConfig));
			Assert.Throws<ApplicationException>(() => _editor.InsertLevel(_webConfig, "WSS_Custom", _policy));
			// ChangeCurrentLevel still edits the existing <trust level="Full"> after the throw,
			// and the next assert checks that the text changed.
			_editor.ChangeCurrentLevel(_webConfig, "WSS_Custom");
			Assert.NotEqual(original, File.ReadAllText(_webConfig));
			_editor.RestoreFile(_webConfig);
			Assert.Equal(original, File.ReadAllText(_webConfig));
		}
	}
}
