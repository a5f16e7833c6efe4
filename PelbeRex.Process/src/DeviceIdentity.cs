using System;
using System.IO;
using System.Text;
using System.Threading;

namespace PelbeRex.Process
{
    internal static class DeviceIdentity
    {
        // Process-lifetime cache.
        private static string cachedGuid;

        // Returns this device's GUID and never returns null or empty. The GUID is read from the current
        // user's %LOCALAPPDATA% sysid.config. If that file is absent, empty, or corrupt, a new GUID is
        // minted and saved. Minting is serialized in-process behind a lock. If this fails, a GUID that is
        // not saved is returned, so a run is never blocked. The result is cached for the lifetime of this
        // process.
        internal static string GetDeviceGuid()
        {
            // The read outside the lock is a fast path. A null here only means the caller takes
            // the lock.
            if (cachedGuid != null)
            {
                return cachedGuid;
            }

            lock (LOCK)
            {
                // Re-check: another thread may have minted while this one waited on the lock.
                if (cachedGuid != null)
                {
                    return cachedGuid;
                }

                try
                {
                    string configPath = Path.Combine(LocalApplicationData.GetFolderName(true), "sysid.config");
                    string existingGuid = ReadExistingGuid(configPath);
                    if (existingGuid != null)
                    {
                        cachedGuid = existingGuid;
                        return cachedGuid;
                    }

                    cachedGuid = MintGuid(configPath);

                }
                catch
                {
                    // Any failure, including a failure to resolve the folder, gives a GUID that is
                    // not saved. A later call in this process gets the same value from the cache,
                    // but the next process mints a different one.
                    cachedGuid = Guid.NewGuid().ToString();
                }

                return cachedGuid;
            }
        }

        // Returns the existing valid device GUID from <localAppData>\sysid.config,
        // or null if the file is missing, empty, or does not contain a valid GUID.
        private static string ReadExistingGuid(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                string content = File.ReadAllText(path).Trim();
                Guid parsed;
                return Guid.TryParse(content, out parsed) ? content : null;
            }
            catch
            {
                return null;
            }
        }

        // Tries an atomic exclusive create (FileMode.CreateNew). If sysid.config already exists, adopts
        // its GUID, or replaces its content when it is not a valid GUID. Retries up to three times, then
        // returns a fresh GUID that is not saved. Always returns a non-empty GUID.
        private static string MintGuid(string path)
        {
            // There are three attempts with a 25 ms pause after a failed acquire, so waiting on a
            // busy file is bounded at about 75 ms before falling back.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    // Atomic: fails with IOException if a file already exists at path.
                    string newGuid = Guid.NewGuid().ToString();

                    // FileMode.CreateNew makes the existence check and the create one step, so
                    // when several processes race only one of them writes the file and the rest go
                    // to the adopt-or-replace path.
                    using (FileStream stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(newGuid);
                        stream.Write(bytes, 0, bytes.Length);
                    }

                    try
                    {
                        // The hidden attribute is only cosmetic. If setting it fails, the GUID
                        // that was just written stays valid.
                        File.SetAttributes(path, FileAttributes.Hidden);
                    }
                    catch
                    {
                    }

                    return newGuid;
                }
                catch (IOException)
                {
                    // File already exists (another process created it): adopt or replace it instead.
                }

                try
                {
                    return ReadOrReplaceExisting(path);
                }
                catch (IOException)
                {
                    // A short pause gives the process that holds the file time to finish writing
                    // and release it.
                    Thread.Sleep(25);
                }
            }

            return Guid.NewGuid().ToString();
        }

        // Existing-file path: opens the file exclusively and reads its content. Adopts it if it already
        // holds a valid GUID, otherwise overwrites it with a freshly minted GUID. Returns the GUID now on
        // disk. Throws IOException if the file cannot be acquired yet, so the caller retries.
        private static string ReadOrReplaceExisting(string path)
        {
            // FileShare.None keeps a second process from reading or replacing the content at the
            // same time, and it throws IOException while another process still holds the file,
            // which the caller treats as a retry.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                string content = ReadAllContent(stream);
                Guid parsed;
                if (Guid.TryParse(content, out parsed))
                {
                    return content;
                }

                Guid newGuid = Guid.NewGuid();
                string newGuidText = newGuid.ToString();
                byte[] bytes = Encoding.UTF8.GetBytes(newGuidText);

                // Truncate before writing. Otherwise leftover bytes from longer corrupt content
                // would stay after the new GUID and make the file unparsable.
                stream.SetLength(0);
                stream.Position = 0;
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();

                return newGuidText;
            }
        }

        // Reads the entire current content of the already-acquired stream and returns it
        // trimmed with UTF-8 BOM characters stripped (covers writers that may add a BOM).
        private static string ReadAllContent(FileStream stream)
        {
            stream.Position = 0;

            // The buffer is sized from the current length. A short read stops the loop, and only
            // the bytes actually read are decoded.
            byte[] buffer = new byte[stream.Length];
            int totalRead = 0;

            while (totalRead < buffer.Length)
            {
                int read = stream.Read(buffer, totalRead, buffer.Length - totalRead);
                if (read == 0)
                {
                    break;
                }

                totalRead = totalRead + read;
            }

            // A BOM written by another editor would make Guid.TryParse fail, and the file would
            // then be replaced without need.
            return Encoding.UTF8.GetString(buffer, 0, totalRead).TrimStart('\uFEFF').Trim();
        }

        // In-process mint serialization guarding the first-use race.
        private static readonly object LOCK = new object();
    }
}
