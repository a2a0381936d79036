using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using NLog;

namespace WindowTop.Logic
{
    /// <summary>
    /// Runs the renderer program that draws the dark or glass effect over one window. The program
    /// lies beside the main executable and gets this process id, the window handle, the effect and
    /// its options as arguments. Its first output line answers the start; after that each command
    /// is one input line ("blur 3") answered by one output line, "ok" or "error" with a reason.
    /// Closing its input tells it to exit. Calls block until the answer or the reply timeout.
    /// </summary>
    public class Renderer
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A renderer that does not answer within this time is taken as broken and ended, so a hung
        /// process can't block its callers and the crash check restarts it.
        /// </summary>
        private const int ReplyTimeoutMs = 5000;

        private readonly IntPtr hwnd;
        private readonly object sync = new object();
        private Process process;

        public Renderer(IntPtr hwnd)
        {
            this.hwnd = hwnd;
        }

        public bool StartDarkMode(bool enableGpuAcceleration, bool filterImages, bool autoDisable)
        {
            return Start("dark", enableGpuAcceleration, filterImages, autoDisable);
        }

        public bool StartGlassMode(bool enableGpuAcceleration, bool filterImages, double backgroundLevel, double brightnessLevel,
            double imagesLevel, double textsLevel, int blurLevel, bool darkBackground)
        {
            return Start("glass", enableGpuAcceleration, filterImages, backgroundLevel, brightnessLevel, imagesLevel, textsLevel,
                blurLevel, darkBackground);
        }

        public bool SetBlurLevel(int level) => Send("blur", level);

        public bool SetBrightnessLevel(double level) => Send("brightness", level);

        public bool SetOpacityLevel(double level) => Send("opacity", level);

        public bool SetDarkBackground(bool enable) => Send("darkbackground", enable);

        public bool SetImagesLevel(double level) => Send("images", level);

        public bool SetExtraTextBrightness(double level) => Send("texts", level);

        public bool IsStillRunning()
        {
            lock (sync) {
                return process != null && !process.HasExited;
            }
        }

        /// <summary>
        /// Waits for the renderer to exit after its input is closed, and kills it if it doesn't.
        /// </summary>
        public void StopProcess()
        {
            lock (sync) {
                if (process == null) {
                    return;
                }
                process.StandardInput.Close();
                if (!process.WaitForExit(ReplyTimeoutMs)) {
                    log.Warn("Renderer process did not exit. Killing it");
                    process.Kill();
                }
                process.Dispose();
                process = null;
            }
        }

        /// <summary>
        /// A renderer still running from an earlier start is stopped first: one process per window.
        /// The base directory is the main executable's folder (a shadow-copied assembly's own
        /// location is not).
        /// </summary>
        private bool Start(string effect, params object[] options)
        {
            lock (sync) {
                StopProcess();
                string arguments = string.Join(" ", new object[] { Process.GetCurrentProcess().Id, hwnd.ToInt64(), effect }
                    .Concat(options).Select(Format));
                var startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Renderer.exe"), arguments) {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                try {
                    process = Process.Start(startInfo);
                } catch (Win32Exception e) {
                    log.Error(e, "Failed to start the renderer process");
                    return false;
                }
                if (!ReadReply(effect)) {
                    StopProcess();
                    return false;
                }
                return true;
            }
        }

        private bool Send(string command, object value)
        {
            lock (sync) {
                if (!IsStillRunning()) {
                    return false;
                }
                string line = command + " " + Format(value);
                try {
                    process.StandardInput.WriteLine(line);
                } catch (IOException e) {
                    log.Error(e, "Failed to send '{0}' to the renderer process", line);
                    return false;
                }
                return ReadReply(line);
            }
        }

        /// <summary>
        /// Reads the answer to one command. No answer in time ends the process, since a late answer
        /// would be taken for the next command's.
        /// </summary>
        private bool ReadReply(string command)
        {
            var reply = process.StandardOutput.ReadLineAsync();
            if (!reply.Wait(ReplyTimeoutMs)) {
                log.Error("Renderer process did not answer '{0}'. Killing it", command);
                process.Kill();
                return false;
            }
            if (reply.Result == "ok") {
                return true;
            }
            log.Error("Renderer process refused '{0}': {1}", command, reply.Result ?? "it exited");
            return false;
        }

        private static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
