// Stand-in for the optical drives and the discs in them. The drives are read from the file that
// the environment variable SIMULATED_DRIVES names (none when it is unset), again whenever that
// file changes; each SCSI command is answered from it: INQUIRY, TEST UNIT READY, READ TOC,
// START STOP UNIT, PREVENT ALLOW MEDIUM REMOVAL, GET CONFIGURATION, and WRITE/READ BUFFER for the
// vendor buffers E0 (measure) and E1 (inspection mode).
// Not a drive: the error counts are those the file gives for each zone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal static unsafe class SimulatedDrive
{
    const int GOOD = 0;
    const int NOT_READY_NO_MEDIUM = 0x023a00;
    const int UNIT_ATTENTION_MEDIUM_CHANGED = 0x062800;
    const int INVALID_COMMAND = 0x052000;
    const int INVALID_FIELD = 0x052400;
    const int SEQUENCE_ERROR = 0x052c00;
    const int REMOVAL_PREVENTED = 0x055302;

    class Zone
    {
        public uint first;
        public uint last;
        public ushort[] values = new ushort[4];    // C1, C2, TE integration max, TE peak
        public bool unreadable;
    }

    class Drive
    {
        public string vendor = "", product = "", revision = "", serial = "", disc = "none";
        public byte port, target;
        public uint[] tracks = new uint[0];
        public uint leadout;
        public List<Zone> zones = new List<Zone>();
        public bool trayOpen, prevented, unitAttention;
        public byte inspectionMode;
        public byte[] measureReply = new byte[32];
    }

    static readonly object sync = new object();
    static bool loaded;
    static string loadedPath, loadedText;
    static Dictionary<char, Drive> drives = new Dictionary<char, Drive>();

    // The drives of the file as it is now; a change resets them and raises a unit attention.
    static Dictionary<char, Drive> Drives()
    {
        string path = Environment.GetEnvironmentVariable("SIMULATED_DRIVES");
        string text = (path != null && File.Exists(path)) ? File.ReadAllText(path) : null;
        if (!loaded || path != loadedPath || text != loadedText)
        {
            drives = Parse(text);
            foreach (Drive drive in drives.Values)
            {
                drive.unitAttention = loaded;
            }
            loaded = true;
            loadedPath = path;
            loadedText = text;
        }
        return drives;
    }

    static Dictionary<char, Drive> Parse(string text)
    {
        Dictionary<char, Drive> result = new Dictionary<char, Drive>();
        Drive drive = null;
        foreach (string raw in (text ?? "").Split('\n'))
        {
            string line = raw.Split('#')[0].Trim();
            if (line.StartsWith("[") && line.EndsWith("]") && line.Length > 2)
            {
                drive = new Drive();
                result[char.ToUpperInvariant(line[1])] = drive;
                continue;
            }
            int equal = line.IndexOf('=');
            if (drive == null || equal < 0)
            {
                continue;
            }
            string value = line.Substring(equal + 1).Trim();
            string[] words = value.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            switch (line.Substring(0, equal).Trim())
            {
                case "vendor": drive.vendor = value; break;
                case "product": drive.product = value; break;
                case "revision": drive.revision = value; break;
                case "serial": drive.serial = value; break;
                case "port": drive.port = byte.Parse(value); break;
                case "target": drive.target = byte.Parse(value); break;
                case "disc": drive.disc = value; break;
                case "tracks": drive.tracks = Array.ConvertAll(words, uint.Parse); break;
                case "leadout": drive.leadout = uint.Parse(value); break;
                case "errors":
                    Zone zone = new Zone();
                    zone.first = uint.Parse(words[0]);
                    zone.last = uint.Parse(words[1]);
                    for (int i = 0; i < 4; i++)
                    {
                        zone.values[i] = ushort.Parse(words[2 + i]);
                    }
                    zone.unreadable = words.Length > 6 && words[6] == "unreadable";
                    drive.zones.Add(zone);
                    break;
            }
        }
        return result;
    }

    public static bool Exists(char letter)
    {
        lock (sync)
        {
            return Drives().ContainsKey(letter);
        }
    }

    public static bool GetAddress(char letter, SCSI_ADDRESS* address)
    {
        lock (sync)
        {
            Drive drive;
            if (!Drives().TryGetValue(letter, out drive))
            {
                return false;
            }
            address->Length = (uint)sizeof(SCSI_ADDRESS);
            address->PortNumber = drive.port;
            address->TargetId = drive.target;
            return true;
        }
    }

    // Runs one CDB; false when the drive is no longer in the file (the device is gone).
    public static bool Execute(char letter, SCSI_PASS_THROUGH_DIRECT* sptd)
    {
        lock (sync)
        {
            Drive drive;
            if (!Drives().TryGetValue(letter, out drive))
            {
                return false;
            }
            byte[] cdb = new byte[sptd->CdbLength];
            for (int i = 0; i < cdb.Length; i++)
            {
                cdb[i] = sptd->Cdb[i];
            }
            byte* data = (byte*)sptd->DataBuffer;
            byte[] reply;
            int sense = Run(drive, cdb, data, out reply);
            for (int i = 0; reply != null && i < reply.Length && i < sptd->DataTransferLength; i++)
            {
                data[i] = reply[i];
            }
            byte* senseBuffer = (byte*)sptd + sptd->SenseInfoOffset;
            for (int i = 0; i < sptd->SenseInfoLength; i++)
            {
                senseBuffer[i] = 0;
            }
            sptd->ScsiStatus = (byte)(sense == GOOD ? 0 : 2);
            if (sense != GOOD && sptd->SenseInfoLength >= 14)
            {
                senseBuffer[0] = 0x70;
                senseBuffer[2] = (byte)(sense >> 16);
                senseBuffer[7] = 10;
                senseBuffer[12] = (byte)(sense >> 8);
                senseBuffer[13] = (byte)sense;
            }
            return true;
        }
    }

    static int Run(Drive drive, byte[] cdb, byte* data, out byte[] reply)
    {
        reply = null;
        // INQUIRY never reports a unit attention, as on a real drive.
        if (drive.unitAttention && cdb[0] != 0x12)
        {
            drive.unitAttention = false;
            return UNIT_ATTENTION_MEDIUM_CHANGED;
        }
        bool hasDisc = drive.disc != "none" && !drive.trayOpen;
        switch (cdb[0])
        {
            case 0x00: // TEST UNIT READY
                return hasDisc ? GOOD : NOT_READY_NO_MEDIUM;
            case 0x12: // INQUIRY
                reply = Inquiry(drive);
                return GOOD;
            case 0x1b: // START STOP UNIT
                // Only a load or eject changes state here; a real drive also starts or stops the
                // disc when LoEj is clear.
                if ((cdb[4] & 2) != 0)
                {
                    bool eject = (cdb[4] & 1) == 0;
                    if (eject && drive.prevented)
                    {
                        return REMOVAL_PREVENTED;
                    }
                    drive.trayOpen = eject;
                }
                return GOOD;
            case 0x1e: // PREVENT ALLOW MEDIUM REMOVAL
                drive.prevented = (cdb[4] & 1) != 0;
                return GOOD;
            case 0x43: // READ TOC
                if (!hasDisc)
                {
                    return NOT_READY_NO_MEDIUM;
                }
                // Only the starting track is read from the CDB, and the reply is always the
                // format-0 TOC with LBA addresses. A real MMC drive honours the format field and
                // the MSF bit.
                reply = Toc(drive, cdb[6]);
                return GOOD;
            case 0x46: // GET CONFIGURATION
                // Returns at most the serial number feature (0108h), with profile 8 or 0. A real
                // MMC drive also reports the Profile List feature, which is always current.
                reply = Configuration(drive, hasDisc, cdb[1] & 3, (cdb[2] << 8) | cdb[3]);
                return GOOD;
            case 0x3b: // WRITE BUFFER
                return WriteBuffer(drive, hasDisc, cdb[2], data);
            case 0x3c: // READ BUFFER
                if (cdb[2] == 0xe0)
                {
                    reply = drive.measureReply;
                }
                else if (cdb[2] == 0xe1)
                {
                    reply = new byte[] { drive.inspectionMode };
                }
                else
                {
                    return INVALID_FIELD;
                }
                return GOOD;
            // Any other opcode gets ILLEGAL REQUEST, including commands a real drive supports,
            // such as REQUEST SENSE or MODE SENSE.
            default:
                return INVALID_COMMAND;
        }
    }

    static byte[] Inquiry(Drive drive)
    {
        byte[] reply = new byte[96];
        string text = drive.vendor.PadRight(8).Substring(0, 8) + drive.product.PadRight(16).Substring(0, 16) + drive.revision.PadRight(4).Substring(0, 4);
        reply[0] = 5;       // CD/DVD device
        reply[1] = 0x80;    // removable
        reply[3] = 2;
        reply[4] = (byte)(reply.Length - 5);
        Encoding.ASCII.GetBytes(text.PadRight(reply.Length - 8), 0, reply.Length - 8, reply, 8);
        return reply;
    }

    static byte[] Toc(Drive drive, byte startTrack)
    {
        byte control = (byte)(drive.disc == "data" ? 4 : 0);
        List<byte> reply = new List<byte> { 0, 0, 1, (byte)drive.tracks.Length };
        for (int track = Math.Max((int)startTrack, 1); track <= drive.tracks.Length; track++)
        {
            AddTocEntry(reply, control, (byte)track, drive.tracks[track - 1]);
        }
        AddTocEntry(reply, control, 0xaa, drive.leadout);
        reply[0] = (byte)((reply.Count - 2) >> 8);
        reply[1] = (byte)(reply.Count - 2);
        return reply.ToArray();
    }

    static void AddTocEntry(List<byte> reply, byte control, byte track, uint lba)
    {
        reply.AddRange(new byte[] { 0, (byte)(0x10 | control), track, 0, (byte)(lba >> 24), (byte)(lba >> 16), (byte)(lba >> 8), (byte)lba });
    }

    static byte[] Configuration(Drive drive, bool hasDisc, int requestType, int startingFeature)
    {
        List<byte> reply = new List<byte> { 0, 0, 0, 0, 0, 0, 0, (byte)(hasDisc ? 8 : 0) };
        bool wanted = requestType == 2 ? startingFeature == 0x108 : startingFeature <= 0x108;
        if (wanted)
        {
            string serial = drive.serial.PadRight((drive.serial.Length + 3) / 4 * 4);
            reply.AddRange(new byte[] { 0x01, 0x08, 0x03, (byte)serial.Length });
            reply.AddRange(Encoding.ASCII.GetBytes(serial));
        }
        reply[3] = (byte)(reply.Count - 4);
        return reply.ToArray();
    }

    static int WriteBuffer(Drive drive, bool hasDisc, byte bufferId, byte* data)
    {
        if (bufferId == 0xe1 && data[0] == 1)
        {
            drive.inspectionMode = data[1];
            return GOOD;
        }
        if (bufferId != 0xe0 || data[0] != 1)
        {
            return INVALID_FIELD;
        }
        if (drive.inspectionMode != 1)
        {
            return SEQUENCE_ERROR;
        }
        if (!hasDisc)
        {
            return NOT_READY_NO_MEDIUM;
        }
        uint start = CDriveAccess.GetBufferDataUlong(data + 5);
        uint stop = CDriveAccess.GetBufferDataUlong(data + 9);
        ushort[] worst = new ushort[4];
        bool readable = true;
        foreach (Zone zone in drive.zones)
        {
            if (zone.first <= stop && zone.last >= start)
            {
                for (int i = 0; i < 4; i++)
                {
                    worst[i] = Math.Max(worst[i], zone.values[i]);
                }
                readable &= !zone.unreadable;
            }
        }
        byte[] reply = new byte[32];
        for (int i = 0; i < 4; i++)
        {
            reply[i] = (byte)(stop >> (24 - 8 * i));
            reply[4 + 2 * i] = (byte)(worst[i] >> 8);
            reply[5 + 2 * i] = (byte)worst[i];
        }
        reply[12] = (byte)((readable ? 1 : 0) | 2);
        drive.measureReply = reply;
        return GOOD;
    }
}
