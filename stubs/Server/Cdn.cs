// Stands in for the app's CDN content on Azure Blob storage: fills the Azurite container with
// the encrypted host file, the images the seed names (small generated PNGs) and the audio of
// every medium and lesson (short generated WAV tones), and issues SAS tokens. Premium lesson
// recordings go to a private container that only the SAS opens; everything else is public.
using System.IO.Compression;
using System.Text;
using App.Helpers.Worker;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;

namespace Mindfullness.Server;

public static class Cdn
{
    public const string Account = "devstoreaccount1";
    public const string ContainerName = "cdn";
    public const string PremiumContainerName = "premium";
    public const string HostFile = "files/Common/Host/host.file";

    /// <summary>The emulator's well-known account key (published with Azurite).</summary>
    const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

    public static string AccountUrl => $"http://127.0.0.1:{LocalBackend.BlobPort}/{Account}";

    /// <summary>The container URL, ending in '/' so relative paths resolve under it.</summary>
    public static string ContainerUrl => $"{AccountUrl}/{ContainerName}/";

    static CloudStorageAccount Storage => CloudStorageAccount
        .Parse($"DefaultEndpointsProtocol=http;AccountName={Account};AccountKey={AccountKey};BlobEndpoint={AccountUrl};");

    static CloudBlobContainer Container(bool premium) => Storage.CreateCloudBlobClient().GetContainerReference(premium ? PremiumContainerName : ContainerName);

    /// <summary>A stored path as the app gets it: relative paths become container URLs (of the
    /// private container for a premium recording).</summary>
    public static string Url(string path, bool premium = false) =>
        string.IsNullOrEmpty(path) || path.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? path : (premium ? $"{AccountUrl}/{PremiumContainerName}/" : ContainerUrl) + path;

    /// <summary>Creates the public and the private container and uploads the host file, images and audio.</summary>
    public static async Task Seed(Db db, int apiPort)
    {
        var c = Container(false);
        await c.CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, null, null);
        await Container(true).CreateIfNotExistsAsync(BlobContainerPublicAccessType.Off, null, null);
        var api = $"http://127.0.0.1:{apiPort}/";
        await Upload(c, HostFile, Encoding.UTF8.GetBytes(new EncryptHelper().EncryptString(JsonConvert.SerializeObject(new { Prod = api, Test = api }))), "text/plain");
        foreach (var (path, seconds, premium) in db.Files())
            await Upload(Container(premium), path, seconds > 0 ? Wav(seconds, 330 + (int)(Hash(path) % 5) * 55) : Png(path), seconds > 0 ? "audio/wav" : "image/png");
    }

    /// <summary>A read/write/create/list SAS query string ("?sv=...") for the blobs of both containers.</summary>
    public static string Sas() => Storage.GetSharedAccessSignature(new SharedAccessAccountPolicy
    {
        Permissions = SharedAccessAccountPermissions.Read | SharedAccessAccountPermissions.Write | SharedAccessAccountPermissions.Create | SharedAccessAccountPermissions.List,
        Services = SharedAccessAccountServices.Blob,
        ResourceTypes = SharedAccessAccountResourceTypes.Container | SharedAccessAccountResourceTypes.Object,
        SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(24)
    });

    static async Task Upload(CloudBlobContainer c, string path, byte[] data, string type)
    {
        var blob = c.GetBlockBlobReference(path);
        blob.Properties.ContentType = type;
        await blob.UploadFromByteArrayAsync(data, 0, data.Length);
    }

    /// <summary>A 64x64 RGB PNG: a vertical gradient of a colour taken from the path.</summary>
    static byte[] Png(string path)
    {
        const int size = 64;
        var h = Hash(path);
        var raw = new byte[size * (size * 3 + 1)];
        for (int y = 0, i = 0; y < size; y++)
        {
            raw[i++] = 0;
            for (int x = 0; x < size; x++)
                for (int ch = 0; ch < 3; ch++)
                    raw[i++] = (byte)(((h >> (ch * 8)) & 0xFF) * (size * 2 - y) / (size * 2));
        }
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", [0, 0, 0, size, 0, 0, 0, size, 8, 2, 0, 0, 0]);
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        s.Write(BigEndian((uint)data.Length));
        s.Write(td);
        s.Write(BigEndian(Crc32(td)));
    }

    static uint Hash(string s) => s.Aggregate(2166136261u, (h, c) => (h ^ c) * 16777619u);

    static byte[] BigEndian(uint v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];

    static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (var b in data)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        return ~crc;
    }

    /// <summary>A mono 8 kHz 8-bit PCM WAV of a sine tone.</summary>
    static byte[] Wav(int seconds, int hz)
    {
        const int rate = 8000;
        int n = rate * seconds;
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("RIFF"u8); w.Write(36 + n); w.Write("WAVE"u8);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate); w.Write((short)1); w.Write((short)8);
        w.Write("data"u8); w.Write(n);
        for (int i = 0; i < n; i++) w.Write((byte)(128 + 60 * Math.Sin(2 * Math.PI * hz * i / rate)));
        return ms.ToArray();
    }
}
