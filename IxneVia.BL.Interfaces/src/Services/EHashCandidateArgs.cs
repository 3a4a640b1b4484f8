/*
 * Event data pairing a Candidate string with an Origin string.
 */
using System;

namespace IxneVia.BL.Interfaces.Services
{
	public class EHashCandidateArgs : System.EventArgs
	{
		public string Candidate { get; set; }

		public string Origin { get; set; }
	}
}
