/*
 * Tests App.Helpers' background workers and helpers directly. The areas covered are TaskExecuter's
 * retries, AES file streams keyed per user and file, the shared DownloadQueue with plain,
 * encrypted and chunked downloads, BackgroundExecuter's loading view, tmp-file clearing,
 * WebFileManager's cache, chat text filling and the error logger. Files go under
 * TestEnvironment.Documents, HTTP comes from the FileHost helper, and results arrive on
 * TaskCompletionSource tasks awaited with Within. The nested classes implement IBaseView and
 * IChatContext with just enough behaviour to record what the code under test calls.
 */
using System.Text;
using App.Helpers.Entities;
using App.Helpers.Helper;
using App.Helpers.Helper.Crypto;
using App.Helpers.Objects;
using App.Helpers.Settings;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects.Base;
using App.Helpers.Worker;
using App.Helpers.Worker.DownloadQueue;
using App.Helpers.Worker.TaskHandler;

namespace AppHelpers.Tests;

public class LibraryJobTests
{
    /// <summary>
    /// The fixed owner feeds every GenerateKey call. The same owner and file path must give the
    /// same key, or written data cannot be read back.
    /// </summary>
    static readonly User Owner = new() { Id = 7, Created = new DateTime(2024, 3, 1), Exid = "google-sub-0007" };

    [Fact]
    public async Task TaskExecuterRetriesFiveTimesThenReportsTheLastError()
    {
        var attempts = 0;
        string reported = null;
        var executer = new TaskExecuter((ex, msg) => reported = ex.Message, 1);

        // Every attempt throws. ExecuteAsync runs 6 times in all, the first plus five retries,
        // returns null (the default for string) and reports only the last message, "down 6".
        var result = await executer.ExecuteAsync<string>(() => { attempts++; throw new InvalidOperationException("down " + attempts); });

        Assert.Null(result);
        Assert.Equal(6, attempts);
        Assert.Equal("down 6", reported);
    }

