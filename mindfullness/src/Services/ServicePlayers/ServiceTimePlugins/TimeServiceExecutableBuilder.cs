using System.Collections.Generic;
using Android.Media;
using Android.Content;
using App.Helpers.Objects;

namespace mindfullness.src.Services.ServicePlayers.ServiceTimePlugins
{
    /// <summary>
    /// Builds a dependentmanager of timing plugins
    /// </summary>
    public class TimeServiceExecutableBuilder : ITimeServiceExecutable
    {
        private List<ITimeServiceExecutable> _plugins = new List<ITimeServiceExecutable>();
        private readonly object _lock = new object();

        /// <summary>
        /// Adds a Watched Media Engine into the 
        /// executing list
        /// </summary>
        /// <param name="player"></param>
        /// <param name="triggerTime"></param>
        /// <param name="mediaID"></param>
        /// <param name="ctx"></param>
        public void AddWatchedMediaPlugin(MediaPlayer player, long triggerTime, long mediaID, Context ctx)
        {
            _plugins.Add(new AddWatchedMediaServiceExecutable(player, triggerTime, mediaID, ctx));
        }

        /// <summary>
        /// Adds an intent broadcast if for the application
        /// to notify that strings have changed (for now)
        /// </summary>
        /// <param name="player"></param>
        /// <param name="context"></param>
        public void AddIntentBroadcastServiceExecutable(MediaPlayer player, Context context)
        {
            _plugins.Add(new IntentBroadcastServiceExecutable(player, context));
        }

        /// <summary>
        /// Download media file to cache
        /// </summary>
        public void AddDownloadFileServiceExecutable(MediaPlayer player, User user, string url)
        {
            _plugins.Add(new DownloadFileServiceExecutable(player, user, url));
        }

        /// <summary>
        /// Silently keeps track of the executing methods
        /// </summary>
        public bool ShouldExecute
        {
            get
            {
                // Always true, so the parent checks each child's own condition inside Execute.
                return true;
            }
        }

        /// <summary>
        /// Executes all the executing methods given a lock
        /// </summary>
        public void Execute()
        {
            //lock the execution because a multi-threaded resource can turn it onto a conflicting resource.
            foreach (ITimeServiceExecutable plugin in _plugins)
            {
                lock (_lock)
                {
                    if (plugin.ShouldExecute)
                    {
                        plugin.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Passes a reset functor to all aggregating executables
        /// </summary>
        public void Reset()
        {
            foreach (ITimeServiceExecutable plugin in _plugins)
            {
                plugin.Reset();
            }
        }

        /// <summary>
        /// Drops every plugin. SetupPlugins calls this before adding, so plugins from a previous
        /// recording never run.
        /// </summary>
        public void Clear()
        {
            _plugins.Clear();
        }
    }
}
