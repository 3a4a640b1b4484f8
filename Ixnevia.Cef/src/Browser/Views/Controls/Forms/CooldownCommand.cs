/*
 * Decides whether a named command is being called too often: IsCoolingDown counts calls that
 * arrive within resetIntervalInSecond of the previous call and reports true once that run exceeds
 * timesPerSecond.
 */
using IxneVia.Client.CommonUtils.Logging;
using System;

namespace Ixnevia.Cef.Browser.Views.Controls.Forms
{
    public class CooldownCommand
    {
        protected static readonly ILogger _logger = LogHelper.GetLogger();

        private readonly int resetIntervalInSecond;
        private readonly int timesPerSecond;
        private readonly string commandName;

        private int counter;
        /// <summary>
        /// MinValue makes the first call always fall into the reset branch.
        /// </summary>
        private DateTime lastChanged = DateTime.MinValue;

        public CooldownCommand(int resetIntervalInSecond, int timesPerSecond, string commandName)
        {
            this.commandName = commandName;
            this.timesPerSecond = timesPerSecond;
            this.resetIntervalInSecond = resetIntervalInSecond;
        }

        public bool IsCoolingDown()
        {
            try
            {
                // The gap is measured from the previous call, not from a fixed window start, so
                // steady calls keep the count growing.
                if ((DateTime.Now - lastChanged).TotalSeconds > resetIntervalInSecond)
                {
                    counter = 0;
                    _logger.LogInfo($"{commandName} cool-down reset");
                    return false;
                }

                counter++;
                if (counter == timesPerSecond)
                {
                    _logger.LogInfo($"{commandName} cool-down");
                }

                // With timesPerSecond 3, rapid calls after a reset give counts 1, 2, 3 (logged)
                // and false, then 4 and true.
                return counter > timesPerSecond;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every path, including reset and exceptions, so each call restarts the
                // gap.
                lastChanged = DateTime.Now;
            }
        }
    }
}
