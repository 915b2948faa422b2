using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace MyLog
{
    class AddLog
    {

        public static string GetLogPath()
        {
            string day = DateTime.Now.Day.ToString();
            string month = DateTime.Now.Month.ToString();
            string path_dir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");
            string logPath = Path.Combine(path_dir, "log-" + month + "-" + day + ".log");
            return logPath;
        }

        public static async Task InsertAsync(string message, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            try
            {
                string currentDate = DateTime.Now.ToString();
                string name = Process.GetCurrentProcess().ProcessName;
                message = currentDate + ": " + name + "->" + memberName + " " + message + " \n\r";
                string path_dir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");
                if (!Directory.Exists(path_dir))
                    Directory.CreateDirectory(path_dir);
                await Task.Run(() => File.AppendAllText(GetLogPath(), message, Encoding.UTF8));
            }
            catch { }
        }
    }
}
