/*
 * A plain value holding the player's options, with a fixed 17-byte binary form carried as Base64
 * text. ToBase64 writes the fields in one order, and FromBase64 reads them back in that same
 * order. FromBase64 returns Default when the text is empty, is not Base64, is too short or has
 * another version byte, and it repairs speed or mirror values it does not know. Equals compares
 * every field, and GetHashCode is taken from the serialized text.
 */
using System;
using System.IO;

namespace PriveRen
{
    /// <summary>
    /// The player's options. A value type: callers copy Me.gameOption, change it and assign it
    /// back, and Me saves it to the server (as ToBase64 text) only when it differs from the old
    /// value.
    /// </summary>
    public struct GameOption : IEquatable<GameOption>
    {
        // Stored format (kept on the server, read back at login): a version byte, then the
        // fields in declaration order, bools packed into two flag bytes.
        private const byte FormatVersion = 1;

        public SpeedMode speed;
        public MirrorMode mirror;
        public bool speedLock;
        public bool singleRanker;
        public bool vibration;
        public bool pushAlram;
        public float glow;
        public int blur;
        public float brightness;
        public bool visuailizer;
        public bool glowShader;
        public bool chatPublic;
        public bool chatPrivate;
        public bool chatSystem;

        public static GameOption Default
        {
            get
            {
                GameOption option = new GameOption();
                option.speed = SpeedMode.SPEED_30;
                option.mirror = MirrorMode.None;
                option.speedLock = false;
                option.singleRanker = true;
                option.vibration = true;
                option.pushAlram = true;
                // the visualizer screen's first preset
                option.glow = 1.49f;
                option.blur = 2;
                option.brightness = 0.33f;
                option.visuailizer = true;
                option.glowShader = false;
                option.chatPublic = true;
                option.chatPrivate = true;
                option.chatSystem = true;
                return option;
            }
        }

        /// <summary>
        /// Byte layout: version, speed, mirror, first flag byte, second flag byte, then glow
        /// (float), blur (int) and brightness (float), four little-endian bytes each. That is 17
        /// bytes, which become 24 Base64 characters.
        /// </summary>
        public static string ToBase64(GameOption option)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(FormatVersion);
                    writer.Write((byte)option.speed);
                    writer.Write((byte)option.mirror);
                    // The arguments map to bits 0x01 up to 0x80 in order. For Default this byte is
                    // 0x02|0x04|0x08|0x10|0x40|0x80 = 0xDE.
                    writer.Write(Flags(option.speedLock, option.singleRanker, option.vibration, option.pushAlram,
                        option.visuailizer, option.glowShader, option.chatPublic, option.chatPrivate));
                    // Only bit 0x01 carries a value here. The other seven bits are written as
                    // zero, and FromBase64 ignores them.
                    writer.Write(Flags(option.chatSystem, false, false, false, false, false, false, false));
                    writer.Write(option.glow);
                    writer.Write(option.blur);
                    writer.Write(option.brightness);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>The options stored by ToBase64; Default when the text is empty or not in that format.</summary>
        public static GameOption FromBase64(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Default;
            }

            try
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(text))))
                {
                    // A different version byte means a different layout, so Default is returned
                    // rather than the bytes being misread.
                    if (reader.ReadByte() != FormatVersion)
                    {
                        return Default;
                    }

                    GameOption option = new GameOption();
                    option.speed = (SpeedMode)reader.ReadByte();
                    option.mirror = (MirrorMode)reader.ReadByte();
                    // These masks must match the argument order of the Flags calls in ToBase64;
                    // reordering either side would swap one option with another.
                    byte flags = reader.ReadByte();
                    option.speedLock = (flags & 0x01) != 0;
                    option.singleRanker = (flags & 0x02) != 0;
                    option.vibration = (flags & 0x04) != 0;
                    option.pushAlram = (flags & 0x08) != 0;
                    option.visuailizer = (flags & 0x10) != 0;
                    option.glowShader = (flags & 0x20) != 0;
                    option.chatPublic = (flags & 0x40) != 0;
                    option.chatPrivate = (flags & 0x80) != 0;
                    flags = reader.ReadByte();
                    option.chatSystem = (flags & 0x01) != 0;
                    option.glow = reader.ReadSingle();
                    option.blur = reader.ReadInt32();
                    // Bytes after brightness are never read, so text longer than 17 bytes still
                    // decodes.
                    option.brightness = reader.ReadSingle();

                    // The bytes are cast to the enums without checks. A value outside SpeedMode,
                    // or SpeedMode.NONE, falls back to Default's SPEED_30, and an undefined mirror
                    // value becomes None.
                    if (!Enum.IsDefined(typeof(SpeedMode), option.speed) || option.speed == SpeedMode.NONE)
                    {
                        option.speed = Default.speed;
                    }
                    if (!Enum.IsDefined(typeof(MirrorMode), option.mirror))
                    {
                        option.mirror = MirrorMode.None;
                    }
                    return option;
                }
            }
            catch (FormatException)
            {
                // Convert.FromBase64String throws this when the text is not valid Base64.
                return Default;
            }
            catch (EndOfStreamException)
            {
                // Thrown when the decoded data ends before all 17 bytes have been read, for
                // example after the version byte alone.
                return Default;
            }
        }

        public bool Equals(GameOption other)
        {
            // Floats are compared with exact ==, so even a tiny change to glow or brightness makes
            // two values unequal.
            return speed == other.speed && mirror == other.mirror && speedLock == other.speedLock
                && singleRanker == other.singleRanker && vibration == other.vibration && pushAlram == other.pushAlram
                && glow == other.glow && blur == other.blur && brightness == other.brightness
                && visuailizer == other.visuailizer && glowShader == other.glowShader
                && chatPublic == other.chatPublic && chatPrivate == other.chatPrivate && chatSystem == other.chatSystem;
        }

        public override bool Equals(object obj)
        {
            return obj is GameOption && Equals((GameOption)obj);
        }

        public override int GetHashCode()
        {
            // This serializes the whole struct on every call, using the same fields that Equals
            // compares.
            return ToBase64(this).GetHashCode();
        }

        private static byte Flags(bool b0, bool b1, bool b2, bool b3, bool b4, bool b5, bool b6, bool b7)
        {
            // b0 is the lowest bit. For example, Flags(true, false, true, false, false, false,
            // false, false) gives 0x05.
            int flags = (b0 ? 0x01 : 0) | (b1 ? 0x02 : 0) | (b2 ? 0x04 : 0) | (b3 ? 0x08 : 0)
                | (b4 ? 0x10 : 0) | (b5 ? 0x20 : 0) | (b6 ? 0x40 : 0) | (b7 ? 0x80 : 0);
            return (byte)flags;
        }
    }
}
