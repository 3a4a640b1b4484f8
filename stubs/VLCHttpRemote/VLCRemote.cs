// Stand-in for VLCHttpRemote: a small client of VLC's web interface (HTTP, /requests/status.json,
// basic authentication with an empty user name and the interface password). It polls the status
// once a second and raises an event for each value that changed; commands go as "command" query
// arguments. Written from the callers; not the real library.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace VLCHttpRemote
{
    public enum eVLCConnectionState
    {
        STATE_DISCONNECTED,
        STATE_CONNECTED,
        STATE_ERROR
    }

    public class VLCTrack
    {
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Filename { get; set; }
        public string ArtworkUri { get; set; }
        public int Length { get; set; }

        internal string Key
        {
            get { return Title + "|" + Artist + "|" + Album + "|" + Filename + "|" + Length; }
        }
    }

    public class VLCRemote
    {
        private HttpClient m_Client;
        private string m_BaseUrl;
        private Timer m_PollTimer;
        private int m_VolumeBeforeMute = -1;

        public event EventHandler VLCConnectionStateChanged;
        public event EventHandler IsPlayingChanged;
        public event EventHandler PlayingTrackChanged;
        public event EventHandler PositionChanged;
        public event EventHandler VolumeChanged;

        public eVLCConnectionState VLCConnectionState { get; private set; }
        public bool IsPlaying { get; private set; }
        public VLCTrack PlayingTrack { get; private set; } = new VLCTrack();
        public int Position { get; private set; }
        /// <summary>VLC's volume: 256 is 100%.</summary>
        public int Volume { get; private set; }

        /// <summary>Reads the status once; throws when VLC's web interface does not answer.</summary>
        public void Connect(int port, string host, string password)
        {
            m_BaseUrl = "http://" + host + ":" + port + "/requests/status.json";
            m_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            m_Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(":" + password)));
            update(request(null));
            setState(eVLCConnectionState.STATE_CONNECTED);
            m_PollTimer = new Timer(_ => poll(), null, 1000, 1000);
        }

        public void Disconnect()
        {
            m_PollTimer?.Dispose();
            m_PollTimer = null;
            m_Client?.Dispose();
            m_Client = null;
            setState(eVLCConnectionState.STATE_DISCONNECTED);
        }

        public void Play() { command("pl_play"); }
        public void Pause() { command("pl_pause"); }
        public void NextTrack() { command("pl_next"); }
        public void PreviousTrack() { command("pl_previous"); }

        public void SetVolume(int volume)
        {
            command("volume&val=" + volume);
        }

        public void Mute()
        {
            m_VolumeBeforeMute = Volume;
            SetVolume(0);
        }

        public void UnMute()
        {
            if (m_VolumeBeforeMute >= 0)
            {
                SetVolume(m_VolumeBeforeMute);
                m_VolumeBeforeMute = -1;
            }
        }

        private void command(string i_Command)
        {
            try
            {
                update(request("?command=" + i_Command));
            }
            catch (Exception)
            {
                setState(eVLCConnectionState.STATE_ERROR);
            }
        }

        private void poll()
        {
            try
            {
                update(request(null));
            }
            catch (Exception)
            {
                setState(eVLCConnectionState.STATE_ERROR);
            }
        }

        private JObject request(string i_Query)
        {
            HttpClient client = m_Client;
            if (client == null)
            {
                throw new InvalidOperationException("not connected");
            }
            using (HttpResponseMessage response = client.GetAsync(m_BaseUrl + (i_Query ?? string.Empty)).Result)
            {
                response.EnsureSuccessStatusCode();
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        private void update(JObject i_Status)
        {
            bool isPlaying = (string)i_Status["state"] == "playing";
            int volume = (int?)i_Status["volume"] ?? 0;
            int position = (int?)i_Status["time"] ?? 0;
            JToken meta = i_Status.SelectToken("information.category.meta");
            var track = new VLCTrack
            {
                Title = (string)meta?["title"],
                Artist = (string)meta?["artist"],
                Album = (string)meta?["album"],
                Filename = (string)meta?["filename"],
                ArtworkUri = (string)meta?["artwork_url"],
                Length = (int?)i_Status["length"] ?? 0
            };

            bool trackChanged = track.Key != PlayingTrack.Key;
            bool playingChanged = isPlaying != IsPlaying;
            bool volumeChanged = volume != Volume;
            bool positionChanged = position != Position;
            PlayingTrack = track;
            IsPlaying = isPlaying;
            Volume = volume;
            Position = position;

            if (trackChanged) PlayingTrackChanged?.Invoke(this, EventArgs.Empty);
            if (playingChanged) IsPlayingChanged?.Invoke(this, EventArgs.Empty);
            if (volumeChanged) VolumeChanged?.Invoke(this, EventArgs.Empty);
            if (positionChanged) PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void setState(eVLCConnectionState i_State)
        {
            if (VLCConnectionState != i_State)
            {
                VLCConnectionState = i_State;
                VLCConnectionStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
