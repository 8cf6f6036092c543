/*
 * Holds developer toggles for autoplay, skill testing, FPS display and resolution display. Each
 * toggle has a console-style handler that reads an on/off argument and reports back through an
 * output callback. In every handler args[0] is the command word and args[1] must be 0 or 1. The
 * public flags always return false no matter what the stored fields hold, so a handler's change
 * shows up only in the state report.
 */
using System;

namespace PriveRen
{
    public static class DevSettings
    {
        /// <summary>
        /// Backing values that the handlers flip; before any command, the state report shows these
        /// initial values.
        /// </summary>
        private static bool s_isAutoPlay = true;
        private static bool s_isSkillTest = false;
        private static bool s_isShowFPS = true;
        private static bool s_isShowResolution = true;

        /// <summary>
        /// Guards InitCommand so that its body runs only once per process.
        /// </summary>
        private static bool s_init = false;

        /// <summary>
        /// Fixed at false; setting one of the s_ fields does not change what these return.
        /// </summary>
        public static bool isAutoPlay { get { return false; } }
        public static bool isSkillTest { get { return false; } }
        public static bool isShowFPS { get { return false; } }
        public static bool isShowResolution { get { return false; } }

        public static void InitCommand()
        {
            if (!s_init)
            {
                s_init = true;
            }
        }

        /// <summary>
        /// Prints each stored toggle as on or off, one line per toggle, and ignores args.
        /// </summary>
        private static void OnCommandState(string[] args, Action<string> output)
        {
            output("> autoplay " + (s_isAutoPlay ? "on" : "off"));
            output("> skilltest " + (s_isSkillTest ? "on" : "off"));
            output("> fps " + (s_isShowFPS ? "on" : "off"));
            output("> screen " + (s_isShowResolution ? "on" : "off"));
        }

        private static void OnCommandAutoPlay(string[] args, Action<string> output)
        {
            // The value has to be at args[1], so fewer than two entries prints usage and leaves
            // the flag as it was.
            if (args.Length < 2)
            {
                output("Invalid argument : ex) dev.autoplay 1");
                return;
            }

            // int.Parse throws FormatException on non-numeric text such as "on"; only 0 and 1
            // change the flag, so "2" falls through to the usage message.
            switch (int.Parse(args[1]))
            {
                case 0:
                    s_isAutoPlay = false;
                    output("autoplay off");
                    break;

                case 1:
                    s_isAutoPlay = true;
                    output("autoplay on");
                    break;

                default:
                    output("Invalid argument : ex) dev.autoplay 1");
                    break;
            }
        }

        /// <summary>
        /// Same argument rules as the autoplay handler, applied to s_isSkillTest.
        /// </summary>
        private static void OnCommandSkillTest(string[] args, Action<string> output)
        {
            if (args.Length < 2)
            {
                output("Invalid argument : ex) dev.skilltest 1");
                return;
            }

            switch (int.Parse(args[1]))
            {
                case 0:
                    s_isSkillTest = false;
                    output("skilltest off");
                    break;

                case 1:
                    s_isSkillTest = true;
                    output("skilltest on");
                    break;

                default:
                    output("Invalid argument : ex) dev.skilltest 1");
                    break;
            }
        }

        /// <summary>
        /// Same argument rules, applied to the FPS display flag.
        /// </summary>
        private static void OnCommandFPS(string[] args, Action<string> output)
        {
            if (args.Length < 2)
            {
                output("Invalid argument : ex) dev.fps 1");
                return;
            }

            switch (int.Parse(args[1]))
            {
                case 0:
                    s_isShowFPS = false;
                    output("fps off");
                    break;

                case 1:
                    s_isShowFPS = true;
                    output("fps on");
                    break;

                default:
                    output("Invalid argument : ex) dev.fps 1");
                    break;
            }
        }

        /// <summary>
        /// Same argument rules, applied to the resolution display flag under the command word
        /// screen.
        /// </summary>
        private static void OnCommandScreen(string[] args, Action<string> output)
        {
            if (args.Length < 2)
            {
                output("Invalid argument : ex) dev.screen 1");
                return;
            }

            switch (int.Parse(args[1]))
            {
                case 0:
                    s_isShowResolution = false;
                    output("screen off");
                    break;

                case 1:
                    s_isShowResolution = true;
                    output("screen on");
                    break;

                default:
                    output("Invalid argument : ex) dev.screen 1");
                    break;
            }
        }
    }
}
