// Does the installer host's part (installutil / Windows Installer) that Mono's
// System.Configuration.Install leaves out: hands the /VSPARAM=host:port;... argument to the
// installer's Context and runs AddCasPerms' after-install step.
using System;
using System.Collections;
using System.Configuration.Install;
using BelbeTec.Installer;

class InstallerHost : AddCasPerms
{
	static void Main(string[] args)
	{
		InstallerHost installer = new InstallerHost();
		installer.Context = new InstallContext();
		foreach (string arg in args)
		{
			if (arg.StartsWith("/VSPARAM=", StringComparison.OrdinalIgnoreCase))
			{
				installer.Context.Parameters["VSPARAM"] = arg.Substring("/VSPARAM=".Length);
			}
		}
		installer.OnAfterInstall(new Hashtable());
	}
}
