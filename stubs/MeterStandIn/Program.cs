// A plain stand-in for the meter, not the meter: see Sayac.cs.
using System;
using System.Threading;

namespace MeterStandIn
{
    public static class Program
    {
        /// <summary>
        /// --model CODE (606212), --slave ID (1), --password N (none), and the link: --tcp PORT
        /// on 127.0.0.1 and/or --rtu DEVICE; with neither, Modbus TCP on port 502.
        /// </summary>
        public static void Main(string[] args)
        {
            string model = "606212";
            string rtu = null;
            int tcp = -1;
            byte kole = 1;
            uint? sifre = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--model": model = args[i + 1]; break;
                    case "--slave": kole = byte.Parse(args[i + 1]); break;
                    case "--password": sifre = uint.Parse(args[i + 1]); break;
                    case "--tcp": tcp = int.Parse(args[i + 1]); break;
                    case "--rtu": rtu = args[i + 1]; break;
                    default: throw new ArgumentException("unknown argument " + args[i]);
                }
            }
            Sayac sayac = new Sayac(model, kole, sifre);
            if (rtu != null)
            {
                sayac.RtuBaslat(rtu);
                Console.WriteLine("meter stand-in " + model + ", slave " + kole + ": Modbus RTU on " + rtu);
            }
            if (tcp >= 0 || rtu == null)
            {
                int port = sayac.TcpBaslat(tcp >= 0 ? tcp : 502);
                Console.WriteLine("meter stand-in " + model + ", slave " + kole + ": Modbus TCP on 127.0.0.1:" + port);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
