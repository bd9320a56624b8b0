#!/bin/sh
# The setup script that the installer runs (POSIX sh under its Windows name): creates the SCM database.
# Its first argument, Visual Studio's directory, is not needed.
exec "$(dirname "$0")/SCMDatabaseSetup.vbs"
