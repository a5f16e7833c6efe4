using System;
using System.IO;
using System.Threading;

namespace PelbeRex.Process
{
    /// <summary>
    /// A machine-wide critical section for the licence check, so that two PelbeRex processes (or
    /// two threads of one) don't read and update the licence and sign-in files at the same time.
    /// Create waits until no one else holds it; Dispose releases it.
    /// </summary>
    public sealed class Synchronizer : IDisposable
    {
        private const string LockFileName = "license.lock";
        private const int RetryMilliseconds = 100;

        private static readonly SemaphoreSlim s_InProcess = new SemaphoreSlim(1, 1);

        private FileStream m_LockFile;

        private Synchronizer(FileStream lockFile)
        {
            m_LockFile = lockFile;
        }

        public static Synchronizer Create()
        {
            s_InProcess.Wait();

            try
            {
                string path = Path.Combine(LocalApplicationData.GetFolderName(false), LockFileName);
                FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

                while (true)
                {
                    try
                    {
                        stream.Lock(0, 1);
                        return new Synchronizer(stream);
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(RetryMilliseconds);
                    }
                }
            }
            catch (Exception)
            {
                s_InProcess.Release();
                throw;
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
