/*
 * Converts between calendar dates and the packed decimal date and time numbers that accounting
 * tables use, and works out which statistical period of a calendar year a date falls in. It also
 * reads the active application records from an open SQL connection into AccpacApp objects.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;

namespace LansaTra
{
    public class AccpacDateTime
    {
        public enum StatYearType : int
        {
            Calendar = 1,
            Fiscal = 2
        }

        public enum StatPeriodType : int
        {
            Weekly = 1,
            SevenDays = 2,
            BiWeekly = 3,
            FourWeeks = 4,
            Monthly = 5,
            BiMonthly = 6,
            Quarterly = 7,
            SemiAnnually = 8,
            Anually = 9,
            FiscalPeriod = 10
        }

        #region public methods
        /// <summary>
        /// The period number of December 31 in the given year is the count of periods in that year;
        /// a year that is not a number makes Int32.Parse throw.
        /// </summary>
        public static bool GetNumCalendarPeriods(StatPeriodType periodType, string year, ref int numPeriods)
        {
            DateTime probe = new DateTime(Int32.Parse(year), 12, 31);
            string yearCalculated = "";
            return GetCalendarYearPeriod(periodType, probe, ref yearCalculated, ref numPeriods);
        }

        /// <summary>
        /// Returns false, with period unchanged, for FiscalPeriod or any unknown type, but year is
        /// set in every case.
        /// </summary>
        public static bool GetCalendarYearPeriod(StatPeriodType periodType, DateTime date, ref string year, ref int period)
        {
            year = string.Format("{0:D4}", date.Year);

            DateTime firstOfYear = new DateTime(date.Year, 1, 1);
            int dayOfYear;

            switch (periodType)
            {
                case StatPeriodType.Anually:
                    period = 1;
                    return true;
                case StatPeriodType.SemiAnnually:
                    period = (date.Month < 7) ? 1 : 2;
                    return true;
                case StatPeriodType.Quarterly:
                    // Months 1 to 3 give quarter 1; month 8 gives (7 / 3) + 1 = 3.
                    period = ((date.Month - 1) / 3) + 1;
                    return true;
                case StatPeriodType.Monthly:
                    period = date.Month;
                    return true;
                case StatPeriodType.BiMonthly:
                    period = ((date.Month - 1) / 2) + 1;
                    return true;
                case StatPeriodType.SevenDays:
                    // Counts 7-day blocks from January 1 whatever its weekday, so day 8 begins
                    // period 2.
                    period = ((date.DayOfYear - 1) / 7) + 1;
                    return true;
                case StatPeriodType.Weekly:
                    // Weekly, BiWeekly and FourWeeks periods start on Sunday, and the partial run
                    // of days before the first Sunday belongs to period 1.
                    dayOfYear = date.DayOfYear;
                    // first day of year is Sunday, add days to the target day
                    dayOfYear += (int)(firstOfYear.DayOfWeek);
                    // With January 1 on a Wednesday (DayOfWeek 3), January 1 becomes 4 and falls
                    // in period 1, while the Sunday of January 5 becomes 8 and starts period 2.
                    period = ((dayOfYear - 1) / 7) + 1;
                    return true;
                case StatPeriodType.BiWeekly:
                    dayOfYear = date.DayOfYear;
                    // first day of year is Sunday, add days to the target day
                    dayOfYear += (int)(firstOfYear.DayOfWeek);
                    period = ((dayOfYear - 1) / 14) + 1;
                    return true;
                case StatPeriodType.FourWeeks:
                    dayOfYear = date.DayOfYear;
                    // first day of year is Sunday, add days to the target day
                    dayOfYear += (int)(firstOfYear.DayOfWeek);
                    period = ((dayOfYear - 1) / 28) + 1;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Unpacks a YYYYMMDD number into its year, month and day digits; any fractional part is
        /// dropped, and zero or another value with no valid month or day makes the DateTime
        /// constructor throw.
        /// </summary>
        public static DateTime DecimalDatetoDateTime(decimal date)
        {
            int year = (int)(date / 10000);
            int month = (int)((date % 10000) / 100);
            int day = (int)(date % 100);

            return new DateTime(year, month, day, 0, 0, 0, 0);
        }

        public static decimal DateTimeToDecimalDate(DateTime dt)
        {
            return dt.Year * 10000 + dt.Month * 100 + dt.Day;
        }

        /// <summary>
        /// Packs the time as HHMMSS followed by hundredths of a second, so 14:05:09.237 becomes
        /// 14050923.
        /// </summary>
        public static decimal DateTimeToDecimalTime(DateTime dt)
        {
            return dt.Hour * 1000000 +
                dt.Minute * 10000 +
                dt.Second * 100 +
                dt.Millisecond / 10;
        }
        #endregion
    }

    public class AccpacApp
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public short Datalevel { get; set; }

        /// <summary>
        /// Returns an empty list when no rows match, and the reader is closed even if a read or a
        /// column cast fails.
        /// </summary>
        public static List<AccpacApp> GetActiveApps(SqlConnection conn)
        {
            List<AccpacApp> apps = new List<AccpacApp>();
            
            SqlCommand cmd = conn.CreateCommand();
            // Picks only the header row of each application, where the sequence is '00' and the
            // selector equals the program ID, sorted by selector.
            cmd.CommandText = "select SELECTOR, PGMVER, DATALEVEL from CSAPP where SEQUENCE='00'" +
                "and SELECTOR=PGMID order by SELECTOR";
            SqlDataReader reader = null;

            try
            {
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        AccpacApp app = new AccpacApp();
                        app.Id = reader.GetString(0);
                        app.Version = reader.GetString(1);
                        // GetInt16 requires the DATALEVEL column to be a SQL smallint, otherwise
                        // the read throws.
                        app.Datalevel = reader.GetInt16(2);
                        apps.Add(app);
                    }
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            return apps;
        }
    }
}
