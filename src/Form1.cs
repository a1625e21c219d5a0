/*
 * Updates a local copy of LoL Tool, then launches it, all from a background worker so the form
 * stays responsive. The worker checks the launcher version, creates the folders under the user's
 * application data, reads the server's file list, and compares each listed file's MD5 hash with
 * the copy in the bin folder. Each missing or changed file is downloaded into the temp folder one
 * at a time. The worker then moves the downloaded files into bin, and the completion handler
 * starts the tool. The fields hold the state passed between these steps, and any failure calls
 * FatalError, which ends the process.
 */
using System;

using System.Collections.Generic;

using System.ComponentModel;

using System.Diagnostics;


using System.IO;

using System.Net;

using System.Net.Sockets;



using System.Windows.Forms;

using System.Security.Cryptography;



namespace lt_launcher

{
    public partial class Form1 : Form

    {

        public const string VERSION = "0.0.0.1";

        public const string SERVER_BIN_PATH = "http://www.tool-updates.example/bin/";

        /// <summary>
        /// Raw lines of the server file list, each expected as "relativePath hash" separated by a
        /// single space.
        /// </summary>
        List<string> _fileListContents = new List<string>();

        /// <summary>
        /// Relative paths that must be downloaded, in file-list order; the same list drives both
        /// downloading and copying.
        /// </summary>
        List<string> _neededFiles = new List<string>();

        BackgroundWorker _bw;

        WebClient _wc;

        /// <summary>
        /// Relative file names resolve under this base because SERVER_BIN_PATH ends in a slash, so
        /// "a/b.dll" becomes ".../bin/a/b.dll".
        /// </summary>
        public static Uri SERVER_BASE_URI = new Uri(SERVER_BIN_PATH);



        string _appRootPath;

        string _appBinPath;

        string _appTempPath;



        bool _downloadDone = false;

        /// <summary>
        /// Count of downloads started so far; it is incremented before each download, so the file
        /// in progress is _neededFiles[_currentFile - 1].
        /// </summary>
        int _currentFile = 0;

        /// <summary>
        /// Written by the worker and read in ReportProgress on the UI thread to choose which
        /// controls to update.
        /// </summary>
        UpdateStage _stage = UpdateStage.Initializing;



        int _fileProgress = 0;

        long _fileBytesComplete = 0;

        long _fileBytesTotal = 0;



        public enum UpdateStage

        {

            Initializing,

            CheckingForUpdates,

            BuildingDirectoryStructure,

            GettingList,

            CheckFileChanges,

            DownloadingFiles,

            CopyingNewFiles

        }



        public Form1()

        {

            InitializeComponent();



            _bw = new BackgroundWorker();

            _bw.WorkerReportsProgress = true;

            _bw.DoWork += new DoWorkEventHandler(PerformUpdate);

            _bw.ProgressChanged += new ProgressChangedEventHandler(ReportProgress);

            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LaunchLoLTool);



            // The update starts as soon as the form is constructed; nothing else triggers it.
            _bw.RunWorkerAsync();

        }



        private void PerformUpdate(object sender, DoWorkEventArgs e)

        {

            _wc = new WebClient();

            _stage = UpdateStage.CheckingForUpdates;

            CheckForUpdate();



            _stage = UpdateStage.BuildingDirectoryStructure;

            BuildDirectoryStructure();



            _stage = UpdateStage.GettingList;
            try {
                StreamReader f = new StreamReader(_wc.OpenRead("http://www.tool-updates.example/data/file_list.txt"));
                while(!f.EndOfStream){
                    _fileListContents.Add(f.ReadLine());
                }
                f.Close();
            } catch{
                FatalError();
            }

            



            _stage = UpdateStage.CheckFileChanges;

            _bw.ReportProgress(0);

            CheckUpdatedFiles();



            // The handlers must be attached before the first DownloadFileAsync, because
            // DownloadCompleted is what starts each following file and eventually sets
            // _downloadDone.
            _wc.DownloadFileCompleted +=

            new AsyncCompletedEventHandler(DownloadCompleted);

            _wc.DownloadProgressChanged +=

            new DownloadProgressChangedEventHandler(ProgressChanged);

            _stage = UpdateStage.DownloadingFiles;

            StartNextFileDownload();

            // DownloadFileAsync returns immediately, so the worker polls here until the chain of
            // completion handlers runs out of files; returning earlier would end DoWork and launch
            // the tool mid-download.
            while (!_downloadDone)

            {

                System.Threading.Thread.Sleep(200);

            }



            _stage = UpdateStage.CopyingNewFiles;

            _bw.ReportProgress(0);

            CopyOverNewFiles();

        }



