/*
 * Plays each video element through a pair of LibVLC players on the same file, one for an editor
 * surface and one for a presentation surface, and keeps the two in step. GetPlayer creates a
 * session keyed by element id, or replaces it when the path changes. Surfaces then report
 * readiness through NotifySurfaceReady, and only players whose surface is ready are started. Only
 * the audio-owner player gets the session volume and the other gets 0. EnsureAudioOwner chooses
 * the owner from surface readiness and presentation mode. A 250 ms timer pulls the follower back
 * to the leader when they drift apart. The Gate lock guards all shared state.
 */
using System.Diagnostics;
using LibVLCSharp.Shared;
using StageFlow.Models;

namespace StageFlow.Services;

public static class VideoPlaybackService
{
    /// <summary>
    /// Holds the player pair for one element and one file, plus the playback and audio flags shared
    /// by both players.
    /// </summary>
    private sealed class Session
    {
        public required string Path { get; init; }
        public required MediaPlayer EditorPlayer { get; init; }
        public required MediaPlayer PresentationPlayer { get; init; }
        public bool Loop { get; set; }
        public double Volume { get; set; }
        public bool Muted { get; set; }
        /// <summary>
        /// Pause, Stop and a non-looping end set this. Resume, Restart, a loop and StopExcept clear
        /// it. While it is set, Start, surface-ready playback and the sync timer do not start
        /// either player.
        /// </summary>
        public bool PlaybackHeld { get; set; }
        public bool EditorSurfaceReady { get; set; }
        public bool PresentationSurfaceReady { get; set; }
        /// <summary>
        /// When no owner has been chosen, ApplyVolume gives both players 0. Otherwise
        /// AudioOwnerPresentation decides which player is audible.
        /// </summary>
        public bool AudioOwnerChosen { get; set; }
        public bool AudioOwnerPresentation { get; set; }
    }

    private static readonly object Gate = new();
    /// <summary>
    /// A single LibVLC instance is shared by every player, across all sessions.
    /// </summary>
    private static readonly LibVLC LibVlc = new();
    private static readonly Dictionary<Guid, Session> Sessions = [];
    /// <summary>
    /// Applies to every session. It affects which player owns the audio and whose time GetPosition
    /// reports.
    /// </summary>
    private static bool _presentationActive;

    public static MediaPlayer GetPlayer(VideoElement video, string path,
        bool presentation, double volume, bool loop)
    {
        lock (Gate)
        {
            // A session is rebuilt when the id is unknown or the path differs ignoring case. For
            // example, "Clip.mp4" and "clip.mp4" reuse the existing players. The old players are
            // stopped and disposed before they are replaced.
            if (!Sessions.TryGetValue(video.Id, out var session)
                || !string.Equals(session.Path, path, StringComparison.OrdinalIgnoreCase))
            {
                if (session is not null) DisposeSession(session);
                session = new Session
                {
                    Path = path,
                    EditorPlayer = CreatePlayer(path),
                    PresentationPlayer = CreatePlayer(path),
                    Loop = loop,
                    Volume = Math.Clamp(volume, 0, 1),
                    Muted = video.Muted
                };
                Sessions[video.Id] = session;
                // Handlers capture the id and look the session up again under Gate, because these
                // events can fire outside any lock. They are handled off LibVLC's event thread:
                // calling back into the player there, or waiting there for Gate while its holder
                // calls into that player, would deadlock.
                session.EditorPlayer.EndReached += (_, _) => ThreadPool.QueueUserWorkItem(_ => HandleEnd(video.Id));
                session.PresentationPlayer.EndReached += (_, _) => ThreadPool.QueueUserWorkItem(_ => HandleEnd(video.Id));
                session.EditorPlayer.Playing += (_, _) => ThreadPool.QueueUserWorkItem(_ => ReapplyVolume(video.Id));
                session.PresentationPlayer.Playing += (_, _) => ThreadPool.QueueUserWorkItem(_ => ReapplyVolume(video.Id));
            }
            // These values are overwritten on every call, including for a reused session.
            session.Loop = loop;
            session.Volume = Math.Clamp(volume, 0, 1);
            session.Muted = video.Muted;
            EnsureAudioOwner(session);
            ApplyVolume(session);
            return presentation ? session.PresentationPlayer : session.EditorPlayer;
        }
    }

