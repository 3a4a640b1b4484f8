/*
 * Mirrors the Windows token elevation type values, which start at 1, and the elevation struct,
 * whose field is nonzero when the token is elevated.
 */
using System;
using System.Security.Cryptography;

namespace IxneVia.Client.BL.Utils
{
    public enum TOKEN_ELEVATION_TYPE
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited,
    }

    // From Winnt.h
    public struct TOKEN_ELEVATION
    {
        public UInt32 TokenIsElevated;
    }
}
