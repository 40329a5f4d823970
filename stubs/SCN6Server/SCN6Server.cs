// Stand-in for the SCN6 actuator server of MotionVR+: SCN6_server.exe PORT LOGFILE.
// Serves one client on 127.0.0.1:PORT; each order ends with '.'; answers OK. on receipt, then DONE. once carried out
// (ERROR. if it cannot be: unknown order, bad number); keeps the position and speed it was told; logs every order;
// exits on CLOSE_SERVER or when the client goes.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class SCN6Server
{
    static int _position, _speed;

    static int Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        var client = listener.AcceptSocket();
        listener.Stop();
        client.NoDelay = true;
        var order = new StringBuilder();
        var buffer = new byte[128];
        int count;
        while ((count = client.Receive(buffer)) > 0)
            for (int i = 0; i < count; i++)
            {
                if (buffer[i] != '.')
                {
                    order.Append((char)buffer[i]);
                    continue;
                }
                string text = order.ToString().Trim();
                order.Clear();
                client.Send(Encoding.ASCII.GetBytes("OK."));
                string answer = CarryOut(text.Split(' ')) ? "DONE" : "ERROR";
                File.AppendAllText(args[1], string.Format("{0}: {1} (position {2}, speed {3})\n", text, answer, _position, _speed));
                Thread.Sleep(50); // the SDK reads one answer at a time
                client.Send(Encoding.ASCII.GetBytes(answer + "."));
                if (text == "CLOSE_SERVER") return 0;
            }
        return 0;
    }

    static bool CarryOut(string[] words)
    {
        int value = 0;
        bool number = words.Length == 2 && int.TryParse(words[1], out value);
        switch (words.Length == 1 ? words[0] : words[0] + " _")
        {
            case "INIT_SCN6 _":
                return words[1].StartsWith("COM") && int.TryParse(words[1].Substring(3), out value);
            case "OPEN_SCN6":
            case "CLOSE_SCN6":
            case "STOP_MOVE_SCN6":
            case "CLOSE_SERVER":
                return true;
            case "HOMING_MOVE_SCN6":
                _position = 0;
                return true;
            case "MOVE_SCN6 _":
            case "MOVE_BLOCKING_SCN6 _":
                if (number) _position = value;
                return number;
            case "SET_SPEED_SCN6 _":
                if (number && value >= 0) _speed = value;
                return number && value >= 0;
            case "SET_ACCEL_SCN6 _":
                return number && value >= 0;
        }
        return false;
    }
}
