using System;
using System.IO;
using System.Threading;

namespace PelbeRex.Process
{
    /// <summary>
    /// Held for the length of a model run. Unless multiple model runs are allowed, only one run on
    /// the machine can hold it at a time: within this process it is a semaphore, across processes
    /// a lock on a file in the shared data folder. A second run fails at once while the first one
    /// holds it.
    /// </summary>
    public sealed class ModelRunLocker : IDisposable
    {
        private const string LockFileName = "modelrun.lock";

        private static readonly SemaphoreSlim s_InProcess = new SemaphoreSlim(1, 1);

        private FileStream m_LockFile;

        public ModelRunLocker(bool allowMultipleModelRuns)
        {
            if (allowMultipleModelRuns)
            {
                return;
            }

            if (!s_InProcess.Wait(0))
            {
                throw new InvalidOperationException(RunInProgressMessage);
            }

            FileStream stream = null;

            try
            {
                string path = Path.Combine(LocalApplicationData.GetFolderName(false), LockFileName);
                stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                stream.Lock(0, 1);
            }
            catch (IOException)
            {
                stream?.Dispose();
                s_InProcess.Release();
                throw new InvalidOperationException(RunInProgressMessage);
            }
            catch (Exception)
            {
                stream?.Dispose();
                s_InProcess.Release();
                throw;
            }

            m_LockFile = stream;
        }

        private static string RunInProgressMessage
        {
            get
            {
                return "Another model run is in progress, and multiple model runs are not allowed.";
            }
        }

        public void Dispose()
        {
            if (m_LockFile != null)
            {
                m_LockFile.Unlock(0, 1);
                m_LockFile.Dispose();
                m_LockFile = null;
                s_InProcess.Release();
            }
        }
    }
}
