/*
 * Holds settable bool-to-int delegates, so laser enable, disable and pilot switching run in
 * outside code.
 */
using System;

namespace TalnoTec
{
    public interface IExternalController
    {
        Func<bool, int> LaserEnableFunc { get; set; }

        Func<bool, int> LaserDisableFunc { get; set; }

        Func<bool, int> PilotOnOffFunc { get; set; }
    }
}
