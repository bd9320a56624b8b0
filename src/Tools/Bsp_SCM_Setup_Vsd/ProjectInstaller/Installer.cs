namespace ProjectInstaller
{
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;
    using System.Windows.Forms;

    /// <summary>
    /// This is the entry point of the database and source code module installation program. Various actions
    /// are performed within the installer in order to perform the required database and source code
    /// module installation steps required by the application.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        #region Instance Variables

        /// <summary>
        /// Container to hold installation components.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectInstaller"/> class.
        /// </summary>
        public ProjectInstaller()
            : base()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods

        #region Designer generated code

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Overridden installer Dispose method.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources.
        /// False to release only unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose call. The base class is
            // always disposed.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Install Process

        /// <summary>
        /// Runs the database and source code installation programs.
        /// </summary>
        /// <param name="stateSaver">Property is not use actually by the install process.</param>
        /// <throws>InstallException If an error occurs during the install process.</throws>
        public override void Install(IDictionary stateSaver)
        {
            // The base call comes first, so child installers finish before the database script
            // starts.
            base.Install(stateSaver);

            // Execute the setup script to create the database.
            ExecuteScript(@"..\Scripts\Setup.cmd", @"..\Scripts");

            // Get the directory that the current assembly is in.
            string directoryContainingThisModule = Path.GetDirectoryName(GetType().Assembly.Location);

            // If the file "noDbConnection" exists then warn the user about checking the
            // settings in SCMDatabaseSetup.vbs and finishing the install process manually.
            if (File.Exists(Path.Combine(directoryContainingThisModule, @"..\Scripts\noDbConnection")))
            {
                // Show a message box telling the user to edit the batch file settings.
                MessageBox.Show("The database script has not been executed. Please open the " +
                    "file SCMDatabaseSetup.vbs" +
                    " in the Setup\\Scripts folder and change the values for the " +
                    "server, instance, user name and passwrd variables in order to set the parameters " +
                    "to the script before executing it.");
            }
        }
        #endregion

        #region Uninstall Process
        /// <summary>
        /// Overridden installer Uninstall method.  Carries out final cleanup after the install process.
        /// </summary>
        /// <param name="savedState">The state saved by the install process.</param>
        public override void Uninstall(IDictionary savedState)
        {
            // Base uninstall runs before the removal script, matching the order used in Install.
            base.Uninstall(savedState);

            ExecuteScript(@"..\Scripts\Remove.cmd", @"..\Scripts");
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Executes the give file and waits for the process to exit.
        /// </summary>
        /// <param name="filePath">The file to be launched.</param>
        ///		If a relative path is specified, then the working directory is assumed.
        /// <param name="sourcePath">The source path that is required by the file being executed.</param>
        ///		If a relative path is specified, then the working directory is assumed.
        private void ExecuteScript(string filePath, string sourcePath)
        {
            // Get the directory that the current assembly is in.
            string installationDirectory = Path.GetDirectoryName(GetType().Assembly.Location);

            // If the given file path is relative, find the absolute path for it.
            if (!Path.IsPathRooted(filePath))
            {
                // Relative paths are resolved against the folder holding this assembly rather than
                // the current directory of the installer host. For example, with the assembly in
                // C:\App\Setup, ..\Scripts\Setup.cmd resolves to C:\App\Scripts\Setup.cmd.
                filePath = Path.Combine(installationDirectory, filePath);
            }
            // If the given source path is relative, find the absolute path for it.
            if (!Path.IsPathRooted(sourcePath))
            {
                sourcePath = Path.Combine(installationDirectory, sourcePath);
            }

            // .Net SDK Directory
            RegistryKey netFrameworkRegistryKey = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\.NETFramework", false);
            // The empty-string default keeps a missing value from yielding null, so the Combine
            // below yields just "bin".
            string netFrameworkSDKDirectory = (string) netFrameworkRegistryKey.GetValue(
                @"sdkInstallRootv2.0", "");
            // Make sure the string ends with the path necessary to find the MSBuild installation batch file.
            netFrameworkSDKDirectory = Path.Combine(netFrameworkSDKDirectory, @"bin");

            // Visual Studio Directory
            RegistryKey visualStudioRegistryKey = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\VisualStudio\8.0", false);
            // With the empty default, a missing InstallDir gives an empty string rather than null.
            string visualStudioInstallationDirectory =  (string) visualStudioRegistryKey.GetValue(@"InstallDir", "");

            // The Visual Studio folder is wrapped in quotes so that a path containing spaces
            // reaches the script as a single argument. If the registry value is missing, the
            // script receives an empty quoted argument.
            ProcessStartInfo processInfo = new ProcessStartInfo(filePath, "\"" + visualStudioInstallationDirectory + "\"");
            // Shell execution lets a .cmd file be launched directly, and the window style set
            // below takes effect.
            processInfo.UseShellExecute = true;
            // The script runs from its own folder, so any relative paths inside it resolve against
            // the Scripts directory.
            processInfo.WorkingDirectory = sourcePath;
            processInfo.CreateNoWindow = false;
            processInfo.WindowStyle = ProcessWindowStyle.Normal;

            Process process = Process.Start(processInfo);

            // Wait no longer than 10 minutes (10 * 60,000 milliseconds) for the process to complete.
            process.WaitForExit(10 * 60000);

        }
        #endregion

        #endregion
    }
}
