#!/bin/sh
# The database script of the SCM setup (POSIX sh under its Windows name): creates the SCM database, scm,
# with psql, or runs the SQL statement given as its first argument. When the server cannot be reached it
# leaves the file noDbConnection in its own folder for the installer.
# Set these variables before executing it (instance is the server's port).
server=localhost
instance=5432
userName=postgres
password=postgres

cd "$(dirname "$0")"
PGPASSWORD=$password psql -h "$server" -p "$instance" -U "$userName" -d postgres -c "${1:-CREATE DATABASE scm}"
if [ $? -eq 2 ]; then touch noDbConnection; else rm -f noDbConnection; fi
