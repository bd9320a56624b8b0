#!/bin/sh
# The removal script that the uninstaller runs (POSIX sh under its Windows name): drops the SCM database
# through SCMDatabaseSetup.vbs, whose settings it shares, and removes a noDbConnection file that Setup left.
cd "$(dirname "$0")"
./SCMDatabaseSetup.vbs "DROP DATABASE IF EXISTS scm"
rm -f noDbConnection
