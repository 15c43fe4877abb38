// Stand-in for the tuner device's command-line tool, hdhomerun_config.exe, for machines without
// the device: it simulates the devices, tuners and channels of lineup.txt beside it, keeps each
// tuner's channel, program and streaming save in state.txt beside it, and answers in the tool's
// own line formats:
//   discover
//   <ID> get /tunerN/status | /sys/debug
//   <ID> set /tunerN/channel none|auto:<frequency>
//   <ID> set /tunerN/program <number>
//   <ID> scan /tunerN [file]
//   <ID> save /tunerN <file>     (transport packets until killed or the channel is set to none)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace HDHRStandIn
{
    class Channel
    {
        public string frequency, rf, lockType, ss, snq, seq;
        public List<string> programs = new List<string>();
    }

    class Program
    {
        const int PacketsPerTick = 50, TickMilliseconds = 100, PacketSize = 188;

        static string folder = AppDomain.CurrentDomain.BaseDirectory;
        static string statePath = Path.Combine(folder, "state.txt");
        static Dictionary<string, int> devices = new Dictionary<string, int>();
        static List<Channel> channels = new List<Channel>();

        static int Main(string[] args)
        {
            readLineup();
            if (args.Length == 1 && args[0] == "discover")
            {
                foreach (string id in devices.Keys)
                    Console.WriteLine("hdhomerun device " + id + " found at 127.0.0.1");
                if (devices.Count == 0) Console.WriteLine("no devices found");
                return 0;
            }
            if (args.Length < 3)
            {
                Console.WriteLine("ERROR: usage: hdhomerun_config discover | <id> get|set|scan|save <item> [value]");
                return 1;
            }
            string device = args[0], command = args[1].ToLower(), item = args[2];
            if (!devices.ContainsKey(device))
            {
                Console.WriteLine("ERROR: unable to connect to device " + device);
                return 1;
            }
            if (command == "get" && item == "/sys/debug")
            {
                // These lines are fixed text in this stub, while a real device reports its own
                // live counters.
                Console.WriteLine("mem: nbuf=64 qwait=0 npool=32");
                Console.WriteLine("loop: pkt=0");
                for (int i = 0; i < devices[device]; i++)
                    Console.WriteLine("t" + i + ": " + tunerStatus(device, i));
                return 0;
            }
            string[] itemParts = item.Trim('/').Split('/');
            int tuner;
            if (!itemParts[0].StartsWith("tuner") || !int.TryParse(itemParts[0].Substring(5), out tuner) || tuner < 0 || tuner >= devices[device])
            {
                Console.WriteLine("ERROR: invalid tuner or item: " + item);
                return 1;
            }
            string key = device + "/" + tuner;
            if (command == "get" && item.EndsWith("/status"))
            {
                Console.WriteLine(tunerStatus(device, tuner));
            }
            else if (command == "set" && args.Length > 3 && item.EndsWith("/channel"))
            {
                Dictionary<string, string[]> state = readState();
                state[key] = new string[] { args[3], "0", "0" };
                writeState(state);
            }
            else if (command == "set" && args.Length > 3 && item.EndsWith("/program"))
            {
                Dictionary<string, string[]> state = readState();
                string[] tunerState = getTunerState(state, key);
                tunerState[1] = args[3];
                writeState(state);
            }
            else if (command == "scan")
            {
                scan(args.Length > 3 ? args[3] : null);
            }
            else if (command == "save" && args.Length > 3)
            {
                save(key, args[3]);
            }
            else
            {
                Console.WriteLine("ERROR: unknown command: " + string.Join(" ", args));
                return 1;
            }
            return 0;
        }

        static void readLineup()
        {
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "lineup.txt")))
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 3 && words[0] == "device")
                    devices[words[1]] = int.Parse(words[2]);
                else if (words.Length == 7 && words[0] == "channel")
                    channels.Add(new Channel { frequency = words[1], rf = words[2], lockType = words[3], ss = words[4], snq = words[5], seq = words[6] });
                else if (words.Length >= 4 && words[0] == "program" && channels.Count > 0)
                    channels.Last().programs.Add("PROGRAM " + words[1] + ": " + words[2] + " " + words[3] + (words.Length > 4 ? " (encrypted)" : ""));
            }
        }

        // state.txt: one line a tuner, "<device>/<tuner> <channel> <program> <pid of its save>"
        static Dictionary<string, string[]> readState()
        {
            Dictionary<string, string[]> state = new Dictionary<string, string[]>();
            if (File.Exists(statePath))
            {
                foreach (string line in File.ReadAllLines(statePath))
                {
                    string[] words = line.Split(' ');
                    if (words.Length == 4) state[words[0]] = words.Skip(1).ToArray();
                }
            }
            return state;
        }

        static string[] getTunerState(Dictionary<string, string[]> state, string key)
        {
            if (!state.ContainsKey(key)) state[key] = new string[] { "none", "0", "0" };
            return state[key];
        }

        // written whole and then renamed over the old file, so a reader never sees half of it
        static void writeState(Dictionary<string, string[]> state)
        {
            string temp = statePath + "." + Process.GetCurrentProcess().Id;
            File.WriteAllLines(temp, state.Select(pair => pair.Key + " " + string.Join(" ", pair.Value)));
            if (File.Exists(statePath)) File.Replace(temp, statePath, null);
            else File.Move(temp, statePath);
        }

        static bool isRunning(string pid)
        {
            try
            {
                return int.Parse(pid) > 0 && !Process.GetProcessById(int.Parse(pid)).HasExited;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static string tunerStatus(string device, int tuner)
        {
            string[] tunerState = getTunerState(readState(), device + "/" + tuner);
            if (tunerState[0] == "none")
                return "ch=none lock=none ss=0 snq=0 seq=0 bps=0 pps=0";
            Channel channel = channels.FirstOrDefault(c => "auto:" + c.frequency == tunerState[0]);
            if (channel == null)
                return "ch=" + tunerState[0] + " lock=none ss=0 snq=0 seq=0 bps=0 pps=0";
            // The rates are fixed while a save runs: 50 packets per 100 ms give 500 packets a
            // second, and 500 × 188 × 8 gives 752000 bits a second. A real device reports measured
            // rates instead.
            int pps = isRunning(tunerState[2]) ? PacketsPerTick * 1000 / TickMilliseconds : 0;
            return "ch=" + tunerState[0] + " lock=" + channel.lockType + " ss=" + channel.ss + " snq=" + channel.snq +
                " seq=" + channel.seq + " bps=" + (pps * PacketSize * 8) + " pps=" + pps;
        }

        static void scan(string fileName)
        {
            List<string> lines = new List<string>();
            foreach (Channel channel in channels)
            {
                lines.Add("SCANNING: " + channel.frequency + " (us-bcast:" + channel.rf + ")");
                lines.Add("LOCK: " + channel.lockType + " (ss=" + channel.ss + " snq=" + channel.snq + " seq=" + channel.seq + ")");
                lines.AddRange(channel.programs);
            }
            if (fileName != null) File.WriteAllLines(fileName, lines);
            foreach (string line in lines) Console.WriteLine(line);
        }

        static void save(string key, string fileName)
        {
            Dictionary<string, string[]> state = readState();
            string[] tunerState = getTunerState(state, key);
            string pid = Process.GetCurrentProcess().Id.ToString();
            tunerState[2] = pid;
            writeState(state);
            byte[] packets = new byte[PacketsPerTick * PacketSize];
            int counter = 0;
            using (FileStream output = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                // runs until the tuner is set to another channel or none (which clears the pid)
                while (tunerState[0] != "none" && tunerState[2] == pid)
                {
                    for (int i = 0; i < PacketsPerTick; i++)
                    {
                        int at = i * PacketSize;
                        // Only the four header bytes of each 188-byte packet are set here (sync
                        // byte 0x47, the program number as the low byte of the packet ID, and a
                        // 4-bit continuity counter), and the rest stays zero, unlike the real
                        // tool, which writes the stream the tuner receives.
                        packets[at] = 0x47;
                        packets[at + 1] = 0x00;
                        packets[at + 2] = (byte)(int.Parse(tunerState[1]) & 0xFF);
                        packets[at + 3] = (byte)(0x10 | (counter++ & 0x0F));
                    }
                    output.Write(packets, 0, packets.Length);
                    output.Flush();
                    Thread.Sleep(TickMilliseconds);
                    tunerState = getTunerState(readState(), key);
                }
            }
        }
    }
}
