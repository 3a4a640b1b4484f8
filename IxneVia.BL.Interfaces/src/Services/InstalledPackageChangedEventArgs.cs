/*
 * Event data naming a package by id, along with the install operation and its source.
 */
using System;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.Services
{
	public class InstalledPackageChangedEventArgs : System.EventArgs
	{
		public string PackageId { get; set; }

		public eInstallPackageOperation Operation { get; set; }

		public eInstallPackageSource Source { get; set; }
	}
}
