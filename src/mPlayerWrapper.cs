using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace AVIndexer
{
    /// <summary>
    /// Drives an mplayer process in slave mode: commands go to its standard input, answers
    /// (ANS_...) and messages come back on its output and raise the events, on the threads that
    /// read them. The video is drawn in the window whose handle is WindowHandle (-wid; under Mono
    /// a control's Handle is its X11 window); mplayer picks the video output that works (xv, else
    /// x11) and goes on without sound where there is no audio device.
    /// </summary>
    /// <remarks>
    /// mplayer writes screenshots (shotNNNN.png) into its working directory, and MPlayerMediaPlayer
    /// looks for them next to mPlayerPath: so mPlayerPath is a symbolic link to the given mplayer
    /// in a per-user folder, which is also the working directory of the process.
    /// </remarks>
    public class mPlayerWrapper
    {
        public class mPlayerWrapperEvent : EventArgs
        {
            public int Value;

            public mPlayerWrapperEvent(int value)
            {
                Value = value;
            }
        }

        public delegate void mPlayerWrapperEventHandler(object sender, mPlayerWrapperEvent e);
        public delegate void debugInfo(string info);
        public delegate void errorOccurred(string error);
        public delegate void frameCaptured(string fileName);

        /// <summary>The answer to getTimePos, in milliseconds.</summary>
        public event mPlayerWrapperEventHandler PositionChanged;
        /// <summary>The process has ended; Value is its exit code.</summary>
        public event mPlayerWrapperEventHandler VideoExited;
        /// <summary>The file played to its end (not raised by stop or by loading another).</summary>
        public event OnEndOfStreamHandler OnEndOfStream;
        public event debugInfo onInfo;
        public event errorOccurred onError;
        public event frameCaptured onFrameCaptured;

        public string mPlayerPath;
        public IntPtr WindowHandle;
        /// <summary>mplayer's first line: its name and version.</summary>
        public string version;

        private Process _process;
        private object _input = new object();
        private string _file;
        private bool _paused;
        private bool _stopped;
        private string _shot;
        private AutoResetEvent _shotNamed = new AutoResetEvent(false);
        private AutoResetEvent _positionAnswered = new AutoResetEvent(false);

        [DllImport("libc")]
        private static extern int symlink(string target, string linkPath);

        /// <param name="path">the mplayer program; "" for Debian's /usr/bin/mplayer</param>
        public mPlayerWrapper(string path)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AVIndexer", "mplayer");
            Directory.CreateDirectory(dir);
            mPlayerPath = Path.Combine(dir, "mplayer");
            File.Delete(mPlayerPath);
            symlink(path == "" ? "/usr/bin/mplayer" : path, mPlayerPath);
        }

        public void startProcess()
        {
            _process = new Process();
            _process.StartInfo.FileName = mPlayerPath;
            // -msglevel global=6 makes mplayer tell why a file ended ("EOF code: 1" at its end).
            _process.StartInfo.Arguments = "-slave -idle -quiet -msglevel global=6 -vf screenshot -zoom -wid " + WindowHandle.ToInt64();
            _process.StartInfo.WorkingDirectory = Path.GetDirectoryName(mPlayerPath);
            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.RedirectStandardInput = true;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.RedirectStandardError = true;
            _process.EnableRaisingEvents = true;
            _process.OutputDataReceived += new DataReceivedEventHandler(OnOutput);
            _process.ErrorDataReceived += new DataReceivedEventHandler(OnErrorOutput);
            _process.Exited += new EventHandler(OnExited);
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>Starts mplayer again if it is not running.</summary>
        public void enterSlaveMode()
        {
            if (_process == null || _process.HasExited)
                startProcess();
        }

        /// <summary>Asks mplayer to quit, and ends it if it has not within two seconds.</summary>
        public void exitSlaveMode()
        {
            if (_process == null || _process.HasExited)
                return;
            send("quit");
            if (!_process.WaitForExit(2000))
                _process.Kill();
        }

        /// <summary>Loads and plays a file or URL (quoted if it has spaces).</summary>
        public void loadfile(string file)
        {
            _file = file;
            send("loadfile " + file);
            _paused = false;
            _stopped = false;
        }

        /// <summary>
        /// mplayer's pause toggles: play and pause send it only when the state changes. After stop
        /// (which unloads the file) play loads it again.
        /// </summary>
        public void play()
        {
            if (_stopped)
                loadfile(_file);
            else if (_paused)
                send("pause");
            _paused = false;
        }

        public void pause()
        {
            if (!_paused && !_stopped)
                send("pause");
            _paused = true;
        }

        public void stop()
        {
            send("stop");
            _stopped = _file != null;
        }

        // Commands other than pause would let a paused mplayer play on: pausing_keep_force keeps
        // it paused; pausing_keep shows one more frame (the one sought, or the one captured) and
        // pauses again.

        /// <summary>Asks the position; the answer comes through PositionChanged.</summary>
        public void getTimePos()
        {
            send("pausing_keep_force get_time_pos");
        }

        public void setTimePosition(double seconds)
        {
            send("pausing_keep seek " + seconds.ToString(CultureInfo.InvariantCulture) + " 2");
        }

        /// <summary>Sets the volume, 0 to 100.</summary>
        public void volume(int volume)
        {
            send("pausing_keep_force volume " + volume + " 1");
        }

        /// <summary>
        /// Captures the frame shown (1: every frame from now on, until called again) into a
        /// shotNNNN.png in mplayer's working directory, and waits (two seconds at most) until the
        /// first one is written.
        /// </summary>
        public void screenshot(int each)
        {
            _shotNamed.Reset();
            send("pausing_keep screenshot " + each);
            if (!_shotNamed.WaitOne(2000))
                return;
            // mplayer names the file before it writes it; a question asked after that is answered
            // once the file is written.
            _positionAnswered.Reset();
            getTimePos();
            _positionAnswered.WaitOne(2000);
            if (onFrameCaptured != null)
                onFrameCaptured(_shot);
        }

        private void send(string command)
        {
            lock (_input)
            {
                _process.StandardInput.WriteLine(command);
                _process.StandardInput.Flush();
            }
        }

        private void OnOutput(object sender, DataReceivedEventArgs e)
        {
            string line = e.Data;
            if (line == null)
                return;
            if (line.StartsWith("ANS_TIME_POSITION="))
            {
                double seconds = double.Parse(line.Substring(18), CultureInfo.InvariantCulture);
                if (PositionChanged != null)
                    PositionChanged(this, new mPlayerWrapperEvent((int)(seconds * 1000)));
                _positionAnswered.Set();
            }
            else if (line.StartsWith("*** screenshot '"))
            {
                _shot = Path.Combine(Path.GetDirectoryName(mPlayerPath), line.Split('\'')[1]);
                _shotNamed.Set();
            }
            else if (line.Trim() == "EOF code: 1")
            {
                // The file is unloaded at its end: play loads it again, as after stop.
                _stopped = true;
                if (OnEndOfStream != null)
                    OnEndOfStream();
            }
            else if (version == null && line.StartsWith("MPlayer "))
                version = line;
            if (onInfo != null)
                onInfo(line);
        }

        private void OnErrorOutput(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null && onError != null)
                onError(e.Data);
        }

        private void OnExited(object sender, EventArgs e)
        {
            if (VideoExited != null)
                VideoExited(this, new mPlayerWrapperEvent(((Process)sender).ExitCode));
        }
    }
}
