/*
 * Window control-box options combined as bit flags. Each member is a distinct power of two, so
 * Maximize | Minimize gives 3, and None (0) means no box.
 */
using System;

namespace PAUIModule.Common
{
    [Flags]
    public enum ControlBoxes
    {
        None = 0,
        Maximize = 1,
        Minimize = 2,
        Control = 4,
    }
}
