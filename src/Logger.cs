/*
 * Routes the plugin's log messages through one small interface, so callers can write to the CamBam
 * application log or drop them. CamBamLogger passes each overload unchanged to
 * ThisApplication.AddLogMessage, and NullLogger ignores every call.
 */
using System;
using System.Windows.Forms;
using CamBam;
using CamBam.UI;

namespace Slotter
{
    /// <summary>
    /// Callers pass the level numbers defined in Params, where ERROR is 0 and FINEST is 7. The
    /// format overloads take the same format string and arguments as the host log.
    /// </summary>
    interface Logger
    {
        void Log(String msg);
        void Log(int level, String msg);
        void Log(String format, params Object[] vars);
        void Log(int level, String format, params Object[] vars);


    }

    [Serializable]
    class CamBamLogger : Logger
    {

        public void Log(string msg)
        {
            CamBam.ThisApplication.AddLogMessage(msg);
        }

        public void Log(int level, string msg)
        {
            CamBam.ThisApplication.AddLogMessage(level, msg);
        }

        public void Log(string format, params object[] vars)
        {
            CamBam.ThisApplication.AddLogMessage(format, vars);
        }

        public void Log(int level, string format, params object[] vars)
        {
            CamBam.ThisApplication.AddLogMessage(level, format, vars);
        }
    }
    /// <summary>
    /// Does nothing with any message. MOPSlotter.SetLogger can swap it in to silence an operation's
    /// output.
    /// </summary>
    [Serializable]
    class NullLogger : Logger
    {

        public void Log(string msg)
        {
            ;
        }

        public void Log(int level, string msg)
        {
            ;
        }

        public void Log(string format, params object[] vars)
        {
            ;
        }

        public void Log(int level, string format, params object[] vars)
        {
            ;
        }
    }

}
