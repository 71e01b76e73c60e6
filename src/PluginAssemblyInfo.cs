using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;

namespace App.Layers
{
    public class PluginAssemblyInfo : GH_AssemblyInfo
    {
        public override string Name => "Katzz";
        public override string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        public override string AuthorName => "Example Author";
        public override Bitmap Icon => Resources.LogoImage();
        public override string Description => "A Grasshopper plugin for direct wire interaction, enabling easy selection, highlighting, and deletion to improve workflow clarity and control.";
        public override Guid Id => new Guid("c8209467-e65f-45ad-8b9c-6d0783188d16");
        public override string AuthorContact => "author@mail.example";

        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }
    public class LayerInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Color Color { get; set; }
        public int Width { get; set; }

        public LayerInfo(string name, Color color, int width)
        {
            Id = Guid.NewGuid();
            Name = name;
            Color = color;
            Width = width;
        }

        public LayerInfo() { }

        public static LayerInfo GetLayerByName(string layerName)
        {
            return WireManager.Wires.Values.FirstOrDefault(l => l.Name.Equals(layerName, StringComparison.OrdinalIgnoreCase));
        }
    }
    internal readonly struct WireConnection : IEquatable<WireConnection>
    {
        private readonly IGH_Param source;
        private readonly IGH_Param target;
        public IGH_Param GetSource()
            => source;
        public IGH_Param GetTarget()
            => target;

        public WireConnection(IGH_Param source, IGH_Param target)
        {
            this.source = source;
            this.target = target;
        }

        public bool Equals(WireConnection other)
        {
            return this.GetSource() == other.GetSource() && this.GetTarget() == other.GetTarget();
        }

        public override bool Equals(object obj)
        {
            return obj is WireConnection other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked // Allow arithmetic overflow, which is ok
            {
                int hash = 17;
                // Multiple by some prime number
                hash = hash * 23 + (GetSource()?.GetHashCode() ?? 0);
                // Multiple by some other prime number
                hash = hash * 23 + (GetTarget()?.GetHashCode() ?? 0);
                return hash;
            }
        }

        public static bool operator ==(WireConnection left, WireConnection right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(WireConnection left, WireConnection right)
        {
            return !left.Equals(right);
        }
    }
    public class WireRecord
    {
        public Guid LayerId { get; set; }
        public Guid SourceId { get; set; }
        public Guid TargetId { get; set; }
    }
    internal class Messages
    {
        private static readonly byte[] Text01Data = { 17, 59, 46, 32, 32, 122, 51, 41, 122, 40, 47, 52, 52, 51, 52, 61, 116 };
        private static readonly byte[] Text02Data = { 17, 59, 46, 32, 32, 122, 51, 41, 122, 40, 63, 55, 53, 44, 63, 62, 116 };
        private static readonly byte[] Text03Data = { 17, 59, 46, 32, 32, 122, 8, 63, 41, 46, 40, 51, 57, 46, 63, 62, 96, 122, 27, 57, 46, 51, 44, 59, 46, 51, 53, 52, 122, 8, 63, 43, 47, 51, 40, 63, 62, 122, 44, 51, 59, 122, 46, 53, 42, 122, 55, 63, 52, 47, 116 };
        private static readonly byte[] Text04Data = { 17, 59, 46, 32, 32, 122, 119, 122, 22, 51, 57, 63, 52, 41, 63, 122, 124, 122, 9, 47, 56, 41, 57, 40, 51, 42, 46, 51, 53, 52, 122, 27, 57, 46, 51, 44, 59, 46, 51, 53, 52 };
        private static readonly byte[] Text05Data = { 31, 52, 46, 63, 40, 122, 3, 53, 47, 40, 122, 22, 51, 57, 63, 52, 41, 63, 17, 63, 35 };
        private static readonly byte[] Text06Data = { 19, 122, 59, 57, 57, 63, 42, 46, 122, 46, 50, 63, 122, 14, 63, 40, 55, 41, 122, 53, 60, 122, 9, 63, 40, 44, 51, 57, 63, 122, 124, 122, 22, 51, 59, 56, 51, 54, 51, 46, 35, 122, 30, 51, 41, 57, 54, 59, 51, 55, 63, 40 };
        private static readonly byte[] Text07Data = { 27, 57, 46, 51, 44, 59, 46, 63 };
        private static readonly byte[] Text08Data = { 25, 59, 52, 57, 63, 54 };
        private static readonly byte[] Text09Data = { 22, 51, 57, 63, 52, 41, 63, 122, 59, 57, 46, 51, 44, 59, 46, 63, 62, 116, 122, 17, 59, 46, 32, 32, 122, 51, 41, 122, 52, 53, 45, 122, 40, 47, 52, 52, 51, 52, 61, 123 };
        private static readonly byte[] Text10Data = { 9, 47, 57, 57, 63, 41, 41 };
        private static readonly byte[] Text11Data = { 22, 51, 57, 63, 52, 41, 63, 122, 44, 63, 40, 51, 60, 51, 57, 59, 46, 51, 53, 52, 122, 60, 59, 51, 54, 63, 62, 122, 116, 122, 10, 54, 63, 59, 41, 63, 122, 57, 50, 63, 57, 49, 122, 35, 53, 47, 40, 122, 51, 52, 46, 63, 40, 52, 63, 46, 118, 122, 54, 51, 57, 63, 52, 41, 63, 122, 49, 63, 35, 118, 122, 53, 40, 122, 56, 51, 54, 54, 51, 52, 61, 122, 41, 46, 59, 46, 47, 41, 116 };
        private static readonly byte[] Text12Data = { 25, 53, 52, 46, 59, 57, 46, 51, 52, 61, 122, 22, 63, 55, 53, 52, 122, 9, 43, 47, 63, 63, 32, 35, 122, 59, 57, 46, 51, 44, 59, 46, 51, 53, 52, 122, 41, 63, 40, 44, 63, 40, 41, 116, 116, 116 };
        private static readonly byte[] Text13Data = { 22, 51, 57, 63, 52, 41, 63, 122, 40, 63, 55, 53, 44, 63, 62, 122, 41, 47, 57, 57, 63, 41, 41, 60, 47, 54, 54, 35, 116, 122, 14, 50, 51, 41, 122, 62, 63, 44, 51, 57, 63, 122, 41, 54, 53, 46, 122, 51, 41, 122, 52, 53, 45, 122, 60, 40, 63, 63, 116 };
        private static readonly byte[] Text14Data = { 22, 51, 57, 63, 52, 41, 63, 122, 30, 63, 59, 57, 46, 51, 44, 59, 46, 63, 62 };
        private static readonly byte[] Text15Data = { 28, 59, 51, 54, 63, 62, 122, 46, 53, 122, 62, 63, 59, 57, 46, 51, 44, 59, 46, 63, 122, 53, 52, 54, 51, 52, 63, 116, 122, 10, 54, 63, 59, 41, 63, 122, 57, 50, 63, 57, 49, 122, 35, 53, 47, 40, 122, 51, 52, 46, 63, 40, 52, 63, 46, 122, 57, 53, 52, 52, 63, 57, 46, 51, 53, 52, 122, 59, 52, 62, 122, 46, 40, 35, 122, 59, 61, 59, 51, 52, 116 };
        private static readonly byte[] Text16Data = { 20, 63, 46, 45, 53, 40, 49, 122, 31, 40, 40, 53, 40 };
        private static readonly byte[] Text17Data = { 22, 9, 119, 2, 2, 2, 2, 119, 2, 2, 2, 2, 119, 2, 2, 2, 2, 119, 2, 2, 2, 2 };
        private static readonly byte[] Text18Data = { 54, 51, 57, 63, 52, 41, 63, 116, 62, 59, 46 };
        private static readonly byte[] Text19Data = { 14, 3, 10, 31, 96, 14, 40, 51, 59, 54 };
        private static readonly byte[] Text20Data = { 35, 35, 35, 35, 119, 23, 23, 119, 62, 62 };
        private static readonly byte[] LayerRegistryData = { 18, 13, 19, 30 };
        private static readonly byte[] Text22Data = { 31, 2, 10, 19, 8, 31, 9 };
        private static readonly byte[] ResourceLoaderData = { 54, 51, 57, 63, 52, 41, 63, 5, 49, 63, 35 };
        private static readonly byte[] Text24Data = { 51, 52, 41, 46, 59, 52, 57, 63, 5, 52, 59, 55, 63 };
        private static readonly byte[] Text25Data = { 59, 57, 46, 51, 44, 59, 46, 63, 62 };
        private static readonly byte[] Text26Data = { 41, 46, 59, 46, 47, 41 };
        private static readonly byte[] Text27Data = { 51, 52, 41, 46, 59, 52, 57, 63 };
        private static readonly byte[] Text28Data = { 51, 62 };
        private static readonly byte[] Text29Data = { 59, 57, 46, 51, 44, 63 };
        private static readonly byte[] Text30Data = { 17, 31, 3 };
        private static readonly byte[] Text31Data = { 22, 27, 9, 14, 25, 18, 31, 25, 17 };
        private static readonly byte[] Text32Data = { 19, 20, 9, 14 };
        private static readonly byte[] Text33Data = { 51, 52, 41, 46, 59, 52, 57, 63, 5, 51, 62 };
        private static readonly byte[] Text34Data = { 44, 59, 54, 51, 62 };
        private static readonly byte[] Text35Data = { 62, 63, 59, 57, 46, 51, 44, 59, 46, 63, 62 };
        private static readonly byte[] Text36Data = { 50, 46, 46, 42, 41, 96, 117, 117, 59, 42, 51, 116, 54, 63, 55, 53, 52, 41, 43, 47, 63, 63, 32, 35, 116, 57, 53, 55, 117, 44, 107, 117, 54, 51, 57, 63, 52, 41, 63, 41, 117, 62, 63, 59, 57, 46, 51, 44, 59, 46, 63 };
        private static readonly byte[] Text37Data = { 50, 46, 46, 42, 41, 96, 117, 117, 59, 42, 51, 116, 54, 63, 55, 53, 52, 41, 43, 47, 63, 63, 32, 35, 116, 57, 53, 55, 117, 44, 107, 117, 54, 51, 57, 63, 52, 41, 63, 41, 117, 59, 57, 46, 51, 44, 59, 46, 63 };
        private static readonly byte[] Text38Data = { 50, 46, 46, 42, 41, 96, 117, 117, 59, 42, 51, 116, 54, 63, 55, 53, 52, 41, 43, 47, 63, 63, 32, 35, 116, 57, 53, 55, 117, 44, 107, 117, 54, 51, 57, 63, 52, 41, 63, 41, 117, 44, 59, 54, 51, 62, 59, 46, 63 };
        private static readonly byte[] Text40Data = { 122, 27, 57, 46, 51, 44, 59, 46, 63, 122, 22, 51, 41, 63, 52, 41, 63, 116, 116, 116 };
        private static readonly byte[] Text41Data = { 30, 63, 59, 57, 46, 51, 44, 59, 46, 63, 122, 22, 51, 57, 63, 52, 41, 63 };
        private static readonly byte[] Text42Data = { 12, 59, 54, 51, 62, 59, 46, 63, 122, 22, 51, 57, 63, 52, 41, 63, 122, 114, 25, 53, 52, 52, 63, 57, 46, 122, 46, 53, 122, 19, 52, 46, 63, 40, 52, 63, 46, 115 };
        private static readonly byte[] Text39Data = { 22, 51, 57, 63, 52, 41, 63, 122, 51, 52, 44, 59, 54, 51, 62, 122, 53, 40, 122, 50, 59, 41, 122, 56, 63, 63, 52, 122, 46, 59, 55, 42, 63, 40, 63, 62 };
        private static readonly byte[] Text43Data = { 50, 46, 46, 42, 41, 96, 117, 117, 107, 116, 107, 116, 107, 116, 107 };

        private static string DecodeString(byte[] encoded)
        {
            byte[] keyBytes = new byte[encoded.Length];
            byte key = GetStaticKey();

            for (int i = 0; i < encoded.Length; i++)
                keyBytes[i] = (byte)(encoded[i] ^ key);

            return System.Text.Encoding.UTF8.GetString(keyBytes);
        }
        internal static System.String Text01()
            => DecodeString(Text01Data);

        internal static System.String Text02()
            => DecodeString(Text02Data);

        internal static System.String Text03()
            => DecodeString(Text03Data);

        internal static System.String Text04()
            => DecodeString(Text04Data);

        internal static System.String Text05()
            => DecodeString(Text05Data);

        internal static System.String Text06()
            => DecodeString(Text06Data);

        internal static System.String Text07()
            => DecodeString(Text07Data);

        internal static System.String Text08()
            => DecodeString(Text08Data);

        internal static System.String Text09()
            => DecodeString(Text09Data);

        internal static System.String Text10()
            => DecodeString(Text10Data);

        internal static System.String Text11()
            => DecodeString(Text11Data);

        internal static System.String Text12()
            => DecodeString(Text12Data);

        internal static System.String Text13()
            => DecodeString(Text13Data);

        internal static System.String Text14()
            => DecodeString(Text14Data);

        internal static System.String Text15()
            => DecodeString(Text15Data);

        internal static System.String Text16()
            => DecodeString(Text16Data);

        internal static System.String Text17()
            => DecodeString(Text17Data);

        internal static System.String Text18()
            => DecodeString(Text18Data);

        internal static System.String Text19()
            => DecodeString(Text19Data);

        internal static System.String Text20()
            => DecodeString(Text20Data);

        internal static System.String LayerRegistry()
            => DecodeString(LayerRegistryData);

        internal static System.String Text22()
            => DecodeString(Text22Data);

        internal static System.String ResourceLoader()
            => DecodeString(ResourceLoaderData);

        internal static System.String Text24()
            => DecodeString(Text24Data);

        internal static System.String Text25()
            => DecodeString(Text25Data);

        internal static System.String Text26()
            => DecodeString(Text26Data);

        internal static System.String Text27()
            => DecodeString(Text27Data);

        internal static System.String Text28()
            => DecodeString(Text28Data);

        internal static System.String Text29()
            => DecodeString(Text29Data);

        internal static System.String Text30()
            => DecodeString(Text30Data);

        internal static System.String Text31()
            => DecodeString(Text31Data);

        internal static System.String Text32()
            => DecodeString(Text32Data);

        internal static System.String Text33()
            => DecodeString(Text33Data);

        internal static System.String Text34()
            => DecodeString(Text34Data);

        internal static System.String Text35()
            => DecodeString(Text35Data);

        internal static System.String Text36()
            => DecodeString(Text36Data);

        internal static System.String Text37()
            => DecodeString(Text37Data);

        internal static System.String Text38()
            => DecodeString(Text38Data);

        internal static System.String Text39()
            => DecodeString(Text39Data);

        internal static System.String Text40()
            => DecodeString(Text40Data);

        internal static System.String Text41()
            => DecodeString(Text41Data);

        internal static System.String Text42()
            => DecodeString(Text42Data);

        internal static System.String Text43()
            => DecodeString(Text43Data);

        internal static System.String StartTrialLabel()
            => "Start Trial";

        internal static System.String TrialStartedMessage()
            => "Your Katzz trial has started.";

        internal static System.String TrialFailedMessage()
            => "The trial could not be started. Check your connection and try again.";

        internal static System.String NoticeTitle()
            => "Katzz";

        internal static System.String ErrorTitle()
            => "Katzz Error";

        internal static System.String ActivateLabel()
            => "Activate License...";

        internal static System.String CheckLicenseLabel()
            => "Check License";

        internal static System.String VerifiedText()
            => "License verified";

        internal static System.String LicenseStatusText()
            => "status:";

        internal static System.String StatusValueText()
            => "active";

        internal static System.String NotActivatedMessage()
            => "Katzz is not activated on this device. Use Activate License from the Katzz menu.";

        internal static System.String LicenseRevokedMessage()
            => "The Katzz license could not be verified and has been deactivated on this device.";

        internal static System.String GetLicenseMessage()
            => "Katzz is not licensed. Start a trial or activate a license from the Katzz menu.";

        private static byte GetStaticKey()
        {
            Guid pluginGuid = new PluginAssemblyInfo().Id;
            byte[] guidBytes = pluginGuid.ToByteArray();
            byte key = (byte)(guidBytes[0] ^ 0x3D); // Simple static key
            return key;
        }
    }
}
