/*
 * Flags for how much of an element to fetch. Each member is one bit, so for example BasicProps |
 * Links is 0x09.
 */
using System;

namespace torneTo.Web.Common
{
    [Flags]
    public enum ServerElementFetchLevel
    {
        BasicProps = 0x01,

        AllProps = 0x02,

        AllVisibleProps = 0x04,

        Links = 0x08,

        Attachments = 0x10,

        LayoutInfo = 0x20,

        Full = 0x40,

        Tags = 0x80,

        RequiredInfoAndCustomFields = 0x100
    }
}