    public static void NotifySurfaceReady(Guid videoId, bool presentation,
        bool ready, bool autoPlay = false)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return;
            // A surface can also report false, for example when it goes away, and that clears the
            // flag.
            if (presentation) session.PresentationSurfaceReady = ready;
            else session.EditorSurfaceReady = ready;
            // Readiness has changed, so the audio owner and the volumes are re-evaluated before
            // any playback decision.
            EnsureAudioOwner(session);
            ApplyVolume(session);
            if (!ready || session.PlaybackHeld) return;
            var joiningPlayer = presentation
                ? session.PresentationPlayer
                : session.EditorPlayer;
            var otherPlayer = presentation
                ? session.EditorPlayer
                : session.PresentationPlayer;
            try
            {
                if (otherPlayer.IsPlaying)
                {
                    // A joining player that owns the audio and is already playing keeps its
                    // position. In every other case it is seeked to the running player's time,
                    // with negative times clamped to 0.
                    if (session.AudioOwnerPresentation != presentation || !joiningPlayer.IsPlaying)
                        joiningPlayer.Time = Math.Max(0, otherPlayer.Time);
                    TryPlay(joiningPlayer);
                }
                else if (autoPlay)
                {
                    // Auto-play happens only when the other player is not running. It then starts
                    // every ready player of the session.
                    PlayReadyPlayers(session);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[StageFlow:Video] Surface-ready playback failed: {ex}");
            }
        }
    }

    public static void Start(Guid videoId)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session) || session.PlaybackHeld) return;
            PlayReadyPlayers(session);
        }
    }

    public static long GetPosition(Guid videoId)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return 0;
            try
            {
                var editor = session.EditorPlayer.Time;
                var presentation = session.PresentationPlayer.Time;
                // The presentation time is reported only while presentation mode is active and
                // that surface is ready. Otherwise the editor time is used, and a negative value
                // becomes 0.
                return Math.Max(0,
                    _presentationActive && session.PresentationSurfaceReady ? presentation : editor);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[StageFlow:Video] Position read failed: {ex}");
                return 0;
            }
        }
    }

    public static long GetDuration(Guid videoId)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return 0;
            try
            {
                var presentation = session.PresentationPlayer.Length;
                var editor = session.EditorPlayer.Length;
                // The presentation length is preferred when it is positive. For example, 0 and
                // 12000 give 12000.
                return Math.Max(0, presentation > 0 ? presentation : editor);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[StageFlow:Video] Duration read failed: {ex}");
                return 0;
            }
        }
    }

    public static bool IsPlaying(Guid videoId)
    {
        lock (Gate)
            return Sessions.TryGetValue(videoId, out var session)
                && (session.EditorPlayer.IsPlaying || session.PresentationPlayer.IsPlaying);
    }

    public static void Toggle(Guid videoId)
    {
        // IsPlaying and Pause or Resume each take the lock separately, so the state can change
        // between the check and the action.
        if (IsPlaying(videoId)) Pause(videoId);
        else Resume(videoId);
    }

    public static void Pause(Guid videoId)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return;
            // The hold is set before pausing, so the sync timer and surface-ready calls will not
            // start the players again.
            session.PlaybackHeld = true;
            try
            {
                session.EditorPlayer.Pause();
                session.PresentationPlayer.Pause();
            }
            catch (Exception ex) { Debug.WriteLine($"[StageFlow:Video] Pause failed: {ex}"); }
        }
    }

    public static void Resume(Guid videoId)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return;
            session.PlaybackHeld = false;
            // Clears the hold and plays the ready players from their current positions.
            PlayReadyPlayers(session);
        }
    }

    public static void Restart(Guid videoId)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return;
            session.PlaybackHeld = false;
            try
            {
                // Seeks both players to 0, then plays the ready ones even if playback had been
                // held.
                session.EditorPlayer.Time = 0;
                session.PresentationPlayer.Time = 0;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[StageFlow:Video] Restart seek failed: {ex}");
            }
            PlayReadyPlayers(session);
        }
    }

    public static void Stop(Guid videoId, bool resetPosition = false)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return;
            // Holds playback. When resetPosition is true, both players are also seeked to 0 after
            // stopping.
            session.PlaybackHeld = true;
            try
            {
                session.EditorPlayer.Stop();
                session.PresentationPlayer.Stop();
                if (resetPosition)
                {
                    session.EditorPlayer.Time = 0;
                    session.PresentationPlayer.Time = 0;
                }
            }
            catch (Exception ex) { Debug.WriteLine($"[StageFlow:Video] Stop failed: {ex}"); }
        }
    }

    public static void Seek(Guid videoId, long milliseconds)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return;
            // Negative values become 0. There is no upper bound.
            var position = Math.Max(0, milliseconds);
            try
            {
                session.EditorPlayer.Time = position;
                session.PresentationPlayer.Time = position;
            }
            catch (Exception ex) { Debug.WriteLine($"[StageFlow:Video] Seek failed: {ex}"); }
        }
    }

    public static void SetPresentationActive(bool active)
    {
        lock (Gate)
        {
            // Changing the mode re-evaluates the audio owner and the volumes of every session.
            _presentationActive = active;
            foreach (var session in Sessions.Values)
            {
                EnsureAudioOwner(session);
                ApplyVolume(session);
            }
        }
    }

    /// <summary>
    /// An owner is kept while its own surface stays ready. Otherwise the choice goes, in order, to
    /// the surface matching the current mode, then the editor, then the presentation. For example,
    /// with presentation mode on and only the editor ready, the editor owns the audio, and it keeps
    /// ownership when the presentation surface becomes ready later.
    /// </summary>
    private static void EnsureAudioOwner(Session session)
    {
        if (session.AudioOwnerChosen
            && (session.AudioOwnerPresentation
                ? session.PresentationSurfaceReady
                : session.EditorSurfaceReady))
        {
            return;
        }

        if (_presentationActive
            ? session.PresentationSurfaceReady
            : session.EditorSurfaceReady)
        {
            session.AudioOwnerPresentation = _presentationActive;
            session.AudioOwnerChosen = true;
        }
        else if (session.EditorSurfaceReady)
        {
            session.AudioOwnerPresentation = false;
            session.AudioOwnerChosen = true;
        }
        else if (session.PresentationSurfaceReady)
        {
            session.AudioOwnerPresentation = true;
            session.AudioOwnerChosen = true;
        }
        else if (!session.AudioOwnerChosen)
        {
            session.AudioOwnerPresentation = _presentationActive;
            session.AudioOwnerChosen = true;
        }
    }

    /// <summary>
    /// Runs from the Playing event on a pool thread and re-applies the stored volumes under the
    /// lock.
    /// </summary>
    private static void ReapplyVolume(Guid videoId)
    {
        lock (Gate)
        {
            if (Sessions.TryGetValue(videoId, out var session))
                ApplyVolume(session);
        }
    }

    private static void ApplyVolume(Session session)
    {
        // Maps 0..1 to LibVLC's 0..100 scale. For example, 0.456 gives 45.6, which rounds to 46.
        // Muted gives 0.
        var volume = session.Muted
            ? 0
            : (int)Math.Round(session.Volume * 100);
        try
        {
            // The non-owner player is always set to 0, so at most one player is heard.
            var editorAudible = session.AudioOwnerChosen && !session.AudioOwnerPresentation;
            var presentationAudible = session.AudioOwnerChosen && session.AudioOwnerPresentation;
            session.EditorPlayer.Volume = editorAudible ? volume : 0;
            session.PresentationPlayer.Volume = presentationAudible ? volume : 0;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[StageFlow:Video] Volume apply failed: {ex}");
        }
    }

    public static void SetLoop(Guid videoId, bool loop)
    {
        lock (Gate)
        {
            if (Sessions.TryGetValue(videoId, out var session))
                session.Loop = loop;
        }
    }

    public static void SetVolume(Guid videoId, double volume)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return;
            session.Volume = Math.Clamp(volume, 0, 1);
            ApplyVolume(session);
        }
    }

    public static void SetMuted(Guid videoId, bool muted)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return;
            session.Muted = muted;
            ApplyVolume(session);
        }
    }

    public static void KeepPlaybackAlive()
    {
    }

    /// <summary>
    /// The set is built outside the lock. Every session not listed is stopped and rewound to 0, and
    /// its hold is cleared so a later Start or surface-ready call can play it again.
    /// </summary>
    public static void StopExcept(IEnumerable<Guid> activeVideoIds)
    {
        var active = new HashSet<Guid>(activeVideoIds);
        lock (Gate)
        {
            foreach (var pair in Sessions)
            {
                if (active.Contains(pair.Key)) continue;
                var session = pair.Value;
                session.PlaybackHeld = false;
                try
                {
                    session.EditorPlayer.Stop();
                    session.PresentationPlayer.Stop();
                    session.EditorPlayer.Time = 0;
                    session.PresentationPlayer.Time = 0;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[StageFlow:Video] StopExcept failed: {ex}");
                }
            }
        }
    }

    /// <summary>
    /// Leaves PlaybackHeld as it was. Positions are reset only when resetPosition is true.
    /// </summary>
    public static void StopAll(bool resetPosition = false)
    {
        lock (Gate)
        {
            foreach (var session in Sessions.Values)
            {
                try
                {
                    session.EditorPlayer.Stop();
                    session.PresentationPlayer.Stop();
                    if (resetPosition)
                    {
                        session.EditorPlayer.Time = 0;
                        session.PresentationPlayer.Time = 0;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[StageFlow:Video] StopAll failed: {ex}");
                }
            }
        }
    }

    /// <summary>
    /// A player whose surface is not ready is never started.
    /// </summary>
    private static void PlayReadyPlayers(Session session)
    {
        if (session.EditorSurfaceReady) TryPlay(session.EditorPlayer);
        if (session.PresentationSurfaceReady) TryPlay(session.PresentationPlayer);
    }

    private static MediaPlayer CreatePlayer(string path)
    {
        // The player keeps its own reference to the media, so this one is released here.
        using var media = new Media(LibVlc, path, FromType.FromPath);
        return new MediaPlayer(LibVlc)
        {
            Media = media
        };
    }

    private static void TryPlay(MediaPlayer player)
    {
        try
        {
            // Skipping a player that is already playing means repeated calls never restart it. A
            // player at its end plays again only after a stop, from the start.
            if (player.State == VLCState.Ended) player.Stop();
            if (!player.IsPlaying) player.Play();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[StageFlow:Video] Playback failed: {ex}");
        }
    }

    /// <summary>
    /// Either player's end event leads here, so one pass through the media can run this once per
    /// player. Without looping, the session is held and both players are paused. With looping, both
    /// are rewound to 0 and the ready players are played again.
    /// </summary>
    private static void HandleEnd(Guid videoId)
    {
        lock (Gate)
        {
            if (!Sessions.TryGetValue(videoId, out var session)) return;
            if (!session.Loop)
            {
                session.PlaybackHeld = true;
                try
                {
                    session.EditorPlayer.Pause();
                    session.PresentationPlayer.Pause();
                }
                catch (Exception ex) { Debug.WriteLine($"[StageFlow:Video] End-pause failed: {ex}"); }
                return;
            }
            try
            {
                session.PlaybackHeld = false;
                session.EditorPlayer.Time = 0;
                session.PresentationPlayer.Time = 0;
                PlayReadyPlayers(session);
            }
            catch (Exception ex) { Debug.WriteLine($"[StageFlow:Video] Loop failed: {ex}"); }
        }
    }

    /// <summary>
    /// The leader is the audio owner if its surface is ready and it is playing, otherwise the
    /// editor, otherwise the presentation. Held sessions are skipped, as are sessions with no
    /// leader or a follower whose surface is not ready.
    /// </summary>
    private static void SynchronizePlayers(object? state)
    {
        lock (Gate)
        {
            foreach (var session in Sessions.Values)
            {
                if (session.PlaybackHeld) continue;
                try
                {
                    var editor = session.EditorPlayer;
                    var presentation = session.PresentationPlayer;
                    var editorReady = session.EditorSurfaceReady;
                    var presentationReady = session.PresentationSurfaceReady;
                    var preferred = session.AudioOwnerPresentation ? presentation : editor;
                    var preferredReady = session.AudioOwnerPresentation ? presentationReady : editorReady;
                    var leader = preferredReady && preferred.IsPlaying
                        ? preferred
                        : editorReady && editor.IsPlaying
                            ? editor
                            : presentationReady && presentation.IsPlaying
                                ? presentation
                                : null;
                    if (leader is null) continue;
                    var follower = ReferenceEquals(leader, editor)
                        ? presentation
                        : editor;
                    var followerReady = ReferenceEquals(follower, editor)
                        ? editorReady
                        : presentationReady;
                    if (!followerReady) continue;
                    // Only drift above 900 ms is corrected. For example, a leader at 5000 and a
                    // follower at 3900 differ by 1100, so the follower jumps to 5000. A follower
                    // at 4300 differs by 700 and is left alone.
                    if (Math.Abs(leader.Time - follower.Time) > 900)
                        follower.Time = Math.Max(0, leader.Time);
                    if (!follower.IsPlaying) TryPlay(follower);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[StageFlow:Video] Sync failed: {ex}");
                }
            }
        }
    }

    /// <summary>
    /// Errors from stopping are swallowed, so both players are still disposed.
    /// </summary>
    private static void DisposeSession(Session session)
    {
        try { session.EditorPlayer.Stop(); } catch { }
        try { session.PresentationPlayer.Stop(); } catch { }
        session.EditorPlayer.Dispose();
        session.PresentationPlayer.Dispose();
    }

    /// <summary>
    /// First fires after 250 ms and then every 250 ms. Static fields are initialized in declaration
    /// order, so Gate, LibVlc and Sessions already exist by the time this timer is created.
    /// </summary>
    private static readonly Timer SyncTimer = new(
        SynchronizePlayers, null, 250, 250);
}