        private void ReportProgress(object sender, ProgressChangedEventArgs e)

        {

            // Stages without a case (such as GettingList) leave the form unchanged.
            switch (_stage)

            {

                case UpdateStage.CheckFileChanges:

                    topLabel.Text = "Checking File Changes...";

                    break;

                case UpdateStage.DownloadingFiles:

                    topLabel.Text = "Downloading File " + _currentFile + " of " + _neededFiles.Count;

                    // Overall percent from files started, e.g. file 3 of 8 gives 3 / 8 * 100 =
                    // 37.5, truncated to 37.
                    topProgress.Value = (int)((float)_currentFile / _neededFiles.Count * 100);

                    bottomLabel.Text = _neededFiles[_currentFile - 1];

                    bottomProgress.Value = _fileProgress;

                    // Integer division by 1024 truncates, so 2,560 bytes shows as 2KB.
                    bytesLabel.Text = (_fileBytesComplete / 1024) + "KB / " + (_fileBytesTotal / 1024) + "KB";

                    break;

                case UpdateStage.CopyingNewFiles:

                    topLabel.Text = "Finalizing Update...";

                    break;

            }

        }



        private void CheckForUpdate()

        {

            String s = null;
            try
            {
                StreamReader f = new StreamReader(_wc.OpenRead("http://www.tool-updates.example/data/launcher-version.txt"));

                s = f.ReadToEnd();
                f.Close();

            }catch{
                FatalError();
            }

            

            // Exact string comparison of the whole response, so any extra whitespace or newline in
            // the server file counts as a different version.
            if (s != VERSION)

            {

                DialogResult r = MessageBox.Show("A new version of the LoL Tool Patcher is available.\n" + 

                    "You must download the setup program from the website and run it to continue using LoL Tool.\n" + 

                    "Select Yes to visit the LoL Tool website now.", "Update Available!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                if (r == DialogResult.Yes)

                {

                    Process.Start("http://www.tool-updates.example");

                }

                // Any version mismatch ends the process here whether or not the user chose to open
                // the website.
                Environment.Exit(0);

            }

        }



        private void BuildDirectoryStructure()

        {

            // The hotkeys, bin and temp folders all sit under a LoLTool folder in the roaming
            // application data directory; each is created only when absent.
            _appRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LoLTool");

            String hotkeyPath = Path.Combine(_appRootPath, "hotkeys");

            _appBinPath = Path.Combine(_appRootPath, "bin");

            _appTempPath = Path.Combine(_appRootPath, "temp");



            if (!Directory.Exists(_appRootPath))

            {

                Directory.CreateDirectory(_appRootPath);

            }

            if (!Directory.Exists(hotkeyPath))

            {

                Directory.CreateDirectory(hotkeyPath);

            }

            if (!Directory.Exists(_appBinPath))

            {

                Directory.CreateDirectory(_appBinPath);

            }

            if (!Directory.Exists(_appTempPath))

            {

                Directory.CreateDirectory(_appTempPath);

            }

        }



        /// <summary>
        /// Runs on the UI thread after DoWork ends; the tool is started from the bin folder and the
        /// patcher form closes.
        /// </summary>
        private void LaunchLoLTool(object sender, RunWorkerCompletedEventArgs e)

        {

            if (e.Error != null)

            {

                FatalError();

            }

            Process.Start(Path.Combine(_appBinPath, "LoLTool.exe"));

            this.Close();

        }



        private void FatalError()

        {

            MessageBox.Show("Something went wrong while checking for or downloading updates.\n" + 

                "Maybe your Internet connection is down or the website is temporarily unavailable.\n" +

                "Try again later.",

                "Can't Connect to tool-updates.example!",
                MessageBoxButtons.OK, MessageBoxIcon.Error);

            // Exits with code -1, which also stops the worker and any pending download.
            Environment.Exit(-1);

        }



        private void CheckUpdatedFiles()

        {

            foreach (String file in _fileListContents)

            {

                String[] parsed = file.Split(' ');

                // An entry is skipped unless its path, resolved against each folder, stays inside
                // both bin and temp.
                if (!IsInsideFolder(_appBinPath, parsed[0]) || !IsInsideFolder(_appTempPath, parsed[0]))

                {

                    continue;

                }

                String localPath = Path.Combine(_appBinPath, parsed[0]);

                if (File.Exists(localPath))

                {

                    // The computed hash starts with the literal "md5" followed by 32 lowercase hex
                    // digits, so it matches only list entries written in that form.
                    String hash = "md5";

                    MD5 m = MD5.Create();

                    byte[] bytes = File.ReadAllBytes(localPath);

                    foreach (byte b in m.ComputeHash(bytes))

                    {

                        hash += b.ToString("x2").ToLower();

                    }

                    // Files whose hash differs are queued; files absent from bin are queued by the
                    // else branch without hashing.
                    if (hash != parsed[1])

                    {

                        _neededFiles.Add(parsed[0]);

                    }

                    m.Clear();

                }

                else

                {

                    _neededFiles.Add(parsed[0]);

                }

            }

        }



        private void StartNextFileDownload()

        {

            // Also covers an empty _neededFiles list, in which case no download starts and the
            // polling loop ends at once.
            if (_currentFile >= _neededFiles.Count)

            {

                _downloadDone = true;

                return;

            }



            Uri fileUri = new Uri(SERVER_BASE_URI, _neededFiles[_currentFile]);

            // Parent folders must exist in temp before DownloadFileAsync writes the file there.
            CreateDirectories(_neededFiles[_currentFile]);

            _currentFile++;

            try

            {

                // Uses _currentFile - 1 because the counter was already advanced for this file.
                _wc.DownloadFileAsync(fileUri, Path.Combine(_appTempPath, _neededFiles[_currentFile - 1]));

            }

            catch

            {

                FatalError();

            }

            _bw.ReportProgress(0);

        }



        private void CopyOverNewFiles()

        {

            foreach (String fileFromServer in _neededFiles)

            {

                String realPath = Path.Combine(_appBinPath, fileFromServer);

                String tempPath = Path.Combine(_appTempPath, fileFromServer);

                if (File.Exists(realPath))

                {

                    File.Delete(realPath);

                }

                // The old copy is deleted first because File.Move throws when the destination
                // already exists.
                File.Move(tempPath, realPath);
            }

        }



        private void ProgressChanged(object sender,

            DownloadProgressChangedEventArgs e)

        {

            _fileProgress = e.ProgressPercentage;

            _fileBytesComplete = e.BytesReceived;

            _fileBytesTotal = e.TotalBytesToReceive;

            // The argument is ignored; ReportProgress reads the byte counts and percent from the
            // fields set just above.
            _bw.ReportProgress(0);

        }



        private void DownloadCompleted(object sender,

            AsyncCompletedEventArgs e)

        {

            if (e.Error != null)

            {

                FatalError();

            }

            // Each completed download starts the next one, so files are fetched strictly in
            // sequence on the one WebClient.
            StartNextFileDownload();

        }



        private void CreateDirectories(String path)

        {

            // For "a/b/c.dll" GetDepth returns 2; the loop then strips 2 levels to get "a" and 1
            // level to get "a\b", creating parents before children in both temp and bin.
            int depth = GetDepth(path);

            if (depth ==0)

            {

                return;

            }

            for (int i = depth; i > 0; i--)

            {

                String partOfTheStupidPath = path;

                for (int x = 0; x < i; x++)

                {

                    partOfTheStupidPath = Path.GetDirectoryName(partOfTheStupidPath);

                }

                String fullDownloadPath = Path.Combine(_appTempPath, partOfTheStupidPath);

                String fullBinPath = Path.Combine(_appBinPath, partOfTheStupidPath);

                if(!Directory.Exists(fullDownloadPath)){

                    Directory.CreateDirectory(fullDownloadPath);

                }

                if (!Directory.Exists(fullBinPath))

                {

                    Directory.CreateDirectory(fullBinPath);

                }

            }



        }



        private bool IsInsideFolder(String baseFolder, String relativePath)

        {

            // The root gets exactly one trailing separator so that a sibling such as "bin2" does
            // not pass the prefix check for "bin".
            String root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            String full = Path.GetFullPath(Path.Combine(baseFolder, relativePath));

            // Case is ignored in the comparison, matching how Windows treats paths.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);

        }



        private int GetDepth(String path)

        {



            // Counts directory levels by stripping one level at a time until GetDirectoryName
            // returns an empty string, e.g. "c.dll" gives 0 and "a/b/c.dll" gives 2.
            String inc = Path.GetDirectoryName(path);

            int depth=0;

            while (inc != String.Empty)

            {

                inc = Path.GetDirectoryName(inc);

                depth++;

            }

            return depth;

        }

    }

}
