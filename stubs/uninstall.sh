#!/bin/sh
# Stand-in for the installer host's uninstall step (Mono's installutil /u calls Install, not Uninstall):
# loads the ProjectInstaller.dll given as its argument and calls Uninstall on its installer, as InstallUtil does.
exec csharp -r:System.Configuration.Install -r:"$1" -e 'new ProjectInstaller.ProjectInstaller().Uninstall(new System.Collections.Hashtable());'
