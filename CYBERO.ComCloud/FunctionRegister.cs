/*
 * Keeps a record of outgoing function calls keyed by their result identifier, each with a status
 * and the time of its last status change, and mirrors that record to a JSON file at FilePath.
 * AddFunction and SetStatus change entries and call NotifyChanged, which raises
 * OnFunctionRegisterChanged and starts a save. RecycleList is meant to be run repeatedly: it
 * resends unanswered async calls through the connection, drops finished entries and turns overdue
 * ones into local timeout results. One SemaphoreSlim guards both the dictionary and the file
 * write. FilePath should be set before ReadFromFile or the first change.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace CYBERO.ComCloud
{
    public class FunctionRegister
    {
        public string FilePath { get; set; } = "";

        /// <summary>
        /// Seconds an async call may stay at status 0 before RecycleList sends it again; it is
        /// compared against TotalSeconds.
        /// </summary>
        public int ResendInterval { get; set; } = 600;
        /// <summary>
        /// Seconds an entry with status 1, or 10 and above, is kept after its last status change
        /// before RecycleList removes it.
        /// </summary>
        public int DropOnFinishedInterval { get; set; } = 10;

        public event EventHandler? OnFunctionRegisterChanged;

        /// <summary>
        /// True only while RecycleList runs; it is set before the semaphore is awaited and cleared
        /// in that method's finally block.
        /// </summary>
        public bool IsRecycling { get; private set; } = false;
        public DateTime LastRecycleRun { get; set; } = DateTime.Now;

        /// <summary>
        /// Used by RecycleList to resend calls and to feed timeout results back in; every use there
        /// is guarded by a null check.
        /// </summary>
        private ComCloudConnection _connection;

        public FunctionRegister(ComCloudConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Keyed by ResultIdent; RecycleList removes entries by the entry's own ResultIdent, so the
        /// two must match.
        /// </summary>
        private Dictionary<string, CalledFunction> _list = new Dictionary<string, CalledFunction>();

        /// <summary>
        /// Single-slot lock for _list and for the file write in SaveToFile; it is not reentrant, so
        /// code holding it must not synchronously wait on it again.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public CalledFunction AddFunction(string aDest, string aResIdent, string aFunctionName, byte[] aData, FunctionCallOptions aOptions
                                      ,bool aAsync)
        {
            var entry = new CalledFunction();
            entry.Destination = aDest;
            entry.ResultIdent = aResIdent;
            entry.FunctionName = aFunctionName;
            entry.RawData = aData;
            entry.Status = 0;
            entry.CallTime = DateTime.Now;
            entry.LastStateChange = DateTime.Now;
            entry.IsAsync = aAsync;
            // A null aOptions leaves entry.Options as CalledFunction created it; otherwise its
            // values are copied in through Assign.
            if (aOptions != null)
            {
                entry.Options.Assign(aOptions);
            }

            _semaphore.Wait();
            try
            {
                // A duplicate aResIdent makes Dictionary.Add throw; the finally block still
                // notifies, saves and releases, and the exception reaches the caller.
                _list.Add(aResIdent, entry);
            }
            finally
            {
                // SaveToFile is started without being awaited; since the semaphore is still held
                // here, its WaitAsync cannot complete until the Release below, so the file is
                // written afterwards.
                NotifyChanged(true);
                _semaphore.Release();
            }
            return entry;
        }

        public CalledFunction? SetStatus(string aResIdent, int aStatus)
        {
            // A timeout status is not stored: the call returns null and leaves the entry and its
            // timestamp unchanged.
            if (aStatus == CrossPacket.frTimeout)
            {
                return null;
            }

            CalledFunction? entry = null;
            _semaphore.Wait();
            try
            {
                // An unknown aResIdent leaves entry null, so nothing is changed or saved and null
                // is returned.
                _list.TryGetValue(aResIdent, out entry);
                if (entry != null)
                {
                    entry.Status = aStatus;
                    entry.LastStateChange = DateTime.Now;
                    // Notifies while the semaphore is held; the save started here waits until the
                    // Release in the finally block.
                    NotifyChanged(true);
                }
            }
            finally
            {
                _semaphore.Release();
            }
            return entry;
        }

        public CalledFunction? GetItem(string aResIdent)
        {
            CalledFunction? answ = null;
            _semaphore.Wait();
            try
            {
                _list.TryGetValue(aResIdent, out answ);
            }
            finally
            {
                _semaphore.Release();
            }
            return answ;
        }

        /// <summary>
        /// Raises the event on the calling thread, then, if aSave is set, starts SaveToFile without
        /// awaiting it, so its completion is not observed here.
        /// </summary>
        public void NotifyChanged(bool aSave)
        {
            System.Diagnostics.Debug.WriteLine("Funktionsliste geändert");
            OnFunctionRegisterChanged?.Invoke(this, EventArgs.Empty);
            if (aSave)
            {
                SaveToFile();
            }
        }

        /// <summary>
        /// One pass over all entries, chosen by Status. Status 0 with an async call is resent after
        /// ResendInterval. Status 1 or 10 and above is dropped after DropOnFinishedInterval. Status
        /// 5 and 2 time out after Options.Timeout, and so does 6, but only for sync calls. Sync
        /// calls at status 0 and statuses 3, 4 and 7 to 9 are left alone. The semaphore stays held
        /// across the awaited connection calls.
        /// </summary>
        public async Task RecycleList()
        {
            bool changed = false;

            IsRecycling = true;

            await _semaphore.WaitAsync();
            try
            {
                foreach (var item in _list.Values)
                {
                    if (item.Status == 0)
                    {
                        if (item.IsAsync) // asynchrone Aufrufe, immer wenn keine Antwort da ist
                        {
                            // Duration makes the difference positive. For example, with
                            // ResendInterval 600, an entry last changed 11 minutes ago (660 s) is
                            // resent, while one changed 9 minutes ago is not.
                            TimeSpan dur = item.LastStateChange - DateTime.Now;
                            dur = dur.Duration();
                            if (dur.TotalSeconds > ResendInterval)
                            {
                                if (_connection != null)
                                {
                                    await _connection._CallFunction(item.IsAsync, item.Destination, item.FunctionName, item.RawData, item.ResultIdent, item.Options);
                                }
                                // Resetting the timestamp restarts the interval, so the next
                                // resend comes no sooner than ResendInterval seconds later; the
                                // status stays 0. This also happens when _connection is null.
                                item.LastStateChange = DateTime.Now;
                                changed = true;
                            }
                        }
                    }
                    else if ((item.Status == 1) || (item.Status >= 10))
                    {
                        TimeSpan dur = item.LastStateChange - DateTime.Now;
                        dur = dur.Duration();
                        if (dur.TotalSeconds > DropOnFinishedInterval)
                        {
                            _list.Remove(item.ResultIdent);
                            changed = true;
                        }
                    }
                    else if (item.Status == 5) // Queued
                    {
                        TimeSpan dur = item.LastStateChange - DateTime.Now;
                        dur = dur.Duration();
                        // Options.Timeout is compared in seconds here; for example, a timeout of
                        // 30 removes an entry that has been queued for 31 seconds.
                        if (dur.TotalSeconds > item.Options.Timeout)
                        {
                            // Timeout-Result
                            if (_connection != null)
                            {
                                // The result packet carries frTimeout and empty data and is passed
                                // to PubProcessPacketAsync, so local result handling runs as if a
                                // timeout answer had arrived.
                                CrossPacket packet = CrossPacket.CreateFunctionResult(_connection.OwnGUID,
                                    _connection.OwnGUID, // b.z. will man die Verarbeitung nicht vorbei am ClientRegister machen
                                    item.ResultIdent, CrossPacket.frTimeout, Array.Empty<byte>());
                                await _connection.PubProcessPacketAsync(packet);
                            }
                            // The entry is removed even when _connection is null, in which case no
                            // timeout result is produced.
                            _list.Remove(item.ResultIdent);
                            changed = true;
                        }
                    }
                    else if ((item.Status == 6)) // Exec
                    {
                        // Nur sync-Calls
                        if (!item.IsAsync)
                        {
                            TimeSpan dur = item.LastStateChange - DateTime.Now;
                            dur = dur.Duration();
                            // Async calls in Exec state are never timed out here; they stay until
                            // their status changes.
                            if (dur.TotalSeconds > item.Options.Timeout)
                            {
                                if (_connection != null)
                                {
                                    CrossPacket packet = CrossPacket.CreateFunctionResult(_connection.OwnGUID,
                                        _connection.OwnGUID,
                                        item.ResultIdent, CrossPacket.frTimeout, Array.Empty<byte>());
                                    await _connection.PubProcessPacketAsync(packet);
                                }
                                _list.Remove(item.ResultIdent);
                                changed = true;
                            }
                        }
                    }
                    else if (item.Status == 2) // Pending
                    {
                        TimeSpan dur = item.LastStateChange - DateTime.Now;
                        dur = dur.Duration();
                        if (dur.TotalSeconds > item.Options.Timeout)
                        {
                            if (_connection != null)
                            {
                                CrossPacket packet = CrossPacket.CreateFunctionResult(_connection.OwnGUID,
                                    _connection.OwnGUID,
                                    item.ResultIdent, CrossPacket.frTimeout, Array.Empty<byte>());
                                await _connection.PubProcessPacketAsync(packet);
                            }
                            _list.Remove(item.ResultIdent);
                            changed = true;
                        }
                    }
                }
            }
            finally
            {
                // The semaphore is released before NotifyChanged so the save started there can
                // take it. LastRecycleRun and IsRecycling are updated even if a connection call
                // threw.
                _semaphore.Release();
                if (changed)
                {
                    NotifyChanged(true);
                }
                IsRecycling = false;
                LastRecycleRun = DateTime.Now;
            }
        }

        /// <summary>
        /// Writes a snapshot of all entries as indented JSON, replacing the file at FilePath. Write
        /// errors, including an empty FilePath rejected by File.Create, go only to debug output,
        /// and the semaphore is released either way.
        /// </summary>
        public async Task SaveToFile()
        {
            JsonSerializerOptions jos = new JsonSerializerOptions();
            jos.WriteIndented = true;

            await _semaphore.WaitAsync();
            try
            {
                // Semaphore, damit kein weiterer Zugriff auf die Datei erfolgt
                List<CalledFunction> items = _list.Values.ToList();
                try
                {
                    using FileStream createStream = File.Create(FilePath);
                    await JsonSerializer.SerializeAsync(createStream, items, jos);
                    createStream.Flush();
                } 
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Adds entries from FilePath to the current list without clearing it; a missing file does
        /// nothing. The file is read before the semaphore is taken, and read errors are not caught
        /// in this method.
        /// </summary>
        public async Task ReadFromFile()
        {
            if (File.Exists(FilePath))
            {
                var jsonString = await File.ReadAllTextAsync(FilePath);
                try
                {
                    var items = JsonSerializer.Deserialize<List<CalledFunction>>(jsonString);
                    await _semaphore.WaitAsync();
                    try
                    {
                        // A JSON null makes items null and throws here, and a ResultIdent already
                        // in the list makes Add throw. Both are caught below, and entries added
                        // before the failure remain.
                        foreach (var item in items!)
                        {
                            _list.Add(item.ResultIdent, item);
                        }
                    }
                    finally
                    {
                        _semaphore.Release();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Writes one line per dictionary entry using KeyValuePair's ToString, which shows the key
        /// and value in brackets.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            _semaphore.Wait();
            try
            {
                foreach (var item in _list)
                {
                    sb.AppendLine(item.ToString());
                }
            }
            finally
            {
                _semaphore.Release();
            }
            return sb.ToString();
        }

    }
}
