/*
 * Holds the plugin-wide constants: the about text and tooltip, the numeric log levels, and the
 * defaults that MOPSlotter caches into a parameter left at Default.
 */
using System;
using CamBam.CAM;

namespace Slotter
{
    class Params
    {
        public static string Version = "1.0.3";

        public static string about =
            "Slotter plugin for CamBam";

        public static int ERROR = 0, WARNING = 1, INFO = 2, DEBUG = 3, TRACE = 4, FINE = 5, FINER = 6, FINEST = 7;

        public static String ToolTipText = "Slotter";

        /// <summary>
        /// These serve both as the DefaultValue attributes and as the values each setter caches
        /// when a property is Default.
        /// </summary>
        public const double
            DEFAULT_TOOL_WIDTH = 0,
            DEFAULT_TOP_OF_SLOT = 0,
            DEFAULT_WIDTH_OF_SLOT = 0,
            DEFAULT_CUT_INCREMENT = 1,
            DEFAULT_BOTTOM_OF_SLOT = 0,
            DEFAULT_TOOL_CLEARANCE = 2,
            DEFAULT_CUT_OVERLAP = 0;

        public const bool DEFAULT_INSIDE_SLOT = true;
    }
}
