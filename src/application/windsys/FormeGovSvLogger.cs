/*
 * log4net-backed logger that writes info, error and event entries through a single ILog and
 * deletes old rolling log files once per calendar day. The constructor runs a cleanup at once.
 * After that, each write method compares the date of the last cleanup with today and runs it again
 * when they differ. Debug output depends on a flag fixed to false in the constructor. Event
 * messages join a code with main, cause and help texts from FormeGovMessage into one formatted
 * error line.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Repository;
using zentaLio.Properties;

namespace zentaLio.application.windsys
{
    public class FormeGovSvLogger : FormeGovLoggerInterface
    {
        private static readonly string SEPARATOR = "  ";

        /// <summary>
        /// Placeholders: {0} code, {1} main text, {2} cause, {3} help, {4} optional detail section,
        /// filled in that order from the five-element array in writeEventMessage.
        /// </summary>
        private static readonly string LOG_MESSAGE_TEMPLATE = SEPARATOR + "[メッセージ番号：{0}]" + SEPARATOR + "{1}" + SEPARATOR + "【原因】{2}" + SEPARATOR + "【対処】{3}{4}";

        private readonly bool bDebug;

        private readonly ILog logger;
        /// <summary>
        /// Time of the last cleanup; only its date part is compared, so the first write after the
        /// date changes triggers a new cleanup.
        /// </summary>
        private DateTime cleanUpDate;

        internal FormeGovSvLogger()
        {
            logger = LogManager.GetLogger(System.Reflection.Assembly.GetExecutingAssembly().FullName);
            // Can throw from CleanUp, e.g. NotSupportedException when no log4net repository is
            // found, and then no logger is built.
            CleanUp();

            bDebug = false;
        }

        public virtual void writeStartMessage(string className, string methodName)
        {
            if (bDebug)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(className).Append("::").Append(methodName).Append("::START");
                logger.Debug(builder.ToString());
            }

            if (!this.cleanUpDate.Date.Equals(DateTime.Now.Date))
            {
                CleanUp();
            }
        }

        public virtual void writeEndMessage(string className, string methodName)
        {
            if (bDebug)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(className).Append("::").Append(methodName).Append("::END");
                logger.Debug(builder.ToString());
            }

            if (!this.cleanUpDate.Date.Equals(DateTime.Now.Date))
            {
                CleanUp();
            }
        }


        public virtual void writeDebugMessage(params string[] message)
        {
            if (bDebug)
            {
                if (message != null)
                {
                    logger.Debug(string.Join("", message));
                }
            }

            if (!this.cleanUpDate.Date.Equals(DateTime.Now.Date))
            {
                CleanUp();
            }
        }


        public virtual void writeInfoMessage(params string[] message)
        {
            if (message != null)
            {
                logger.Info(string.Join("", message));
            }

            if (!this.cleanUpDate.Date.Equals(DateTime.Now.Date))
            {
                CleanUp();
            }
        }


        public virtual void writeExceptionMessage(string className, string methodName, Exception cause)
        {
            if (cause != null)
            {
                // With a cause only the exception is logged; the class and method names are not
                // written.
                logger.Error(cause);
            }
            else
            {
                logger.Error(className + "::" + methodName);
            }

            if (!this.cleanUpDate.Date.Equals(DateTime.Now.Date))
            {
                CleanUp();
            }
        }

        public virtual void writeEventMessage(string className, string methodName, int code, string[] words)
        {
            this.writeEventMessage(className, methodName, code, words, null, null);
        }

        public virtual void writeEventMessage(string className, string methodName, int code, string[] words,
                string detailMessage)
        {
            this.writeEventMessage(className, methodName, code, words, detailMessage, null);
        }

        public virtual void writeEventMessage(string className, string methodName, int code, string[] words,
                Exception cause)
        {
            this.writeEventMessage(className, methodName, code, words, null, cause);
        }

        public virtual void writeEventMessage(string className, string methodName, int code, string[] words,
                string detailMessage, Exception cause)
        {
            string[] message = { Convert.ToString(code), FormeGovMessage.getMainMessage(code, words), FormeGovMessage.getCauseMessage(code), FormeGovMessage.getHelpMessage(code), string.Empty };
            // Slot 4 prefers the detail message, giving the heading plus the text; with only a
            // cause it holds just the heading, and the exception is passed to log4net alongside.
            if (detailMessage != null && detailMessage.Length > 0)
            {
                StringBuilder stringBuilder1 = new StringBuilder();
                stringBuilder1.Append(SEPARATOR).Append("【詳細情報】").Append(SEPARATOR).Append(detailMessage);
                message[4] = stringBuilder1.ToString();
            }
            else if (cause != null)
            {
                StringBuilder stringBuilder1 = new StringBuilder();
                message[4] = stringBuilder1.Append(SEPARATOR).Append("【詳細情報】").ToString();
            }
            // e.g. code 5 with main "X", cause "Y", help "Z" and no detail gives "  [メッセージ番号：5]  X
            // 【原因】Y  【対処】Z".
            string error_message = string.Format(LOG_MESSAGE_TEMPLATE, message);
            StringBuilder stringBuilder2 = new StringBuilder();
            // The final line reads " [Cls] [Method]::Exception" followed by the formatted message.
            stringBuilder2.Append(" [")
                .Append(className).Append("] [")
                .Append(methodName).Append("]")
                .Append("::Exception").Append(error_message);
            logger.Error(stringBuilder2.ToString(), cause);

            if (!this.cleanUpDate.Date.Equals(DateTime.Now.Date))
            {
                CleanUp();
            }

        }

        public virtual bool isDebug()
        {
            return bDebug;
        }

        public virtual void writeEventMessage(string className, string methodName, string detail)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(" [").Append(className).Append("] [").Append(methodName).Append("]")
                .Append(detail);

            // A null exception makes log4net write the message alone.
            logger.Error(builder.ToString(), null);

            if (!this.cleanUpDate.Date.Equals(DateTime.Now.Date))
            {
                CleanUp();
            }
        }

        private void CleanUp()
        {
            cleanUpDate = DateTime.Now;

            // Only the first repository is searched, and only for an appender whose type is
            // exactly RollingFileAppender; subclasses fail the exact type test.
            var repository = LogManager.GetAllRepositories().FirstOrDefault();
            if (repository == null)
                throw new NotSupportedException("Log4Netが設定されていません");

            var rollingFileAppender = repository.GetAppenders().FirstOrDefault(
                x => x.GetType() == typeof(RollingFileAppender));

            if (rollingFileAppender != null)
            {
                var appender = rollingFileAppender as RollingFileAppender;
                var directory = Path.GetDirectoryName(appender.File);
                var baseName = Path.GetFileName(appender.File);
                // Strips as many trailing characters as the date pattern has once its quote marks
                // are removed; a 14-character name with pattern "yyyyMMdd" keeps its first 6 as
                // the prefix, and a shorter name leaves an empty prefix that matches every file.
                baseName = baseName.Substring(0, Math.Max(0, baseName.Length - appender.DatePattern.Replace("'", "").Length));
                CleanUp(directory, baseName, appender);
            }
        }

        private void CleanUp(string logDirectory, string logPrefix, RollingFileAppender appender)
        {
            if (string.IsNullOrEmpty(logDirectory))
                throw new ArgumentException("ログのディレクトリが存在しません");

            var directory = new DirectoryInfo(logDirectory);
            if (!directory.Exists)
                return;

            // Files are grouped by the date read from their names and ordered newest first; every
            // group past the newest maxSizeDateRollBackups dates is deleted, e.g. with a limit of
            // 3 and files for 5 days, the two oldest days go. Each file matching the prefix must
            // carry digits at the pattern's offsets, or GetLogDate throws.
            directory.GetFiles(string.Format("{0}*.*", logPrefix))
                .GroupBy(info => GetLogDate(info, logPrefix, appender))
                .OrderByDescending(group => group.Key)
                .Where((group, index) => index >= Convert.ToInt32(zentaLioCommonResources.maxSizeDateRollBackups))
                .SelectMany(group => group)
                .ToList()
                .ForEach(info =>
                {
                    // Read-only files are made normal first because FileInfo.Delete fails on them.
                    if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        info.Attributes = FileAttributes.Normal;
                    }

                    info.Delete();
                });
        }

        private DateTime GetLogDate(FileInfo fileInfo, string logPrefix, RollingFileAppender app)
        {
            // Offsets are the positions of yyyy, MM and dd in DatePattern, shifted by the prefix
            // length; prefix "app" with pattern "yyyyMMdd" reads the year at 3, the month at 7 and
            // the day at 9.
            var year = fileInfo.Name.Substring(logPrefix.Length + app.DatePattern.IndexOf("yyyy"), 4);
            var month = fileInfo.Name.Substring(logPrefix.Length + app.DatePattern.IndexOf("MM"), 2);
            var day = fileInfo.Name.Substring(logPrefix.Length + app.DatePattern.IndexOf("dd"), 2);
            return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
        }
    }
}
