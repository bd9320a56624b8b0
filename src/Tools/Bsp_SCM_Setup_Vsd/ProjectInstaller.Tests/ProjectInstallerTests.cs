namespace ProjectInstaller.Tests
{
    using System;
    using System.Collections;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// Runs the installer's jobs as the installer host does: from Bin\ProjectInstaller.dll in a copy of the
    /// installed Setup folder, beside a copy of its Scripts, against the local database server.
    /// </summary>
    public class ProjectInstallerTests
    {
        #region Instance Variables

        /// <summary>
        /// The Setup folder of the source tree, holding Bin and Scripts.
        /// </summary>
        private static readonly string sourceSetupDirectory = Path.GetFullPath(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        /// <summary>
        /// The installed Setup folder; one for all tests, since an assembly is loaded once from one place.
        /// </summary>
        private static readonly string setupDirectory = Path.Combine(Path.GetTempPath(), "scm-setup-" + Guid.NewGuid());

        /// <summary>
        /// The installer, created from the copied assembly.
        /// </summary>
        private static readonly Installer installer = CreateInstaller();

        #endregion

        #region Tests

        /// <summary>
        /// Install with the shipped settings creates the scm database and shows no warning.
        /// </summary>
        [Fact]
        public void InstallCreatesDatabase()
        {
            CopyScripts("5432");
            // The database is dropped first so that only Install can make the check below pass.
            Psql("DROP DATABASE IF EXISTS scm");

            Assert.False(InstallShowsWarning());
            Assert.Equal("1", Psql("SELECT 1 FROM pg_database WHERE datname = 'scm'"));
        }

        /// <summary>
        /// Install against a port where nothing listens leaves noDbConnection and shows the warning.
        /// </summary>
        [Fact]
        public void InstallWithoutServerWarns()
        {
            // Nothing listens on port 1, so the connection fails.
            CopyScripts("1");

            Assert.True(InstallShowsWarning());
            Assert.True(File.Exists(Path.Combine(setupDirectory, "Scripts", "noDbConnection")));
        }

        /// <summary>
        /// Uninstall drops the database that Install created.
        /// </summary>
        [Fact]
        public void UninstallDropsDatabase()
        {
            CopyScripts("5432");
            // Install runs here only to create the database, so whether it warned does not matter.
            InstallShowsWarning();

            installer.Uninstall(new Hashtable());

            Assert.Equal("", Psql("SELECT 1 FROM pg_database WHERE datname = 'scm'"));
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Lays out Bin\ProjectInstaller.dll in the installed Setup folder and creates its installer.
        /// </summary>
        /// <returns>The installer of the copied assembly.</returns>
        private static Installer CreateInstaller()
        {
            // Static initializers run in textual order, so both directory fields are set before
            // this runs.
            string binDirectory = Path.Combine(setupDirectory, "Bin");
            Directory.CreateDirectory(binDirectory);
            string assemblyPath = Path.Combine(binDirectory, "ProjectInstaller.dll");
            // No overwrite is needed: the Guid makes the folder new on each run.
            File.Copy(Path.Combine(sourceSetupDirectory, "Bin", "ProjectInstaller.dll"), assemblyPath);
            return (Installer) Activator.CreateInstance(
                Assembly.LoadFrom(assemblyPath).GetType("ProjectInstaller.ProjectInstaller"));
        }

        /// <summary>
        /// Copies the project's Scripts into the installed Setup folder, with the given database port.
        /// </summary>
        /// <param name="instance">The port set as the instance in SCMDatabaseSetup.vbs.</param>
        private static void CopyScripts(string instance)
        {
            string scriptsDirectory = Path.Combine(setupDirectory, "Scripts");
            Directory.CreateDirectory(scriptsDirectory);
            foreach (string script in Directory.GetFiles(Path.Combine(sourceSetupDirectory, "Scripts")))
            {
                // Scripts are copied again for every test, so an earlier test's edited
                // SCMDatabaseSetup.vbs is overwritten.
                File.Copy(script, Path.Combine(scriptsDirectory, Path.GetFileName(script)), true);
            }
            string databaseScript = Path.Combine(scriptsDirectory, "SCMDatabaseSetup.vbs");
            // Only the exact text "instance=5432" is replaced; if the script lacks it, the port
            // stays unchanged.
            File.WriteAllText(databaseScript, File.ReadAllText(databaseScript).Replace("instance=5432", "instance=" + instance));
        }

        /// <summary>
        /// Calls Install, closing any message box that it shows.
        /// </summary>
        /// <returns>true if Install showed a message box.</returns>
        private static bool InstallShowsWarning()
        {
            bool warned = false;
            bool installing = true;
            Thread closer = new Thread(() =>
            {
                while (Volatile.Read(ref installing))
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        warned = true;
                        // Close must run on the form's own thread, so it is posted there rather
                        // than called from the polling thread.
                        form.BeginInvoke(new MethodInvoker(form.Close));
                    }
                    // A form shown during Install stays open for up to 200 ms before it is closed.
                    Thread.Sleep(200);
                }
            });
            closer.Start();
            installer.Install(new Hashtable());
            // The closer polls this flag, so the write must be visible to it before Join waits;
            // Join also makes the closer's last write to warned visible to the return below.
            Volatile.Write(ref installing, false);
            closer.Join();
            return warned;
        }

        /// <summary>
        /// Runs a statement on the local server with psql.
        /// </summary>
        /// <param name="sql">The statement to run.</param>
        /// <returns>What psql printed, unaligned and without headers.</returns>
        private static string Psql(string sql)
        {
            // The statement is placed inside double quotes, so it must not contain any itself.
            ProcessStartInfo processInfo = new ProcessStartInfo("psql", "-h localhost -U postgres -d postgres -tAc \"" + sql + "\"");
            processInfo.UseShellExecute = false;
            processInfo.RedirectStandardOutput = true;
            processInfo.EnvironmentVariables["PGPASSWORD"] = "postgres";
            Process process = Process.Start(processInfo);
            // Output is read to the end before waiting, so a full pipe cannot block psql while
            // this waits for its exit. Trim drops the trailing newline, and a query with no rows
            // gives "".
            string output = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();
            return output;
        }

        #endregion
    }
}
