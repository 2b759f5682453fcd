/*
 * Downloads a helper installer MSI whose version comes from the first command-line argument, then
 * launches an elevated, silent msiexec through cmd that also deletes the downloaded MSI files. The
 * button handler does the blocking work on a pool thread and reports staged progress to the
 * window's bar. On success the process exits; any failure shows its message and leaves the window
 * open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace HActualizer
{
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Roaming AppData folder used both as the download target and as the folder the cleanup
        /// command deletes from.
        /// </summary>
        public static string HActualizerPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Mirivio\\Helper\\HActualizer";

        /// <summary>
        /// MainWindow
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Created on the UI thread, so reports are posted back there and can set the bar.
            IProgress<int> progress = new Progress<int>(value =>
            {
                ProgressBar.Value = value;
            });

            await Task.Run(() =>
            {
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        // Index 0 is the executable path; if no version is passed this throws and
                        // the catch shows the message.
                        string arg = Environment.GetCommandLineArgs()[1];
                        // Only letters, digits, dot, underscore and hyphen pass, so the version
                        // can't add quotes or cmd operators to the path or command below.
                        if (!Regex.IsMatch(arg, @"^[0-9A-Za-z._-]*$"))
                        {
                            throw new ArgumentException("Invalid version: " + arg);
                        }
                        string filename = "Mirivio.Helper.Setup_" + arg + ".msi";
                        string filepath = HActualizerPath + "\\" + filename;

                        progress.Report(30);
                        Thread.Sleep(1000);

                        Directory.CreateDirectory(HActualizerPath);
                        client.DownloadFile("https://download.example/helper/" + filename, filepath);

                        progress.Report(70);
                        Thread.Sleep(1000);

                        // With "&&", the .msi files are deleted only if msiexec exits with code 0;
                        // "del /s" also matches subfolders.
                        var command = "/C msiexec.exe /i \"" + filepath + "\" /qn && del /s \"" + HActualizerPath + "\\*.msi\"";

                        var startInfo = new ProcessStartInfo("CMD", command) { Verb = "runas" };
                        // Not waited on: the installer keeps running after this process exits.
                        Process.Start(startInfo);

                        progress.Report(90);
                        Thread.Sleep(500);

                        progress.Report(100);
                        Thread.Sleep(500);

                        Environment.Exit(0);

                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message);
                    }
                }

            });
        }

        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }
    }
}
