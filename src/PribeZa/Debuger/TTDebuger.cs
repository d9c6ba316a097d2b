/*
 * Static front that forwards logging and command registration to Console. While EnableLog is
 * false, every log, warning and error call returns early; registering and unregistering commands
 * are not affected.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace PribeZa.Debuger
{
    public class TTDebuger
    {
        /// <summary>
        /// Public and static, so any caller can switch this logging off for the whole program.
        /// </summary>
        public static bool EnableLog = true;


        public TTDebuger()
        {
        }


        /// <summary>
        /// The overloads without customType pass null to the two-argument form.
        /// </summary>
        public static void Log(object message)
        {
            Log(message, null);
        }

        public static void Log(object message, string customType)
        {
            if (!EnableLog)
            {
                return;
            }
            Console.Log(message, customType);
        }

        public static void Log(object message, string customType, Color col)
        {
            if (!EnableLog)
            {
                return;
            }
            Console.Log(message, customType, col);
        }


        public static void LogError(object message)
        {
            LogError(message, null);
        }

        public static void LogError(object message, string customType)
        {
            if (!EnableLog)
            {
                return;
            }
            Console.LogError(message, customType);
        }

        public static void LogWarning(object message)
        {
            LogWarning(message, null);
        }

        public static void LogWarning(object message, string customType)
        {
            if (!EnableLog)
            {
                return;
            }
            Console.LogWarning(message, customType);
        }

        /// <summary>
        /// Forwards all three values unchanged.
        /// </summary>
        public static void RegisterCommand(string commandString, Func<string[], object> commandCallback, string CMD_Discribes)
        {
            Console.RegisterCommand(commandString, commandCallback, CMD_Discribes);
        }

        public static void UnRegisterCommand(string commandString)
        {
            Console.UnRegisterCommand(commandString);
        }
    }
}
