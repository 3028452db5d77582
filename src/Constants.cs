/*
 * Holds the title, version and date strings shown in the tray icon tooltip and About box.
 */
using System;

namespace JovialClipboard
{
    public class Constants
    {
        public static string APP_TITLE = "Jovial Clipboard 1.1";
        public static string APP_TITLE_ABOUT_BOX = "Jovial Clipboard";
        public static string APP_VERSION_ABOUT_BOX = "Version 1.1";
        public static string APP_DATE = "22nd December 2015";
    }
}
