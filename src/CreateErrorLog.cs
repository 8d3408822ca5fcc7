/*
 * Appends a one-line error record to a LogErrors.txt file in the running assembly's directory,
 * stamped with the current local time in the Persian calendar. Any exception while logging is
 * caught and discarded, so callers never see a logging failure.
 */
using System;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace PelroZa
{
    static class CreateErrorLog
    {
        //Insert Text File Error In Local Drive(Directory of Program)
        public static void InsertErrorLog(string function, string ip, string error)
        {
            try
            {
                //Get Directory Path of Running Program
                String currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Each record ends with a tab and CRLF, and the path is joined with a backslash
                // separator.
                File.AppendAllText(currentPath + "\\" + "LogErrors.txt", PersianDate() + ": Error Happend in " + function + " , With Device : " + ip + " : " + error + "\t\r\n");
            }
            catch { }
        }
        public static string PersianDate()
        {
            PersianCalendar pc = new PersianCalendar();
            DateTime date = DateTime.Now;
            // Arguments are passed day, month, year, hour, minute, second but formatted as
            // hour:minute:second - year/month/day, without zero padding.
            return string.Format("{3}:{4}:{5} - {2}/{1}/{0}", pc.GetDayOfMonth(date), pc.GetMonth(date), pc.GetYear(date), pc.GetHour(date), pc.GetMinute(date), pc.GetSecond(date));
        }
    }
}
