/*
 * Lists compensation switches as bit flags that combine with bitwise OR and are tested with AND or
 * HasFlag. Most names take one bit. COMPENSATION_SCANNERMODEL is 0x402, and COMPENSATION_ALL adds
 * the environment bit to make 0x403, which All and Active also equal.
 */
using System;

namespace Ralronix.CLR.Core
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    [Flags]
    public enum Compensation
    {
        COMPENSATION_NONE = 0x00000000,
        COMPENSATION_ENVIRONMENT = 0x00000001,
        COMPENSATION_SCANNER_KINEMATICS = 0x00000002,
        COMPENSATION_REFARM = 0x00000004,
        COMPENSATION_FLIP = 0x00000008,
        COMPENSATION_STD_TEMPERATURE = 0x00000010,
        COMPENSATION_STD_PRESSURE = 0x00000020,
        COMPENSATION_STD_HUMIDITY = 0x00000040,
        /// <summary>
        /// Bit 0x80 is unused, so the alignment flags start at 0x100.
        /// </summary>
        COMPENSATION_ALIGN_RED_FROM_IR = 0x00000100,
        COMPENSATION_ALIGN_IR_FROM_RED = 0x00000200,
        COMPENSATION_SCANNER_ENCODER = 0x00000400,
        COMPENSATION_SCANNERMODEL = COMPENSATION_SCANNER_KINEMATICS | COMPENSATION_SCANNER_ENCODER,
        COMPENSATION_ALL = COMPENSATION_ENVIRONMENT | COMPENSATION_SCANNERMODEL,

        /// <summary>
        /// Names the Comm, controller and UI parts use.
        /// </summary>
        None = COMPENSATION_NONE,
        Ambient = COMPENSATION_ENVIRONMENT,
        All = COMPENSATION_ALL,
        Active = COMPENSATION_ALL,
        /// <summary>
        /// The flags from 0x800 upward are not part of All.
        /// </summary>
        ScannerFractionality = 0x00000800,
        GravitationalDeflection = 0x00001000,
        WHOLE_PATH = 0x00002000,
        CorrectForBeamShape = 0x00004000,
        CorrectForRange = 0x00008000,
    }
}
