using System.Collections.Generic;
using System.Linq;
using WCF;

namespace RgAuthWcf
{
    /// <summary>
    /// Состояние подключения клиента. user задаёт вызывающая программа (login, password, Mac, Sn_proc…).
    /// </summary>
    public static class ConnectSettings
    {
        public static List<string> adressList = Adress.adressList.ToList();
        public static int adress_nomber = 0;
        public static bool garvatix_connect = false;
        //Один флаг с Exit.garvatix_ClossConnect: закрытое соединение не переподключается
        public static bool garvatix_ClossConnect { get => Exit.garvatix_ClossConnect; set => Exit.garvatix_ClossConnect = value; }
        public static User user = null;
        public static Account accaunt = new Account();
        public static CommandLine commandLine = new CommandLine();
        public static GameLaunch gameLaunch = new GameLaunch();
    }
}
