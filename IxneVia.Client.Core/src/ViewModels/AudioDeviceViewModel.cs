/*
 * Wraps streaming audio-device data as list items whose identity comes from the Key property. The
 * base type copies id, name and state, and the playback subclass adds a numeric id that changes
 * the key.
 */
using IxneVia.BL.Interfaces.DataStructures;
using Ixnevia.ODK.Common.ODKv2API.Streaming;

namespace IxneVia.Client.Core.ViewModels
{
    public class AudioDeviceViewModel : IUniqueObject
    {
        /// <summary>
        /// Copies only Id, Name and State. The playback subclass uses this constructor to start
        /// from an existing device.
        /// </summary>
        public AudioDeviceViewModel(AudioDeviceViewModel i_AudioDeviceViewModel)
        {
            Id = i_AudioDeviceViewModel.Id;
            Name = i_AudioDeviceViewModel.Name;
            State = i_AudioDeviceViewModel.State;
        }

        public AudioDeviceViewModel(AudioDeviceData i_AudioDeviceData)
        {
            Id = i_AudioDeviceData.device_id;
            Name = i_AudioDeviceData.display_name;
            State = i_AudioDeviceData.device_state;
        }

        public string Name { get; set; }
        public string Id { get; set; }
        public bool IsEnabled
        {
            // The comparison is exact and case-sensitive, so any other state text, or a null
            // State, gives false.
            get { return State == "Active"; }
        }

        public string State { get; set; }

        public virtual object Key
        {
            get { return Id; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class PlaybackAudioDeviceViewModel : AudioDeviceViewModel, IUniqueObject
    {
        public PlaybackAudioDeviceViewModel(AudioDeviceViewModel i_AudioDeviceViewModel, int i_NAudioId)
            : base(i_AudioDeviceViewModel)
        {
            NAudioId = i_NAudioId;
        }

        public int NAudioId { get; set; }

        /// <summary>
        /// Combines NAudioId and Name, for example 3 and "Speakers" give "3 - Speakers". Two
        /// playback entries therefore differ by key even when they share a device Id.
        /// </summary>
        public override object Key
        {
            get { return string.Format("{0} - {1}", NAudioId, Name); }
        }
    }
}
