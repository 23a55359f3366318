/*
 * Bit values for SSL settings; combine them with bitwise OR, and None means no bits set.
 */
using SolriVex.Admin.Common;
using Microsoft.Web.Administration;
using System;

namespace SolriVex.Admin.Core
{
    [Flags]
    enum SslFlags
    {
        None = 0x0,
        Ssl = 0x8,
        SslNegotiateCert = 0x20,
        SslRequireCert = 0x40,
        Ssl128 = 0x100
    }
}
