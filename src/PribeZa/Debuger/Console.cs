using System;
using System.Collections.Generic;
using UnityEngine;

namespace PribeZa.Debuger
{
    /// <summary>
    /// The in-game developer console: log lines with a type tag, and commands that code registers
    /// by name. A typed line is split at spaces; the callback gets all the words, the command name
    /// first, and its answer is logged.
    /// </summary>
    public static class Console
    {
        private class Command
        {
            public Func<string[], object> Callback;
            public string Description;
        }

        private static readonly Dictionary<string, Command> Commands = new Dictionary<string, Command>();

        public static void Log(object message, string customType)
        {
            Debug.Log(Format(message, customType));
        }

        /// <summary>
        /// The colour only tints the line on screen; the log gets the plain text.
        /// </summary>
        public static void Log(object message, string customType, Color col)
        {
            Debug.Log(Format(message, customType));
        }

        public static void LogWarning(object message, string customType)
        {
            Debug.LogWarning(Format(message, customType));
        }

        public static void LogError(object message, string customType)
        {
            Debug.LogError(Format(message, customType));
        }

        /// <summary>
        /// Registering a name again replaces the earlier command.
        /// </summary>
        public static void RegisterCommand(string commandString, Func<string[], object> commandCallback, string CMD_Discribes)
        {
            if (string.IsNullOrEmpty(commandString) || commandCallback == null)
            {
                return;
            }
            Commands[commandString] = new Command { Callback = commandCallback, Description = CMD_Discribes };
        }

        public static void UnRegisterCommand(string commandString)
        {
            if (commandString != null)
            {
                Commands.Remove(commandString);
            }
        }

        /// <summary>
        /// Runs a typed line. "help" lists the commands. Returns false when no command has the
        /// line's first word.
        /// </summary>
        public static bool Execute(string line)
        {
            var words = (line ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return false;
            }
            if (words[0] == "help" && !Commands.ContainsKey("help"))
            {
                foreach (var pair in Commands)
                {
                    Log(pair.Key + " - " + pair.Value.Description, "console");
                }
                return true;
            }
            Command command;
            if (!Commands.TryGetValue(words[0], out command))
            {
                return false;
            }
            try
            {
                Log(command.Callback(words), words[0]);
            }
            catch (Exception e)
            {
                LogError(e.ToString(), words[0]);
            }
            return true;
        }

        private static string Format(object message, string customType)
        {
            return string.IsNullOrEmpty(customType) ? Convert.ToString(message) : "[" + customType + "] " + message;
        }
    }
}
