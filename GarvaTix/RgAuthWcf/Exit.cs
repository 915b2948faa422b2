using System;
using System.Threading.Tasks;
using MyLog;
using WCF;

namespace RgAuthWcf
{
    public static class Exit
    {
        public static bool exit_now = false;
        //Фатальный ответ завершает программу: включает вызывающая программа
        public static bool exit_program = false;
        public static bool garvatix_ClossConnect = false;

        /// <summary>
        /// Конец работы клиента после фатального ответа
        /// </summary>
        public static async Task KillallAsyc(string message, bool error, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            exit_now = true;
            await AddLog.InsertAsync(message, memberName);
            if (error) Console.Error.WriteLine(message);
            await CommandWCF.ConectClose();
            if (exit_program) Environment.Exit(error ? 1 : 0);
        }
    }
}
