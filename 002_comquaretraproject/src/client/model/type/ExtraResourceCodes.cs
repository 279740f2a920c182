/*
 * Fixed 16-bit resource codes: four video codes, an emblem icon, ICON_START and ICON_END (201 and
 * 1000), an auto-sync code and two web page codes.
 */
using System;

namespace com.quaretra.project.client.model.type
{
    public static class ExtraResourceCodes
    {
        public const System.Int16 VIDEO_MAIN = 1;

        public const System.Int16 VIDEO_EASY = 2;

        public const System.Int16 VIDEO_NORMAL = 3;

        public const System.Int16 VIDEO_HARD = 4;

        public const System.Int16 EMBLEM_ICON = 101;

        public const System.Int16 ICON_START = 201;

        public const System.Int16 ICON_END = 1000;

        public const System.Int16 AUTO_SYNC = 1004;

        public const System.Int16 CUSTOMER_WEB_PAGE = 1101;

        public const System.Int16 FORGOT_PASSWORD_WEB_PAGE = 1102;
    }
}
