using System;
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Minecraft: its crash reports and the JVM's crash log, in the default game directory and in
    /// the one the command line names with --gameDir.
    /// </summary>
    public sealed class MinecraftReportSources : GameReportSourceProvider
    {
        /// <summary>
        /// Kept equal to kClassId, which the list does not use.
        /// </summary>
        public override IReadOnlyList<int> ClassIds { get; } = new [] { 8032 };

        public const int kClassId = 8032;

        // The game directory used when the command line names none.
        private const string kDefaultGameDir = "%APPDATA%\\.minecraft";

        public override IEnumerable<GameLogSource> GetSources(GameReportContext context)
        {
            // The process id makes the JVM log name unique to this crash, so an older crash's log
            // is not taken.
            var pid = context.ProcessId;

            // The JVM names its crash log after the crashed process id.
            var jvmCrashLog = "hs_err_pid" + pid + ".log";

            // The default crash reports are always taken, even when the command line names another
            // game directory.
            yield return new GameLogSource("minecraft-crash-reports",
                "%APPDATA%\\.minecraft\\crash-reports", "*.txt");

            var gameDir = ParseGameDir(context.CommandLine);
            if (gameDir == null)
            {
                yield return new GameLogSource("minecraft-jvm", kDefaultGameDir, jvmCrashLog);
                yield break;
            }

            // Trimming the separators avoids a doubled separator when the subfolders are added
            // below.
            var instance = gameDir.TrimEnd('\\', '/');

            yield return new GameLogSource("minecraft-instance-crash-reports",
                instance + "\\crash-reports", "*.txt");
            yield return new GameLogSource("minecraft-jvm", instance, jvmCrashLog);
        }

        /// <summary>
        /// The value of the first standalone --gameDir, whether it is followed by whitespace or '=',
        /// quoted or not. Null when there is none to follow.
        /// </summary>
        public static string ParseGameDir(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
                return null;

            var at = 0;
            while (true)
            {
                var index = commandLine.IndexOf("--gameDir", at, StringComparison.OrdinalIgnoreCase);
                if (index < 0)
                    return null;

                var end = index + "--gameDir".Length;
                // The check needs a word boundary, so "--gameDirX" or "x--gameDir" is skipped and
                // the search goes on.
                var leading = index == 0 || char.IsWhiteSpace(commandLine[index - 1]) || commandLine[index - 1] == '"';
                var trailing = end < commandLine.Length && (char.IsWhiteSpace(commandLine[end]) || commandLine[end] == '=');
                if (leading && trailing)
                    return readValue(commandLine, end);

                // Searching on from the end of a rejected match means every occurrence is tried,
                // and the loop always ends.
                at = end;
            }
        }

        private static string readValue(string commandLine, int position)
        {
            // Both "--gameDir=C:\x" and "--gameDir   C:\x" reach the value; so does "--gameDir =
            // x".
            while (position < commandLine.Length && (char.IsWhiteSpace(commandLine[position]) || commandLine[position] == '='))
                position++;

            if (position >= commandLine.Length)
                return null;

            string value;
            if (commandLine[position] == '"')
            {
                var close = commandLine.IndexOf('"', position + 1);
                // An unclosed quote takes the rest of the line as the value.
                value = close < 0 ? commandLine.Substring(position + 1) : commandLine.Substring(position + 1, close - position - 1);
            }
            else
            {
                var end = position;
                // An unquoted value stops at the first whitespace, so a path with spaces must be
                // quoted.
                while (end < commandLine.Length && !char.IsWhiteSpace(commandLine[end]))
                    end++;
                value = commandLine.Substring(position, end - position);
            }

            value = value.Trim();
            return value.Length == 0 ? null : value;
        }
    }
}
