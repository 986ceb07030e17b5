/*
 * Holds an instant as a UTC DateTime, made only from the current clock or by parsing fixed digit
 * formats, and writes it back as yyyyMMddHHmmss in the invariant culture. Both parse overloads go
 * through doTryParse, which adds AdjustToUniversal so the stored value is always UTC.
 */
using System;
using System.Globalization;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// UTC 日時
    /// </summary>
    public class UTCDateTime
    {
        /// <summary>保存形式</summary>
        private const string c_SaveFormat = "yyyyMMddHHmmss";
        /// <summary>日付形式</summary>
        private const string c_DateFormat = "yyyyMMdd";

        /// <summary>日時 (UTC)</summary>
        public DateTime DateTime { get; private set; }

        /// <summary>保存用文字列 yyyyMMddHHmmss</summary>
        public string SaveDateTime { get { return this.DateTime.ToString(c_SaveFormat, CultureInfo.InvariantCulture); } }

        /// <summary>現在日時</summary>
        public static UTCDateTime NowDateTime { get { return new UTCDateTime(DateTime.UtcNow); } }

        private UTCDateTime(DateTime inDateTime)
        {
            this.DateTime = inDateTime;
        }

        /// <summary>
        /// 日付 yyyyMMdd (UTC) の変換
        /// </summary>
        public static bool TryParse(string inDate, out UTCDateTime outUTCDateTime)
        {
            // A date-only text gives midnight UTC of that day, so its SaveDateTime ends in 000000.
            return doTryParse(inDate, c_DateFormat, DateTimeStyles.AssumeUniversal, out outUTCDateTime);
        }

        /// <summary>
        /// 日時 yyyyMMddHHmmss の変換
        /// </summary>
        /// <param name="inDateTime">日時文字列</param>
        /// <param name="inIsUTC">true: 文字列は UTC / false: ローカル時刻を UTC に変換</param>
        /// <param name="outUTCDateTime">UTC 日時</param>
        public static bool TryParse(string inDateTime, bool inIsUTC, out UTCDateTime outUTCDateTime)
        {
            // With inIsUTC false the text is read as machine-local time and shifted, so at UTC+9 a
            // time of 120000 is stored as 030000.
            return doTryParse(inDateTime, c_SaveFormat, inIsUTC ? DateTimeStyles.AssumeUniversal : DateTimeStyles.AssumeLocal, out outUTCDateTime);
        }

        private static bool doTryParse(string inText, string inFormat, DateTimeStyles inStyles, out UTCDateTime outUTCDateTime)
        {
            outUTCDateTime = null;
            DateTime l_DateTime;
            // The text must match the format exactly, digits only: a null text, separators or a
            // missing digit make it fail, with outUTCDateTime left null.
            if (!DateTime.TryParseExact(inText, inFormat, CultureInfo.InvariantCulture, inStyles | DateTimeStyles.AdjustToUniversal, out l_DateTime)) { return false; }

            outUTCDateTime = new UTCDateTime(l_DateTime);
            return true;
        }
    }
}
