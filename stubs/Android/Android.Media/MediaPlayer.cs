// Stand-in for Android.Media.MediaPlayer and MediaDataSource (Mono.Android): a player that really reads its source (HTTP URL, file or MediaDataSource), takes the duration from the WAV header and moves its position with the clock; its events come on the main thread.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;

namespace Android.Media
{
    public enum MediaError { Unknown = 1, ServerDied = 100 }

    public class MediaPlayer : Java.Lang.Object
    {
        enum State { Idle, Initialized, Preparing, Prepared, Started, Paused, Stopped, Completed, Error, Released }
        static readonly HttpClient Http = new HttpClient();
        readonly object _lock = new object();
        string _path;
        MediaDataSource _source;
        State _state;
        int _duration, _position, _generation;
        long _startedAt;
        Timer _timer;

        public MediaPlayer() { }

        public event EventHandler Prepared;
        public event EventHandler Completion;
        public event EventHandler<ErrorEventArgs> Error;

        public bool Looping { get; set; }
        public bool IsPlaying { get { Check(); lock (_lock) return _state == State.Started; } }
        public int Duration { get { Check(); lock (_lock) return _state >= State.Prepared && _state <= State.Completed ? _duration : 0; } }
        public int CurrentPosition { get { Check(); lock (_lock) return Position(); } }
        int Position() => _state == State.Started ? (int)Math.Min(_duration, _position + System.Environment.TickCount64 - _startedAt) : _position;

        public void SetDataSource(string path) => SetSource(path, null);
        public void SetDataSource(MediaDataSource dataSource) => SetSource(null, dataSource);
        void SetSource(string path, MediaDataSource source)
        {
            Check();
            lock (_lock)
            {
                if (_state != State.Idle) throw new Java.Lang.IllegalStateException("setDataSource called in state " + _state);
                (_path, _source, _state) = (path, source, State.Initialized);
            }
        }

        /// <summary>Reads the header off the main thread, then raises Prepared (or Error) on it.</summary>
        public void PrepareAsync()
        {
            Check();
            int generation;
            lock (_lock)
            {
                if (_state != State.Initialized && _state != State.Stopped) throw new Java.Lang.IllegalStateException("prepareAsync called in state " + _state);
                _state = State.Preparing;
                generation = _generation;
            }
            Task.Run(async () =>
            {
                try
                {
                    var duration = WavDuration(await ReadHead());
                    Looper.MainLooper.Post(() => Ready(generation, duration));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"[MediaPlayer] cannot play {_path ?? _source?.GetType().Name}: {e.Message}");
                    Looper.MainLooper.Post(() => Fail(generation));
                }
            });
        }

        public void Start()
        {
            Check();
            lock (_lock)
            {
                if (_state == State.Started) return;
                if (_state != State.Prepared && _state != State.Paused && _state != State.Completed) throw new Java.Lang.IllegalStateException("start called in state " + _state);
                if (_state == State.Completed) _position = 0;
                _startedAt = System.Environment.TickCount64;
                _state = State.Started;
                Schedule();
            }
        }

        public void Pause()
        {
            Check();
            lock (_lock) { if (_state != State.Started) return; _position = Position(); _state = State.Paused; Cancel(); }
        }

        public void SeekTo(int msec)
        {
            Check();
            lock (_lock)
            {
                _position = Math.Max(0, Math.Min(msec, _duration));
                if (_state != State.Started) return;
                _startedAt = System.Environment.TickCount64;
                Schedule();
            }
        }

        public void Stop()
        {
            Check();
            lock (_lock) { if (_state < State.Prepared || _state > State.Completed) return; _position = Position(); _state = State.Stopped; Cancel(); }
        }

        public void Release()
        {
            Check();
            lock (_lock) { Cancel(); _state = State.Released; }
            _source?.Close();
        }

        public void SetVolume(float leftVolume, float rightVolume) => Check();

        protected override void Dispose(bool disposing) { lock (_lock) Cancel(); }

        void Check() { if (Disposed) throw new ObjectDisposedException(nameof(MediaPlayer)); }
        void Cancel() { _generation++; _timer?.Dispose(); _timer = null; }

        void Schedule()
        {
            Cancel();
            var generation = _generation;
            _timer = new Timer(_ => Looper.MainLooper.Post(() => Complete(generation)), null, Math.Max(0, _duration - Position()), Timeout.Infinite);
        }

        void Ready(int generation, int duration)
        {
            lock (_lock)
            {
                if (generation != _generation || _state != State.Preparing || Disposed) return;
                (_duration, _position, _state) = (duration, 0, State.Prepared);
            }
            Prepared?.Invoke(this, EventArgs.Empty);
        }

        void Complete(int generation)
        {
            lock (_lock)
            {
                if (generation != _generation || _state != State.Started || Disposed) return;
                if (Looping) { _position = 0; _startedAt = System.Environment.TickCount64; Schedule(); return; }
                (_position, _state) = (_duration, State.Completed);
            }
            Completion?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>As on a phone: an error the handler does not mark handled ends in Completion.</summary>
        void Fail(int generation)
        {
            lock (_lock) { if (generation != _generation || _state != State.Preparing || Disposed) return; _state = State.Error; }
            var e = new ErrorEventArgs(true, this, MediaError.Unknown, -1004);
            Error?.Invoke(this, e);
            if (Error == null || !e.Handled) Completion?.Invoke(this, EventArgs.Empty);
        }

        async Task<byte[]> ReadHead()
        {
            var head = new byte[64 * 1024];
            if (_source != null) return head[..Math.Max(0, _source.ReadAt(0, head, 0, head.Length))];
            Stream stream;
            if (_path.StartsWith("http://") || _path.StartsWith("https://"))
            {
                var response = await Http.GetAsync(_path, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                stream = await response.Content.ReadAsStreamAsync();
            }
            else stream = File.OpenRead(_path.StartsWith("file://") ? new Uri(_path).LocalPath : _path);
            using (stream)
            {
                int n = 0, read;
                while (n < head.Length && (read = await stream.ReadAsync(head, n, head.Length - n)) > 0) n += read;
                return head[..n];
            }
        }

        /// <summary>RIFF/WAVE: the data chunk's size over the fmt chunk's byte rate, in milliseconds.</summary>
        static int WavDuration(byte[] b)
        {
            if (b.Length < 12 || System.Text.Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(b, 8, 4) != "WAVE") throw new IOException("not a WAV file");
            long byteRate = 0;
            for (var at = 12; at + 8 <= b.Length;)
            {
                var id = System.Text.Encoding.ASCII.GetString(b, at, 4);
                var size = BitConverter.ToUInt32(b, at + 4);
                if (id == "fmt " && at + 20 <= b.Length) byteRate = BitConverter.ToUInt32(b, at + 16);
                if (id == "data") return byteRate > 0 ? (int)(size * 1000L / byteRate) : throw new IOException("WAV without fmt chunk");
                at += 8 + (int)size + (int)(size & 1);
            }
            throw new IOException("WAV without data chunk in its first 64 KB");
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(bool handled, MediaPlayer mp, MediaError what, int extra) { Handled = handled; Mp = mp; What = what; Extra = extra; }
            public bool Handled { get; set; }
            public MediaPlayer Mp { get; }
            public MediaError What { get; }
            public int Extra { get; }
        }
    }

    public abstract class MediaDataSource : Java.Lang.Object
    {
        protected MediaDataSource() { }
        public abstract long Size { get; }
        public abstract int ReadAt(long position, byte[] buffer, int offset, int size);
        public abstract void Close();
    }

    public sealed class AudioAttributes : Java.Lang.Object { }
}
