using System.Windows;

using System.Windows.Controls;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Management;


//ED-2321 - WS - Start
using Newtonsoft.Json.Linq;
using Ninja.WebSockets;
//ED-2321 - WS - End

namespace BranoVo
{
    public partial class App : System.Windows.Application
    {
      

    }//End of Class App.
}
