/*
 * Keeps the music player controller service passed to its constructor in a private field.
 */
namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    public class MusicPlayerControllerModel
    {
        private IMusicPlayerControllerService m_Service;

        public MusicPlayerControllerModel(IMusicPlayerControllerService i_Service)
        {
            m_Service = i_Service;
        }

    }
}
