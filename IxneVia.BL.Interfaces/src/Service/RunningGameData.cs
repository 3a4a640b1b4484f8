/*
 * Carries a running game's numeric ID along with its width and height.
 */
using System;

namespace IxneVia.BL.Interfaces.Service
{
    [Serializable]
    public class RunningGameData
    {
        public int id { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }
}
