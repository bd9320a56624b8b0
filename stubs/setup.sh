#!/bin/sh
# Stand-in for the Windows machine that ProjectInstaller expects: installs Mono (the installer host and
# Windows Forms), Xvfb and PostgreSQL (for the SQL Server), starts the server and writes into Mono's
# registry the values that ExecuteScript reads. Running it again does no harm.
set -e
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y mono-devel libmono-system-windows-forms4.0-cil xvfb postgresql
pg_ctlcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main start || true
pg_isready -q -t 30
# The password that SCMDatabaseSetup.vbs names.
password=$(sed -n 's/^password=//p' "$(dirname "$0")/../src/Tools/Bsp_SCM_Setup_Vsd/Scripts/SCMDatabaseSetup.vbs")
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD '$password'\""
# InstallDir has no trailing backslash: Mono would read \" in the installer's argument as an escaped quote.
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\8.0", "InstallDir", @"C:\Program Files\Microsoft Visual Studio 8\Common7\IDE");'
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NETFramework", "sdkInstallRootv2.0", @"C:\Program Files\Microsoft Visual Studio 8\SDK\v2.0");'