    [Fact]
    public async Task AesStreamsReadBackWhatWasWrittenWithTheUsersKey()
    {
        // 400 copies of the 12-character phrase make 4800 bytes, enough to span many cipher
        // blocks.
        var original = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("calm breath ", 400)));
        var file = Path.Combine(TestEnvironment.Documents, "aes-" + Guid.NewGuid());
        // The generator returns a key of the requested size, derived from the owner and this
        // file's path.
        Func<int, byte[]> key = size => AesCryptoStreamHandler.GenerateKey(Owner, file, size);

        using (var fs = File.Create(file))
        using (var enc = AesCryptoStreamHandler.CreateCryptoStreamAESWrite(key, fs))
            enc.Write(original);
        // Past the leading 16 bytes, the file does not match the plain text, so the writer stored
        // ciphertext rather than a copy.
        Assert.NotEqual(original, File.ReadAllBytes(file).Skip(16).Take(original.Length).ToArray());

        // Reading with the same generator over the same path must give back every original byte.
        using var read = AesCryptoStreamHandler.CreateCryptoStreamAESRead(key, File.OpenRead(file));
        var copy = new MemoryStream();
        await read.CopyToAsync(copy);
        Assert.Equal(original, copy.ToArray());
    }

    [Fact]
    public async Task DownloadQueueFetchesPlainThenEncryptedFiles()
    {
        // 3000 copies of the 5-character word make a 15000-byte body.
        var body = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("wave ", 3000)));
        using var host = new FileHost(body);
        var plainDone = new TaskCompletionSource<string>();
        var encryptedDone = new TaskCompletionSource<string>();
        var plainFile = Path.Combine(TestEnvironment.Documents, "dl", "plain.wav");
        var encryptedFile = Path.Combine(TestEnvironment.Documents, "dl", "enc.wav");
        // The key is tied to encryptedFile, so the read below must use the same path to decrypt.
        Func<int, byte[]> key = size => AesCryptoStreamHandler.GenerateKey(Owner, encryptedFile, size);

        DownloadQueue.Instance.AddToQueue(new FileDownloadTarget
        {
            TargetUrl = host.Url + "plain.wav", OutputFile = plainFile, PostDownloadAction = SlowCallback(plainDone, host.Url + "plain.wav")
        });
        DownloadQueue.Instance.AddToQueue(new EncryptedFileDownloadTarget
        {
            TargetUrl = host.Url + "enc.wav", OutputFile = encryptedFile, Generator = key, PostDownloadAction = SlowCallback(encryptedDone, host.Url + "enc.wav")
        });

        // The plain file must equal the body as served. The encrypted one must decrypt to it with
        // the key from its own path.
        Assert.Equal(body, File.ReadAllBytes(await plainDone.Within()));
        using var read = AesCryptoStreamHandler.CreateCryptoStreamAESRead(key, File.OpenRead(await encryptedDone.Within()));
        var copy = new MemoryStream();
        await read.CopyToAsync(copy);
        Assert.Equal(body, copy.ToArray());
    }

    /// <summary>A post-download callback that takes a while; its job must complete, and free its URL, only after it.</summary>
    static Func<string, Task> SlowCallback(TaskCompletionSource<string> done, string url) => async path =>
    {
        await Task.Delay(300);
        if (DownloadQueue.Instance.IsInQueue(url)) done.SetResult(path);
        else done.SetException(new Exception("the job completed before its callback ended"));
    };

    [Fact]
    public async Task DownloadsOfUnknownLengthEachLetTheQueueGoOn()
    {
        var body = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("rain ", 3000)));
        // Chunked serving sends no length. Byte, file, encrypted and byte downloads are queued
        // together, and each must still finish.
        using var host = new FileHost(body, chunked: true);
        var folder = Path.Combine(TestEnvironment.Documents, "chunked");
        var file = new TaskCompletionSource<string>();
        var encrypted = new TaskCompletionSource<string>();
        var bytes = new TaskCompletionSource<byte[]>();
        var last = new TaskCompletionSource<byte[]>();

        DownloadQueue.Instance.AddToQueue(host.Url + "a.wav", data => bytes.SetResult(data));
        DownloadQueue.Instance.AddToQueue(new FileDownloadTarget
        {
            TargetUrl = host.Url + "b.wav", OutputFile = Path.Combine(folder, "b.wav"), PostDownloadAction = path => { file.SetResult(path); return Task.CompletedTask; }
        });
        DownloadQueue.Instance.AddToQueue(new EncryptedFileDownloadTarget
        {
            TargetUrl = host.Url + "c.wav", OutputFile = Path.Combine(folder, "c.wav"), Generator = size => AesCryptoStreamHandler.GenerateKey(Owner, "c.wav", size),
            PostDownloadAction = path => { encrypted.SetResult(path); return Task.CompletedTask; }
        });
        DownloadQueue.Instance.AddToQueue(host.Url + "d.wav", data => last.SetResult(data));

        Assert.Equal(body, await bytes.Within());
        Assert.Equal(body, File.ReadAllBytes(await file.Within()));
        Assert.True(File.Exists(await encrypted.Within()));
        Assert.Equal(body, await last.Within());
    }

    [Fact]
    public async Task TheLoadingIndicatorStaysUntilTheWorkEndsAndGoesWhenItFails()
    {
        // The view and Do share the same 500 ms task, so Hidden is true only if HideLoading came
        // after the work ended.
        var work = Task.Delay(500);
        var view = new LoadingView(work);
        BackgroundExecuter.Instance.Do(() => work, view);
        Assert.True(await view.Hidden.Within(), "hidden while the work was still running");

        // With no work given, Hidden becomes true whenever HideLoading is called. Awaiting it
        // shows that a failed task still hides the indicator.
        var failing = new LoadingView(null);
        BackgroundExecuter.Instance.Do<int>(() => Task.FromException<int>(new TimeoutException()), failing);
        await failing.Hidden.Within(5);
    }

    [Fact]
    public void ClearingTheTmpFilesDeletesOnlyOldPicturesAndMp3s()
    {
        // Both files are made a day old. After clearing with an empty list, the log stays and the
        // picture is gone.
        var log = Path.Combine(TestEnvironment.Documents, "Logs", "old-error.txt");
        var picture = Path.Combine(TestEnvironment.Documents, "images", "old-tile.png");
        foreach (var file in new[] { log, picture })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "x");
            File.SetCreationTime(file, DateTime.Now.AddDays(-1));
        }

        FileOperationHelper.DeleteOldFilesInTmp(new List<string>());
        Assert.Equal((true, false), (File.Exists(log), File.Exists(picture)));
    }

    [Fact]
    public async Task WebFileManagerFetchesOnceThenServesTheCachedCopy()
    {
        using var host = new FileHost(new byte[] { 1, 2, 3, 4 });
        // The view's configuration sets CdnUrl to the host's URL.
        var view = new ConfigView(host.Url);
        var first = new TaskCompletionSource<byte[]>();
        WebFileManager.Instance.GetFile(host.Url + "images/tile.png", view, bytes => first.SetResult(bytes), null);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, await first.Within());

        var second = new TaskCompletionSource<string>();
        // The second request asks only for a path. The cached file holds the same four bytes, and
        // a hit count of 1 shows the server was asked once.
        WebFileManager.Instance.GetFile(host.Url + "images/tile.png", view, null, path => second.SetResult(path));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(await second.Within()));
        Assert.Equal(1, host.Hits);
    }

    [Fact]
    public void SayFillsSexAndNameAndPicksTheFemaleText()
    {
        var chat = new RecordingChat();
        // With {UserSex} set to "0", the first text is chosen, the placeholder becomes "Пані" and
        // the name is filled in. The line is pushed under the given speaker name.
        ActionSay.Say(chat, "Вітаю, {UserSex} {UserInputName}!", "Вітаю, {UserSex} {UserInputName}.", "Dalvetra",
            new Dictionary<string, string> { ["{UserSex}"] = "0", ["{UserInputName}"] = "Олена" });
        Assert.Equal(new[] { "Dalvetra: Вітаю, Пані Олена!" }, chat.Messages);
    }

    [Fact]
    public void LoggerWritesAnErrorFileItCanReadBack()
    {
        // AddError returns the file's path, and ReadLogFiles must list exactly one file at that
        // full path. Its text holds both the outer and the inner exception messages.
        var path = Logger.Instance.AddError("Sync", new Exception("outer", new Exception("inner cause")));
        var file = Assert.Single(Logger.Instance.ReadLogFiles(), f => f.FullName == Path.GetFullPath(path));
        var text = File.ReadAllText(file.FullName);
        Assert.Contains("outer", text);
        Assert.Contains("inner cause", text);
    }

    /// <summary>
    /// Runs UI actions inline and returns a configuration that only sets CdnUrl, to the host given.
    /// </summary>
    sealed class ConfigView : IBaseView
    {
        readonly string _cdn;
        public ConfigView(string cdn) => _cdn = cdn;
        public void ShowLoading() { }
        public void HideLoading() { }
        public void ExecuteOnUIThread(Action action) => action();
        public Task<ApplicationConfiguration> GetConfig() => Task.FromResult(new ApplicationConfiguration { CdnUrl = _cdn });
        public void HandleError(Exception ex) { }
    }

    /// <summary>Tells at its HideLoading whether the work was done by then.</summary>
    sealed class LoadingView(Task work) : IBaseView
    {
        public TaskCompletionSource<bool> Hidden { get; } = new();
        public void ShowLoading() { }
        /// <summary>
        /// A null work counts as completed, so Hidden becomes true. TrySetResult ignores later
        /// calls.
        /// </summary>
        public void HideLoading() => Hidden.TrySetResult(work?.IsCompleted ?? true);
        public void ExecuteOnUIThread(Action action) => action();
        public Task<ApplicationConfiguration> GetConfig() => Task.FromResult<ApplicationConfiguration>(null);
        public void HandleError(Exception ex) { }
    }

    sealed class RecordingChat : IChatContext
    {
        public List<string> Messages { get; } = new();
        /// <summary>
        /// Both sides record "name: message" in the same list, so Messages keeps the order of all
        /// lines.
        /// </summary>
        public void PushLeftMessage(string message, string userName) => Messages.Add(userName + ": " + message);
        public void PushRightMessage(string message, string userName) => Messages.Add(userName + ": " + message);
        public void RenderNextActions(List<IAppChatAction> actions, bool skipAnimation, bool buildOneRow = false) { }
        public void RenderTextInputAction(List<IAppChatAction> actions) { }
        public void RenderTimeInputAction(List<IAppChatAction> actions) { }
        public void RenderLoadingAction() { }
        public List<IChatAction> ChatActions => null;
        public Task AppendChatActions(App.Helpers.Objects.Survey.CompleteSurvey survey) => Task.CompletedTask;
        public void AddDynamicTextItem(string ftext, string mtext, string name, int order, int nextItem) { }
        public void AddDynamicItem(IChatAction sbca) { }
        public string GetInputResult() => null;
        public IChatAction PreviousAction { get; set; }
        public void ShowEmotions(List<string> emotions, List<IAppChatAction> actions) { }
        public IDictionary<string, string> Properties { get; set; }
        public event IChatContext.MessagedAdded ViewNeedResize { add { } remove { } }
        public event IChatContext.PermissionRequest NeedPermissionRequest { add { } remove { } }
    }
}
