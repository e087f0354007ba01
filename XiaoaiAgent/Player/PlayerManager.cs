/*
 * Plays audio through one shared playback list that items join asynchronously, plus a separate
 * short-lived player for a wakeup tone. AddPlaybackItem may resolve a 303 redirect, builds a
 * source tagged with an id and index, then appends it or holds it in a reorder cache until earlier
 * indexes arrive. List and session events are re-raised as id-based events, and opening an item
 * with index 0 or below starts playback unless PlayState is TtsBegin. Play, PlayNext and
 * PlayPrevious navigate by id, the last two skipping items whose id is "0"; Abort disposes the
 * player and clears the list so InitPlayer can start again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Media.Streaming.Adaptive;
using Windows.Web.Http;
using Windows.Web.Http.Filters;
using RennoRen;

namespace XiaoaiAgent.Player
{
    public class PlayerManager
    {
        /// <summary>
        /// Built on first read of Instance.
        /// </summary>
        private static readonly Lazy<PlayerManager> _lazy = new Lazy<PlayerManager>(() => new PlayerManager());

        private MediaPlayer _mediaPlayer;
        private MediaPlayer _wakeupPlayer;
        private MediaPlaybackState _lastWakeupPlayerState;
        /// <summary>
        /// Signalled when the wakeup tone goes from Playing to Paused; PlayAudioAsync waits on it
        /// for at most three seconds.
        /// </summary>
        private ManualResetEventSlim _playWakeupCompletedEvent;
        private MediaPlaybackList _mediaPlaybackList;
        public AudioPlayState PlayState;
        /// <summary>
        /// Set when an item with index 0 or below opens and cleared by SetItemStop and Abort;
        /// volatile so writes from list event callbacks are seen across threads.
        /// </summary>
        private volatile bool _isItemOpened;
        public bool IsClickChange;
        /// <summary>
        /// Holds indexed items that arrived before the items preceding them; keys are list
        /// positions, drained in order by AddItemByIndexIntime.
        /// </summary>
        private ConcurrentDictionary<int, MediaPlaybackItem> _indexItemCache;
        public bool _isLocalUri;
        public bool IsNeedOpenMic = true;

        public static PlayerManager Instance => _lazy.Value;

        public event Action<string, TimeSpan> PositionChanged;
        public event Action MediaPlayEnded;
        public event Action<string, MediaPlaybackState> PlaybackStateChanged;
        public event Action<string, string> CurrentItemChanged;

        public int MediaItemCount
        {
            get
            {
                // Reads the singleton's list, not this instance's; returns 0 when there is none.
                if (Instance._mediaPlaybackList != null)
                {
                    return Instance._mediaPlaybackList.Items.Count;
                }
                return 0;
            }
        }

        public int DurationInSeconds
        {
            get
            {
                // Null-conditional access makes the duration nullable, so a missing player or
                // session yields 0; fractional seconds are truncated, e.g. 3.9 s gives 3.
                TimeSpan? duration = _mediaPlayer?.PlaybackSession?.NaturalDuration;
                if (duration.HasValue)
                {
                    return (int)duration.Value.TotalSeconds;
                }
                return 0;
            }
        }

        public PlayerManager()
        {
            _mediaPlaybackList = new MediaPlaybackList();
            _mediaPlaybackList.CurrentItemChanged += OnCurrentItemChanged;
            _mediaPlaybackList.ItemOpened += OnItemOpened;
            _mediaPlaybackList.ItemFailed += OnItemFailed;
            // Lets up to three already played items stay open instead of being closed once passed.
            _mediaPlaybackList.MaxPlayedItemsToKeepOpen = 3u;
            _indexItemCache = new ConcurrentDictionary<int, MediaPlaybackItem>();
            // List subscriptions are attached before InitPlayer creates the player and binds it to
            // this list.
            InitPlayer();
        }

        private async Task<MediaPlaybackItem> LoadSourceFromUriAsync(Uri uri, string id, int index)
        {
            MediaSource source;
            // Paths containing either marker are tried as adaptive streams first; on any
            // non-success status the plain URI source is used, so an item is still returned.
            if (uri.AbsolutePath.Contains("async_url") || uri.AbsolutePath.Contains("tts_token"))
            {
                LogHelper.Info(GetType().Name, $"LoadSourceFromUriAsync,CreateFromUriAsync, id: {id}, index: {index}, uri: {uri.AbsoluteUri}");
                AdaptiveMediaSourceCreationResult result = await AdaptiveMediaSource.CreateFromUriAsync(uri);
                if (result.Status == AdaptiveMediaSourceCreationStatus.Success)
                {
                    LogHelper.Info(GetType().Name, "LoadSourceFromUriAsync,CreateFromUriAsync success.");
                    source = MediaSource.CreateFromAdaptiveMediaSource(result.MediaSource);
                }
                else
                {
                    LogHelper.Info(GetType().Name, $"LoadSourceFromUri,CreateFromUriAsync failed:{result.Status},{result.ExtendedError}");
                    source = MediaSource.CreateFromUri(uri);
                }
            }
            else
            {
                LogHelper.Info(GetType().Name, $"LoadSourceFromUriAsync,CreateFromUri, id: {id}, index: {index}, uri: {uri.AbsoluteUri}");
                source = MediaSource.CreateFromUri(uri);
            }

            // The id and index travel with the source so list event handlers can map an item back
            // to the caller's identity through GetItemId and GetItemIndex.
            source.CustomProperties.Add("id", id);
            source.CustomProperties.Add("index", index);
            return new MediaPlaybackItem(source);
        }

        public void InitPlayer()
        {
            // Does nothing while a player exists; after Abort sets it to null, calling this again
            // builds a new player over the same preserved playback list.
            if (_mediaPlayer != null)
            {
                return;
            }
            _mediaPlayer = new MediaPlayer
            {
                AudioCategory = MediaPlayerAudioCategory.GameMedia,
                Volume = 1d
            };
            _mediaPlayer.PlaybackSession.PositionChanged += OnPositionChanged;
            _mediaPlayer.PlaybackSession.PlaybackStateChanged += OnPlaybackStateChanged;
            _mediaPlayer.Source = _mediaPlaybackList;
            _mediaPlayer.MediaEnded += OnMediaEnded;
        }

        private void OnMediaEnded(MediaPlayer sender, object args)
        {
            MediaPlayEnded?.Invoke();
        }

        private void OnPlaybackStateChanged(MediaPlaybackSession sender, object args)
        {
            // Both session handlers report the list's current item id, which is null when no item
            // is current.
            PlaybackStateChanged?.Invoke(GetItemId(_mediaPlaybackList.CurrentItem), sender.PlaybackState);
        }

        private void OnPositionChanged(MediaPlaybackSession sender, object args)
        {
            PositionChanged?.Invoke(GetItemId(_mediaPlaybackList.CurrentItem), sender.Position);
        }

        private void OnItemFailed(MediaPlaybackList sender, MediaPlaybackItemFailedEventArgs args)
        {
            LogHelper.Error(GetType().Name, $"OnItemFailed, id: {GetItemId(args.Item)}, code: {args.Error.ErrorCode}");
        }

        private void OnItemOpened(MediaPlaybackList sender, MediaPlaybackItemOpenedEventArgs args)
        {
            int index = GetItemIndex(args.Item);
            LogHelper.Info(GetType().Name, $"OnItemOpened, id: {GetItemId(args.Item)}, index: {index}, play state: {PlayState}");
            // Only an item whose stored index is 0 or below (the first indexed item, or an
            // unindexed one at -1) sets the opened flag and starts playback; while PlayState is
            // TtsBegin it is marked opened without being played.
            if (index <= 0)
            {
                _isItemOpened = true;
                if (PlayState != AudioPlayState.TtsBegin)
                {
                    _mediaPlayer?.Play();
                }
            }
        }

        private void OnCurrentItemChanged(MediaPlaybackList sender, CurrentMediaPlaybackItemChangedEventArgs args)
        {
            CurrentItemChanged?.Invoke(GetItemId(args.OldItem), GetItemId(args.NewItem));
        }

        private string GetItemId(MediaPlaybackItem item)
        {
            // Null when the item, its source or the id entry is absent.
            return item?.Source?.CustomProperties["id"]?.ToString();
        }

        private int GetItemIndex(MediaPlaybackItem item)
        {
            // Reads back the index stored by LoadSourceFromUriAsync, e.g. the boxed -1 becomes -1.
            return int.Parse(item?.Source?.CustomProperties["index"]?.ToString());
        }

        public void SetMediaList(List<string> uriList)
        {
            // Each call is async void and not awaited, so items are appended as each load
            // completes, with no index ordering.
            foreach (string uri in uriList)
            {
                AddPlaybackItem(uri, null, false, -1);
            }
        }

        public async void AddPlaybackItem(string uri, string id = null, bool authentication = false, int index = -1)
        {
            Uri redirectUri = null;
            // With authentication the URI is requested without following redirects; only a 303 See
            // Other response's Location replaces it, and any other status or a failed request
            // falls back to the original URI.
            if (authentication)
            {
                using var client = new HttpClient(new HttpBaseProtocolFilter { AllowAutoRedirect = false });
                try
                {
                    using HttpResponseMessage response = await client.GetAsync(new Uri(uri));
                    if (response.StatusCode == HttpStatusCode.SeeOther)
                    {
                        redirectUri = response.Headers.Location;
                    }
                    LogHelper.Debug(GetType().Name, $"AddPlaybackItem, status code: {response.StatusCode}, uri: {response?.Headers?.Location}");
                }
                catch (Exception ex)
                {
                    LogHelper.Error(GetType().Name, $"AddPlaybackItem, request failed: {ex.Message}, uri: {uri}");
                }
            }

            LogHelper.Debug(GetType().Name, $"AddPlaybackItem, id: {id}, uri: {uri}, index: {index}");
            MediaPlaybackItem item = await LoadSourceFromUriAsync(redirectUri ?? new Uri(uri), id, index);
            // Non-negative indexes go through the reorder cache so items land in index order; -1
            // appends immediately.
            if (index >= 0)
            {
                AddItemByIndexIntime(index, item);
            }
            else
            {
                _mediaPlaybackList.Items.Add(item);
            }
        }

        private void AddItemByIndexIntime(int index, MediaPlaybackItem mediaPlaybackItem)
        {
            LogHelper.Debug(GetType().Name, "++++ AddItemByIndexIntime tid: " + Thread.CurrentThread.ManagedThreadId.ToString());
            try
            {
                // TryAdd ignores a second item for an index already waiting in the cache.
                _indexItemCache.TryAdd(index, mediaPlaybackItem);
                // Sorted keys are appended whenever one equals the current list count. Example:
                // count 1 with key 2 cached; when index 1 arrives keys are [1, 2], 1 is appended
                // making count 2, then 2 makes 3. A gap such as key 3 with count 1 stays cached.
                List<int> keys = _indexItemCache.Keys.ToList();
                keys.Sort();
                foreach (int key in keys)
                {
                    if (key == _mediaPlaybackList.Items.Count)
                    {
                        LogHelper.Debug(GetType().Name, $"In time add, id: {key}");
                        _mediaPlaybackList.Items.Add(_indexItemCache[key]);
                        _indexItemCache.TryRemove(key, out _);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Debug(GetType().Name, $"AddItemByIndexIntime fail, {ex}, list Count: {_mediaPlaybackList.Items.Count}");
            }
        }

        public void SeekToPosition(TimeSpan timeSpan)
        {
            if (_mediaPlayer == null)
            {
                return;
            }
            _mediaPlayer.PlaybackSession.Position = timeSpan;
        }

        public void Pause()
        {
            _mediaPlayer?.Pause();
        }

        public void SetItemStop()
        {
            _isItemOpened = false;
        }

        public void Play(string id = null, bool localUri = false)
        {
            // Recorded even when there is no player.
            _isLocalUri = localUri;
            LogHelper.Debug(GetType().Name, "Play, id: " + id);
            if (_mediaPlayer == null)
            {
                return;
            }
            // An empty id resumes whatever is current; a matching current id resumes without
            // moving; otherwise the first item with that id is moved to and played, and an unknown
            // id does nothing.
            if (string.IsNullOrEmpty(id))
            {
                _mediaPlayer.Play();
                return;
            }
            if (GetItemId(_mediaPlaybackList.CurrentItem) == id)
            {
                _mediaPlayer.Play();
                return;
            }
            foreach (MediaPlaybackItem item in _mediaPlaybackList.Items)
            {
                string itemId = GetItemId(item);
                if (!string.IsNullOrEmpty(itemId) && itemId == id)
                {
                    _mediaPlaybackList.MoveTo((uint)_mediaPlaybackList.Items.IndexOf(item));
                    _mediaPlayer.Play();
                    return;
                }
            }
        }

        public void PlayNext()
        {
            // Picks the next item whose id is not "0", searching forward from after the current
            // index and then wrapping to the start; a null id counts as playable. Example: ids [a,
            // "0", b] with current 0 go to 2. If nothing qualifies, MoveTo receives the current
            // index.
            var items = _mediaPlaybackList.Items;
            if (items.Count > 0)
            {
                uint current = _mediaPlaybackList.CurrentItemIndex;
                uint target = current;
                bool found = false;
                for (uint i = current + 1u; !found && i < items.Count; i++)
                {
                    if (GetItemId(items[(int)i]) != "0")
                    {
                        target = i;
                        found = true;
                    }
                }
                if (current > 0u)
                {
                    for (uint i = 0u; !found && i < current; i++)
                    {
                        if (GetItemId(items[(int)i]) != "0")
                        {
                            target = i;
                            found = true;
                        }
                    }
                }
                _mediaPlaybackList.MoveTo(target);
            }
        }

        public void PlayPrevious()
        {
            var items = _mediaPlaybackList.Items;
            if (items.Count > 0)
            {
                uint current = _mediaPlaybackList.CurrentItemIndex;
                uint target = current;
                bool found = false;
                // Searches backward from just before current down to 0, then wraps from the last
                // item down to just after current, again skipping id "0". Example: ids [a, b, c]
                // with current 0 skip the first loop and pick 2.
                if (current > 0u)
                {
                    for (uint i = current; !found && i > 0u; i--)
                    {
                        if (GetItemId(items[(int)(i - 1u)]) != "0")
                        {
                            target = i - 1u;
                            found = true;
                        }
                    }
                }
                for (uint i = (uint)(items.Count - 1); !found && i > current; i--)
                {
                    if (GetItemId(items[(int)i]) != "0")
                    {
                        target = i;
                        found = true;
                    }
                }
                _mediaPlaybackList.MoveTo(target);
            }
        }

        public async Task PlayAudioAsync(string uri = null)
        {
            LogHelper.Debug(GetType().Name, "PlayAudioAsync, uri: " + uri);
            // Each call starts fresh: a new unsignalled event, state reset to None so a stale
            // Playing cannot trigger completion, and a new wakeup player kept apart from the list
            // player.
            _playWakeupCompletedEvent?.Dispose();
            _playWakeupCompletedEvent = null;
            _playWakeupCompletedEvent = new ManualResetEventSlim(false);
            _lastWakeupPlayerState = MediaPlaybackState.None;
            if (_wakeupPlayer != null)
            {
                _wakeupPlayer.Dispose();
                _wakeupPlayer = null;
            }
            _wakeupPlayer = new MediaPlayer
            {
                AudioCategory = MediaPlayerAudioCategory.GameMedia,
                Volume = 1d
            };
            // AutoPlay starts the tone once the source is set.
            _wakeupPlayer.AutoPlay = true;
            if (uri == null)
            {
                // A null uri falls back to the packaged default tone in ms-appx form.
                uri = GetWakeupToneName(true);
            }
            _wakeupPlayer.Source = MediaSource.CreateFromUri(new Uri(uri));
            _wakeupPlayer.PlaybackSession.Position = TimeSpan.Zero;
            _wakeupPlayer.PlaybackSession.PlaybackStateChanged += OnWakeupPlaybackStateChanged;
            // Waits on a thread-pool thread so the caller is not blocked; completes when the tone
            // finishes or after 3000 ms, whichever comes first.
            await Task.Run(() => _playWakeupCompletedEvent.Wait(3000));
        }

        private void OnWakeupPlaybackStateChanged(MediaPlaybackSession session, object args)
        {
            if (session == null)
            {
                return;
            }
            LogHelper.Debug(GetType().Name, $"PlayWakeup PlaybackStateChanged, state: {session.PlaybackState}");
            // A Playing to Paused transition is taken as the tone ending; it disposes the wakeup
            // player and releases PlayAudioAsync.
            if (_lastWakeupPlayerState == MediaPlaybackState.Playing && session.PlaybackState == MediaPlaybackState.Paused)
            {
                _wakeupPlayer?.Dispose();
                _wakeupPlayer = null;
                _playWakeupCompletedEvent.Set();
            }
            _lastWakeupPlayerState = session.PlaybackState;
        }

        private string GetWakeupToneName(bool uriFormat)
        {
            // The false form is a relative file path rather than an app package URI; only the true
            // form is requested here.
            if (uriFormat)
            {
                return "ms-appx:///Assets/Wakeup/Sound/0_BrateLix_M88.wav";
            }
            return "\\Sound\\0_BrateLix_M88.wav";
        }

        public void Abort()
        {
            LogHelper.Debug(GetType().Name, "Abort player");
            // Drops pending indexed items and tears down the main player; the playback list object
            // survives with its items cleared, so InitPlayer can rebuild on it.
            _indexItemCache.Clear();
            _isItemOpened = false;
            if (_mediaPlayer != null)
            {
                _mediaPlayer.PlaybackSession.PositionChanged -= OnPositionChanged;
                _mediaPlayer.PlaybackSession.PlaybackStateChanged -= OnPlaybackStateChanged;
                _mediaPlayer.MediaEnded -= OnMediaEnded;
            }
            _mediaPlayer?.Pause();
            _mediaPlayer?.Dispose();
            _mediaPlayer = null;
            _mediaPlaybackList.Items.Clear();
            // Only PositionChanged and PlaybackStateChanged subscribers are removed;
            // MediaPlayEnded and CurrentItemChanged keep theirs.
            PositionChanged = null;
            PlaybackStateChanged = null;
            // The wakeup player is paused, not disposed.
            _wakeupPlayer?.Pause();
        }
    }
}
