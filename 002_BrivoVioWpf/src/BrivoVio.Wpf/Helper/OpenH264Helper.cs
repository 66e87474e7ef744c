/*
 * Checks, installs and removes the OpenH264 library in the external library folder. Install and
 * uninstall launch a bundled setup executable through the shell with the "runas" verb, which
 * requests elevation. Each awaits the process exit on a pool thread and reports success as exit
 * code 0.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace BrivoVio.Wpf.Helper
{
    public class OpenH264Helper
    {
        private readonly FilePathHelper _filePathHelper;
        private string ProcessPath { get; }

        public OpenH264Helper(FilePathHelper filePathHelper)
        {
            _filePathHelper = filePathHelper;
            // The setup tool is located relative to the application's base directory, not the
            // current working directory.
            ProcessPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"ex-lib\video-setup\BrivoVio.VideoSetup.exe");
        }

        /// <summary>
        /// インストール状態
        /// </summary>
        public bool IsInstalled()
        {
            var gpl = Path.Combine(_filePathHelper.ExternalLibraryPath, "gpl-shared/libopenh264.dll");
            var lgpl = Path.Combine(_filePathHelper.ExternalLibraryPath, "shared/libopenh264.dll");
            // The library counts as installed only when both the gpl-shared and the shared copies
            // exist.
            return File.Exists(gpl) && File.Exists(lgpl);
        }

        /// <summary>
        /// OpenH264をエンジンに配置する
        /// </summary>
        public async Task<bool> InstallAsync()
        {
            var psi = new ProcessStartInfo()
            {
                FileName = ProcessPath,
                UseShellExecute = true,
                Arguments = $@"""-prefix-{_filePathHelper.ExternalLibraryPath.Trim('\\')}""",
                Verb = "runas"
            };
            Process process;
            try
            {
                var p = Process.Start(psi);
                if (p == null)
                {
                    // A null process is treated like a failed launch and goes to the same false
                    // result.
                    throw new Win32Exception();
                }

                process = p;
            }
            catch (Win32Exception)
            {
                return false;
            }

            // WaitForExit blocks, so it runs on a pool thread. Because of ConfigureAwait(false),
            // the code after it may not resume on the calling UI thread.
            await Task.Run(() =>
            {
                process.WaitForExit();
            }).ConfigureAwait(false);

            return process.ExitCode == 0;
        }

        /// <summary>
        /// OpenH264をエンジンから削除する
        /// </summary>
        public async Task<bool> UninstallAsync()
        {
            var psi = new ProcessStartInfo()
            {
                FileName = ProcessPath,
                UseShellExecute = true,
                Arguments = $@"-delete ""-prefix-{_filePathHelper.ExternalLibraryPath.Trim('\\')}""",
                Verb = "runas"
            };
            Process process;
            try
            {
                var p = Process.Start(psi);
                if (p == null)
                {
                    throw new Win32Exception();
                }

                process = p;
            }
            catch (Win32Exception)
            {
                return false;
            }

            // The wait works the same way as in install: a blocking wait on a pool thread whose
            // continuation is not bound to the caller's context.
            await Task.Run(() =>
            {
                process.WaitForExit();
            }).ConfigureAwait(false);

            return process.ExitCode == 0;
        }
    }
}
