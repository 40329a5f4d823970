// Stand-ins for the serial devices, each on a pseudo-terminal PEER (the other end of a socat pair):
//   Devices plate NAME PEER fl fr rl rr   a KFORCE force plate (weights in kg, then from each line "fl fr rl rr" on stdin)
//   Devices motionvr PEER                 the MotionVR platform: checks each frame, prints each order it carries out
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

static class Devices
{
    static float[] _weights;
    static volatile bool _flowing;

    static int Main(string[] args)
    {
        if (args.Length == 7 && args[0] == "plate" && (_weights = Weights(args.Skip(3))) != null)
            Plate(args[1], args[2]);
        else if (args.Length == 2 && args[0] == "motionvr")
            MotionVR(args[1]);
        else
        {
            Console.Error.WriteLine("usage: Devices plate NAME PEER fl fr rl rr | Devices motionvr PEER");
            return 1;
        }
        return 0;
    }

    static float[] Weights(System.Collections.Generic.IEnumerable<string> words)
    {
        var w = words.Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
        return w.Length == 4 && !w.Any(float.IsNaN) ? w : null;
    }

    static FileStream Open(string peer, FileAccess access)
    {
        return new FileStream(peer, FileMode.Open, access, FileShare.ReadWrite, 16);
    }

    // KFORCE plate: 8 GET_NAME, 16 stop, 17 start (keep awake), 70 (75 Hz), 86 (Solvira protocol);
    // 75 frames a second: FF FF FE, tick, rear-left, rear-right, front-right, front-left (3 bytes each, kg x 10000).
    static void Plate(string name, string peer)
    {
        var input = Open(peer, FileAccess.Read);
        var output = Open(peer, FileAccess.Write);
        Action<byte[]> send = bytes => { lock (output) { output.Write(bytes, 0, bytes.Length); output.Flush(); } };
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                _weights = Weights(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)) ?? _weights;
        }) { IsBackground = true }.Start();
        new Thread(() =>
        {
            int tick = 0;
            var clock = Stopwatch.StartNew();
            for (long frame = 1; ; frame++)
            {
                if (_flowing)
                {
                    var w = _weights;
                    var bytes = new byte[] { 0xFF, 0xFF, 0xFE, (byte)(tick >> 8), (byte)tick }
                        .Concat(new[] { w[2], w[3], w[1], w[0] }.SelectMany(kg =>
                        {
                            int v = (int)Math.Round(Math.Min(Math.Max(kg, 0f), 1677f) * 10000f);
                            return new[] { (byte)(v >> 16), (byte)(v >> 8), (byte)v };
                        })).ToArray();
                    send(bytes);
                    tick = (tick + 1251) % 18761;
                }
                int wait = (int)(frame * 1000 / 75 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
        }) { IsBackground = true }.Start();
        int b;
        while ((b = input.ReadByte()) >= 0)
        {
            if (b == 8) send(System.Text.Encoding.ASCII.GetBytes(name));
            else if (b == 16 || b == 17) _flowing = b == 17;
            else if (b != 70 && b != 86) Console.Error.WriteLine(name + ": unknown order " + b);
        }
    }

    // MotionVR: 14-byte frames AA, 01 init (04, speed, 5 x 00) or 02 (4 cylinder lengths), CRC-16/XMODEM, 55 00.
    static void MotionVR(string peer)
    {
        var input = Open(peer, FileAccess.Read);
        var frame = new byte[14];
        string cylinders = null;
        while (true)
        {
            int b;
            while ((b = input.ReadByte()) != 0xAA)
                if (b < 0) return;
            frame[0] = 0xAA;
            for (int i = 1; i < 14; i++)
                if ((b = input.ReadByte()) < 0) return;
                else frame[i] = (byte)b;
            if (Crc(frame, 10) != (frame[10] << 8 | frame[11]) || frame[12] != 0x55 || frame[13] != 0)
                Console.WriteLine("bad frame " + BitConverter.ToString(frame));
            else if (frame[1] == 1)
                Console.WriteLine("init speed " + ((frame[3] << 8 | frame[4]) / 65535f).ToString("F3", CultureInfo.InvariantCulture));
            else if (frame[1] == 2)
            {
                // 65535 is the full 0.2 m stroke
                string mm = string.Join(" ", Enumerable.Range(0, 4).Select(i => ((frame[2 + 2 * i] << 8 | frame[3 + 2 * i]) * 200f / 65535f).ToString("F1", CultureInfo.InvariantCulture)));
                if (mm != cylinders) Console.WriteLine("cylinders mm " + (cylinders = mm));
            }
            else Console.WriteLine("unknown order " + frame[1]);
        }
    }

    static int Crc(byte[] data, int count)
    {
        int crc = 0;
        for (int i = 0; i < count; i++)
        {
            crc ^= data[i] << 8;
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 0x8000) != 0 ? (crc << 1 ^ 0x1021) & 0xFFFF : crc << 1 & 0xFFFF;
        }
        return crc;
    }
}
