/*
 * Runs asynchronous work off the calling thread and reports its outcome through callbacks, and
 * keeps downloaded files in a local cache. BackgroundExecuter starts the work on the thread pool
 * or, given an IBaseView, on a new thread that shows a loading indicator around it. A continuation
 * then calls onFinished on success, and calls onFailed when the task is faulted or canceled or
 * when onFinished throws. WebFileManager.GetFile runs through BackgroundExecuter: it maps a URL to
 * a local path with StringHelper and the helper path collection, reads the cached file if there is
 * one, tries the target's alternative URL next, and otherwise hands the target to the download
 * queue. FileOperationHelper writes, reads and prunes those local files, and WithDelay runs an
 * action after a pause.
 */
using App.Helpers.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace App.Helpers.Worker
{
    /// <summary>
    /// Keeps no state; every Do overload starts the work and returns at once without handing back a
    /// task, so callers learn the outcome only from the callbacks.
    /// </summary>
    public class BackgroundExecuter
    {
        protected BackgroundExecuter()
        {
        }

        /// <summary>
        /// Each read builds a new instance; since the class has no fields, any instance behaves the
        /// same.
        /// </summary>
        public static BackgroundExecuter Instance
        {
            get
            {
                return new BackgroundExecuter();
            }
        }

        /// <summary>
        /// Execute function in Background Thread
        /// </summary>
        /// <param name="onFinished">Action to be called when done</param>
        public void Do<T>(Func<Task<T>> work, Action<T> onFinished = null, Action<T> onFailed = null)
        {
            // work() itself is called on a pool thread, so even its synchronous part stays off the
            // caller's thread; a null work makes the whole call do nothing.
            Task.Run(() =>
            {
                if (work != null)
                    work().ContinueWith((arg) => 
                    {
                        // Faulted and canceled tasks both take the else branch, where onFailed
                        // gets default(T) because there is no result; the continuation runs on a
                        // pool thread, not the caller's.
                        if (arg.Status == TaskStatus.RanToCompletion)
                        {
                            //on finished
                            if (onFinished != null)
                            {
                                try
                                {
                                    onFinished(arg.Result);
                                }
                                catch (Exception ex)
                                {
                                    // If onFinished throws, onFailed still receives the successful
                                    // result, so the argument alone doesn't tell whether the work
                                    // or onFinished failed.
                                    if (onFailed != null)
                                        onFailed(arg.Result);
                                }

                            }
                        }
                        else
                        {
                            if (onFailed != null)
                                onFailed(default(T));
                        }
                    });
            });
        }


        /// <summary>
        /// Same flow as the generic overload, for work with no result: onFailed runs on a faulted
        /// or canceled task and when onFinished throws.
        /// </summary>
        public void Do(Func<Task> work, Action onFinished = null, Action onFailed = null)
        {
            Task.Run(() =>
            {
                if (work != null)
                    work().ContinueWith((arg) =>
                    {
                        if (arg.Status == TaskStatus.RanToCompletion)
                        {
                        //on finished
                        if (onFinished != null)
                            {
                                try
                                {
                                    onFinished();
                                }
                                catch (Exception ex)
                                {
                                    if (onFailed != null)
                                        onFailed();
                                }

                            }
                        }
                        else
                        {
                            if (onFailed != null)
                                onFailed();
                        }
                    });
            });
        }


        /// <summary>
        /// Behaves exactly like the non-generic overload above; T appears in no parameter, so it
        /// can't be inferred and callers must name it.
        /// </summary>
        public void Do<T>(Func<Task> work, Action onFinished = null, Action onFailed = null)
        {
            Task.Run(() =>
            {
                if (work != null)
                    work().ContinueWith((arg) =>
                    {
                        if (arg.Status == TaskStatus.RanToCompletion)
                        {
                        //on finished
                        if (onFinished != null)
                            {
                                try
                                {
                                    onFinished();
                                }
                                catch (Exception ex)
                                {
                                    if (onFailed != null)
                                        onFailed();
                                }

                            }
                        }
                        else
                        {
                            if (onFailed != null)
                                onFailed();
                        }
                    });
            });
        }



        public void Do(Func<Task> work, IBaseView ba, Action onFinished = null, Action onFailed = null)
        {
            // Runs on a dedicated thread rather than the pool; that thread just posts ShowLoading,
            // calls work() and registers the continuation, then ends, and the continuation later
            // runs on a pool thread, which is why the UI calls inside go through
            // ExecuteOnUIThread.
            Thread t = new Thread(
                    delegate (object parameter)
                    {
                        //if we have to execute something
                        if (work != null)
                        {
                        //try to excecute this long running task
                        try
                            {
                            //on UI show loading
                            ba.ExecuteOnUIThread(() => ba.ShowLoading());

                            // Loading is hidden on both branches below, after the callbacks
                            // return.
                            work().ContinueWith((arg) =>
                                {
                                //if OK
                                if (arg.Status == TaskStatus.RanToCompletion)
                                    {
                                    //on finished
                                    if (onFinished != null)
                                        {
                                            try
                                            {
                                                onFinished();
                                            }
                                            catch (Exception ex)
                                            {
                                                // If onFinished throws, onFailed runs first, then
                                                // the error message is posted, and the branch still
                                                // goes on to HideLoading.
                                                if (onFailed != null)
                                                    onFailed();

                                                ShowErrorMessage(ba);
                                            }

                                        }
                                    //on UI hide loading
                                    ba.ExecuteOnUIThread(() => ba.HideLoading());
                                    }
                                else//if not OK
                                    {
                                    if (onFailed != null)
                                            onFailed();

                                    ba.ExecuteOnUIThread(() => ba.HideLoading());
                                    }
                                });
                            }
                        catch (Exception ex)
                            {
                            // Reached when work() throws before returning a task or a call before
                            // the continuation throws; no continuation was registered, so this
                            // block is the only place loading gets hidden in that case.
                            ShowErrorMessage(ba);
                        if (onFailed != null)
                                    onFailed();
                            ba.ExecuteOnUIThread(() => ba.HideLoading());
                            }
                        }
                    }
                );

            t.Start();
        }

        private void ShowErrorMessage(IBaseView ba)
        {
            ba.ExecuteOnUIThread(() => {});
        }

        /// <summary>
        /// Result-carrying form of the overload above: on success onFinished gets the task result,
        /// on a faulted or canceled task onFailed gets default(T), and loading is hidden in both
        /// cases.
        /// </summary>
        public void Do<T>(Func<Task<T>> work, IBaseView ba, Action<T> onFinished = null, Action<T> onFailed = null)
        {
            Thread t = new Thread(
                    delegate (object activity)
                    {
                    //if we have to execute something
                    if (work != null)
                        {
                        //try to excecute this long running task
                        try
                            {
                            //on UI show loading
                            ba.ExecuteOnUIThread(() => ba.ShowLoading());

                            work().ContinueWith((arg) =>
                                {
                                //if OK
                                if (arg.Status == TaskStatus.RanToCompletion)
                                    {
                                    //on finished
                                    if (onFinished != null)
                                        {
                                            try
                                            {
                                                onFinished(arg.Result);
                                            }
                                            catch (Exception ex)
                                            {
                                                if (onFailed != null)
                                                    onFailed(arg.Result);
                                            }

                                        }
                                    //on UI hide loading
                                    ba.ExecuteOnUIThread(() => ba.HideLoading());
                                    }
                                else//if not OK
                                    {
                                    if (onFailed != null)
                                            onFailed(default(T));

                                    ba.ExecuteOnUIThread(() => ba.HideLoading());
                                    }
                                });
                            }
                        catch (Exception ex)
                            {
                            // A synchronous throw from work() ends here: the error message is
                            // posted and loading is hidden.
                            ShowErrorMessage(ba);
                            ba.ExecuteOnUIThread(() => ba.HideLoading());
                        }
                        }
                    });
            t.Start();
        }

        /// <summary>
        /// Delegate and enum types for download progress and events are nested here; no code in
        /// this class raises them.
        /// </summary>
        public delegate void ProgressUpdated(int queueLength, double progress);
        public delegate void JobFailed(DownloadQueue.DownloadTarget target, Exception ex);
        public delegate void JobStatus(double progress);
        public delegate void JobStatusCompleted(DownloadQueue.DownloadTarget target);

        public delegate void DownloadStarted(DownloadProviders id);
        public delegate void DownloadFinished(DownloadProviders id);
        /// <summary>
        /// The values are explicit, so reordering the members doesn't change their numbers.
        /// </summary>
        public enum DownloadProviders
        {
            General = 0,
            GoogleDrive = 1,
            Azure = 2
        }
    }


    /// <summary>
    /// ReadFile, SaveFile and DeleteFile turn the given name into a full path through
    /// Helper.FilePathsCollection.FileLocalPath, while DeleteAndWrite takes a full path as is.
    /// </summary>
    public static class FileOperationHelper
    {
        public static byte[] ReadFile(string name)
        {
            string filePath = Helper.FilePathsCollection.FileLocalPath(name);
            // Null means either a blank name or no file on disk; otherwise the whole file is read
            // into memory.
            if (!string.IsNullOrWhiteSpace(name) && System.IO.File.Exists(filePath))
            {
                return System.IO.File.ReadAllBytes(filePath);
            }

            return null;
        }

        public static void DeleteOldFilesInTmp(List<string> filesToSkip)
        {
            // Scans the whole MyDocuments tree, including subfolders, but deletes only pictures and
            // mp3 files; logs and other app data stay.
            var tmp = new System.IO.DirectoryInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments));
            System.IO.FileInfo[] Files = tmp.GetFiles("*.*", System.IO.SearchOption.AllDirectories);

            foreach (var file in Files)
            {
                // Skip entries must be full paths; each is matched against the file's full path,
                // ignoring case.
                var skipped = filesToSkip.Where(fts => fts.Equals(file.FullName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                if (skipped == null)
                {
                    // .png must match exactly (ignoring case), while .jpg and .mp3 only need to
                    // occur within the extension; .jpeg matches neither.
                    if (file.Extension.Equals(".png", StringComparison.InvariantCultureIgnoreCase) || file.Extension.Contains(".jpg", StringComparison.InvariantCultureIgnoreCase) || file.Extension.Contains(".mp3", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Age is measured from creation time by the local clock: 0.5 days is 12
                        // hours, so a file created 13 hours ago is deleted and one created 11
                        // hours ago stays.
                        if ((DateTime.Now - file.CreationTime).TotalDays > 0.5)
                        {
                            file.Delete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the local path, makes sure its folder exists, writes the bytes and returns the
        /// full path.
        /// </summary>
        public static string SaveFile(string filePath, byte[] toSave)
        {
            int tries = 0;
            string file = Helper.FilePathsCollection.FileLocalPath(filePath);
            // The folder is the path with the file name cut out, so a path ending in img\a.png
            // gives one ending in img\; Replace removes every occurrence of the name, including
            // one inside a folder name.
            string folderLocation = file.Replace(StringHelper.GetFileNameFromPath(file), string.Empty);
            System.IO.Directory.CreateDirectory(folderLocation);

            try
            {
                DeleteAndWrite(file, toSave);
            }
            catch (Exception ex)
            {
                // The first failure counts as try one; the loop then makes up to five more
                // immediate attempts (tries 1 to 5), six in all, and stops at the first that
                // succeeds.
                tries++;
                for (; tries < 6; tries++)
                {
                    try
                    {
                        DeleteAndWrite(file, toSave);
                        break;
                    }
                    catch
                    { }
                }
            }

            // The path is returned even when every attempt failed, because the last error is
            // swallowed.
            return file;
        }

        /// <summary>
        /// Any existing file is deleted first, so opening with FileMode.Append starts an empty file
        /// and the bytes replace the old content instead of being added to it.
        /// </summary>
        public static void DeleteAndWrite(string filePath, byte[] toSave)
        {
            if (System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);

            using (var pfs = new System.IO.FileStream(filePath, System.IO.FileMode.Append, System.IO.FileAccess.Write))
            {
                pfs.Write(toSave, 0, toSave.Length);
            }
        }

        /// <summary>
        /// Does nothing when the resolved file doesn't exist.
        /// </summary>
        public static void DeleteFile(string fileName)
        {
            string filePath = Helper.FilePathsCollection.FileLocalPath(fileName);
            if (System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);
        }
    }

    /// <summary>
    /// Path and URL string helpers; none of them touch the file system.
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// Gets the file name
        /// </summary>
        /// <returns>The file name.</returns>
        /// <param name="path">Path.</param>
        public static string GetFileName(string path, string cdnUrl)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // For a CDN URL, the "?sv=" query and everything after it are dropped, then the CDN
            // prefix is removed, so cdnUrl followed by img/a.png?sv=1 gives img/a.png.
            if (path.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) && path.Contains(cdnUrl))
            {
                if (path.Contains("?sv="))
                {
                    var pos = path.IndexOf("?sv=", StringComparison.InvariantCultureIgnoreCase);
                    path = path.Remove(pos);
                }

                return path.Replace(cdnUrl, string.Empty);
            }

            // For any other web URL, the scheme is stripped and the result is kept from the first
            // slash after the host, leading slash included, so host h with path /x/y.png gives
            // /x/y.png. https is tested first because every https URL also starts with http. With
            // no slash after the host, IndexOf returns -1 and Substring throws.
            if (path.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) && !path.Contains(cdnUrl))
            {
                int index = -1;

                if (path.StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
                {
                    var notHttps = path.Replace("https://", "");
                    index = notHttps.IndexOf("/", StringComparison.InvariantCultureIgnoreCase);
                    return notHttps.Substring(index);
                }
                else
                {
                    var notHttps = path.Replace("http://", "");
                    index = notHttps.IndexOf("/", StringComparison.InvariantCultureIgnoreCase);
                    return notHttps.Substring(index);
                }
            }

            // Anything not starting with http is taken to be a relative name already and is
            // returned unchanged.
            if (!path.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                return path;

            return null;

        }


        /// <summary>
        /// Generates the name of the random file.
        /// </summary>
        /// <returns>The random file name.</returns>
        public static string GenerateRandomFileName(string ext)
        {
            // Builds 32 hex digits from a new GUID with its dashes removed, then a dot and ext, so
            // ext is given without a dot: "png" gives a name ending in .png.
            return Guid.NewGuid().ToString().Replace("-", "") + "." + ext;
        }


        /// <summary>
        /// Gets the name of the file from path.
        /// </summary>
        /// <returns>The file name from path.</returns>
        /// <param name="path">Path.</param>
        public static string GetFileNameFromPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // The "?sv=" query is cut off before splitting, so it never ends up in the returned
            // name.
            if (path.Contains("?sv="))
            {
                var pos = path.IndexOf("?sv=", StringComparison.InvariantCultureIgnoreCase);
                path = path.Remove(pos);
            }

            if (path.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                // URLs are split on '/' and the last segment is returned; a URL ending in '/'
                // gives an empty string.
                var arr = path.Split('/');
                return arr[arr.Length - 1];
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // Local paths accept both separators because '/' is turned into '\' first, so
                    // a/b\c.txt gives c.txt.
                    path = path.Replace('/', '\\');
                    var arr = path.Split('\\');
                    return arr[arr.Length - 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Picks one of three forms from the last decimal digit of number: 1 gives one, 2 to 4 give
        /// four, and 0 and 5 to 9 give five, so 21 gives one, 23 gives four and 25 gives five. Only
        /// the last character is read, so a minus sign has no effect.
        /// </summary>
        public static int GetCorrectCyryllicPluralCase(int number, int one, int four, int five)
        {
            var strNumber = number.ToString();

            var whole = strNumber[strNumber.Length - 1];
            int last = int.Parse(whole.ToString());

            if (last == 0)
            {
                return five;
            }
            else if (last == 1)
            {
                return one;
            }
            else if (last > 1 && last < 5)
            {
                return four;
            }
            else if (last > 4)
            {
                return five;
            }
            return -1;
        }

        /// <summary>
        /// Same last-digit rule as the int overload, returning one of the given strings.
        /// </summary>
        public static string GetCorrectCyryllicPluralCase(int number, string one, string four, string five)
        {
            var strNumber = number.ToString();

            var whole = strNumber[strNumber.Length - 1];
            int last = int.Parse(whole.ToString());

            if (last == 0)
            {
                return five;
            }
            else if (last == 1)
            {
                return one;
            }
            else if (last > 1 && last < 5)
            {
                return four;
            }
            else if (last > 4)
            {
                return five;
            }
            return "";
        }

        /// <summary>
        /// Only CDN URLs without the "dalsanor" marker are rewritten; all other URLs come back
        /// unchanged.
        /// </summary>
        public static string GetOptimizedUrl(int width, string large, string medium, string url, string cdnUrl)
        {
            if (!url.Contains(cdnUrl) || url.Contains("dalsanor"))
            {
                return url;
            }

            // Above 1280 the full-size URL is kept, 781 to 1280 inserts large and up to 780
            // inserts medium, each placed right before the file name, so the prefix carries its
            // own slash. For example, width 1000 with large "L/" turns c/img/a.png into
            // c/img/L/a.png.
            if (width > 1280)
            {
                return url;
            }
            else if (width > 780 && width <= 1280)
            {
                var index = url.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);

                var firstHalf = url.Substring(0, index + 1);
                var secondHalf = url.Substring(index + 1);

                return firstHalf + large + secondHalf;
            }
            else if (width <= 780)
            {
                var index = url.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);

                var firstHalf = url.Substring(0, index + 1);
                var secondHalf = url.Substring(index + 1);
                return firstHalf + medium + secondHalf;
            }

            return "";
        }

        public static string GetDefaultUrlFromOptimized(string url)
        {
            // "xxx" is tested before "xx" because "xx" also matches inside "xxx/": stripping "xx/"
            // from a/xxx/b.png would leave a/x/b.png. Replace removes every occurrence, and a URL
            // with neither marker comes back unchanged.
            if (url.Contains("xxx"))
            {
                return url.Replace("xxx/", "");
            }
            else if (url.Contains("xx"))
            {
                return url.Replace("xx/", "");
            }

            return url;
        }

        public static string ModifyUrl(string url, string modifier)
        {
            // Inserts modifier just before the file name, so a/b/c.png with "m/" gives
            // a/b/m/c.png; Replace drops every occurrence of the name, including an earlier one in
            // the URL.
            var name = GetFileNameFromPath(url);

            return url.Replace(name, "") + modifier + name;
        }

        /// <summary>
        /// Returns the path minus its file name, keeping the trailing separator, so a\b\c.txt gives
        /// a\b\.
        /// </summary>
        public static string GetFolderPath(string path)
        {
            return path.Replace(GetFileNameFromPath(path), "");
        }
    }

    /// <summary>
    /// Serves files by URL from the local cache and queues a download when neither URL is cached.
    /// </summary>
    public class WebFileManager
    {
        static WebFileManager _inst = null;

        WebFileManager()
        {

        }

        /// <summary>
        /// Created on the first read and reused afterwards.
        /// </summary>
        public static WebFileManager Instance
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new WebFileManager();
                }

                return _inst;
            }
        }

        public void GetFile(Worker.DownloadQueue.BinaryDownloadTarget obj, Action<string> oAction)
        {
            // Unwrapped below: the work ends with the config load and file reads, and their errors
            // fault its task instead of escaping from an async void.
            Task<Task> todo = new Task<Task>(async () =>
            {
                // With no URL at all, the callback gets null straight away and nothing is read or
                // queued.
                if (string.IsNullOrWhiteSpace(obj.TargetUrl) && string.IsNullOrWhiteSpace(obj.AlternativeUrl))
                {
                    obj.PostDownloadAction(null);
                    return;
                }

                // The CDN prefix comes from the config of the target's view, so each request
                // awaits it before any path can be mapped.
                var config = await obj.Activity.GetConfig();
                string cdnUrl = config.CdnUrl;
                string file = Helper.FilePathsCollection.FileLocalPath(StringHelper.GetFileName(obj.TargetUrl,cdnUrl));

                if (File.Exists(file))
                {
                    ReadFromFs(obj, oAction, file);
                }
                else
                {
                    string altFile = Helper.FilePathsCollection.FileLocalPath(StringHelper.GetFileName(obj.AlternativeUrl, cdnUrl));

                    if (File.Exists(altFile))
                    {
                        ReadFromFs(obj, oAction, altFile);
                    }
                    else
                    {
                        // Before queuing, AlternativeUrl is reset to the unoptimized form of
                        // TargetUrl, replacing whatever the caller set.
                        obj.AlternativeUrl = StringHelper.GetDefaultUrlFromOptimized(obj.TargetUrl);
                        DownloadQueue.DownloadQueue.Instance.AddToQueue(obj);
                    }
                }
            });

            // Starting the cold task inside work keeps even its synchronous part off the caller's
            // thread; Unwrap gives a task that ends when the async body does, not when it first
            // awaits.
            BackgroundExecuter.Instance.Do(() =>
            {
                todo.Start();
                return todo.Unwrap();
            });
        }

        /// <summary>
        /// With oAction, the caller gets the cached path and reads the file itself; otherwise the
        /// bytes are read here and passed to PostDownloadAction. Either callback runs on a
        /// background thread.
        /// </summary>
        protected void ReadFromFs(Worker.DownloadQueue.BinaryDownloadTarget obj, Action<string> oAction, string fileLocalPath)
        {
            if (oAction != null)
            {
                oAction(fileLocalPath);
            }
            else
            {
                var data = File.ReadAllBytes(fileLocalPath);
                obj.PostDownloadAction(data);
            }
        }

        /// <summary>
        /// AlternativeUrl is set to the unoptimized form of url, so a cached full-size copy is used
        /// when the sized one isn't on disk.
        /// </summary>
        public void GetFile(string url, IBaseView activity, Action<byte[]> callBack, Action<string> oAction)
        {
            var obj = new Worker.DownloadQueue.BinaryDownloadTarget()
            {
                TargetUrl = url,
                Activity = activity,
                AlternativeUrl = StringHelper.GetDefaultUrlFromOptimized(url),
                PostDownloadAction = callBack
            };

            GetFile(obj, oAction);
        }
    }

    public class WithDelay
    {
        /// <summary>
        /// Fire and forget: a pool thread is blocked for the delay, then toExecute is called.
        /// Nothing is returned, so the caller can't await it or see its exceptions, and an async
        /// lambda passed here runs as async void.
        /// </summary>
        public static void Execute(int milis, Action toExecute)
        {
            var task = new Task<int>(() =>
            {
                Task.Delay(milis).Wait();
                toExecute?.Invoke();
                return 1;
            });

            task.Start();
        }

        /// <summary>
        /// Awaitable form: waits without blocking a thread, then returns what toExecute's task
        /// yields.
        /// </summary>
        public async static Task<T> Execute<T>(int milis, Func<Task<T>> toExecute)
        {
            await Task.Delay(milis);

            return await toExecute?.Invoke();
        }

        public async static Task ExecuteAsync(int milis, Func<Task> toExecute)
        {
            await Task.Delay(milis);

            await toExecute?.Invoke();
        }
    }
}
