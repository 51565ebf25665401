/*
 * Forwards each log call to a single LoggerService created once for the class, and writes any
 * exception from it to the console instead of passing it to the caller.
 */
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using BelteNex.Services.Utils;
using BelteNex.ViewModels;
using System;
using BelteNex.Services.Data;

namespace BelteNex.Services
{
    public static class Logger
    {
        static readonly ILoggerService _logger = new LoggerService();

        public static void Log(string currentPage, string prevPage,string logStack, string message, LogType type= LogType.EXCEPTION)
        {
            try { _logger.Log(currentPage, prevPage,logStack ,message, type); }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }
    }
}
