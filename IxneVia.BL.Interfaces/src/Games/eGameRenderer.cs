/*
 * One bit per renderer, so a game can report several at once: D3D9 | D3D11 is 18. Unknown and its
 * alias e_None are 0.
 */
using System;

namespace IxneVia.BL.Interfaces.Games
{
    [Flags]
    public enum eGameRenderer
    {
        Unknown = 0,
        D3D8    = 1 << 0,
        D3D9    = 1 << 1,
        D3D7    = 1 << 2,
        D3D10   = 1 << 3,
        D3D11   = 1 << 4,
        Ddraw   = 1 << 5,
        OGL     = 1 << 6,
        D3D12   = 1 << 7,
        Vulkan  = 1 << 8,
        DirectX13 = 1 << 9,
        e_None = Unknown
    }
}
