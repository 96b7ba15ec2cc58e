/*
 * Stand-in for one Conet device's file system: plays the file upload, list, download and delete
 * commands on a folder of its own under the app base dir (devices.json "filesFolder").
 */
namespace DeviceStandIn
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.Json;
    using Conet.Drivers.Conet;
    using Conet.Types;

    /// <summary>
    /// One device's files and its answers to the file commands.
    /// </summary>
    public class DeviceFileStore
    {
        private readonly object sync = new object();

        private readonly Encoding encoding = ConetCommandConverter.GetEncoding(default);

        private byte[] firmware = new byte[0];

        /// <summary>
        /// Reads the device's entry of devices.json and creates its folder.
        /// </summary>
        public DeviceFileStore(JsonElement settings)
        {
            string folder = settings.TryGetProperty("filesFolder", out var f) ? f.GetString() : "files-" + settings.GetProperty("id").GetString();
            this.Folder = Path.Combine(AppContext.BaseDirectory, folder);
            Directory.CreateDirectory(this.Folder);
        }

        /// <summary>
        /// The folder holding the device's files; the device path "/" is this folder.
        /// </summary>
        public string Folder { get; }

        /// <summary>
        /// The last firmware image uploaded.
        /// </summary>
        public byte[] Firmware
        {
            get
            {
                lock (this.sync)
                {
                    return this.firmware;
                }
            }
        }

        /// <summary>
        /// Gives the plain reply data area for a plain request data area, or null when not answered.
        /// </summary>
        public byte[] Answer(ConetEnums.ConetCommandCode code, byte[] data)
        {
            var reader = new ConetDataReader(data);
            var writer = new ConetDataWriter();
            lock (this.sync)
            {
                switch (code)
                {
                    case ConetEnums.ConetCommandCode.FileUpload:
                        writer.WriteByte((byte)this.Upload(ConetFileUploadCommand.TSendParameters.Read(reader)));
                        break;
                    case ConetEnums.ConetCommandCode.FileGetList:
                        this.List(ConetFileGetListCommand.TSendParameters.Read(reader)).Write(writer);
                        break;
                    case ConetEnums.ConetCommandCode.FileDownload:
                        this.Download(ConetFileDownloadCommand.TSendParameters.Read(reader)).Write(writer);
                        break;
                    case ConetEnums.ConetCommandCode.FileDelete:
                        writer.WriteByte((byte)this.Delete(reader.ReadBytes()));
                        break;
                    default:
                        return null;
                }
            }

            return writer.ToArray();
        }

        // Maps a device path to the folder; null for a path that leaves it.
        private string Local(byte[] pathBytes)
        {
            var parts = this.encoding.GetString(pathBytes).Split('/', '\\').Where(x => x.Length > 0 && x != ".").ToArray();
            return parts.Contains("..") ? null : Path.Combine(new[] { this.Folder }.Concat(parts).ToArray());
        }

        private ConetEnums.ConetFileErrorCode Upload(ConetFileUploadCommand.TSendParameters p)
        {
            // The checksum makes the bytes plus DataSum add up to 0 modulo 65536.
            if ((ushort)(p.Data.Sum(x => x) + p.DataSum) != 0)
            {
                return ConetEnums.ConetFileErrorCode.CheckSum;
            }

            if (p.UploadType == ConetEnums.FileUploadTypes.Firmware)
            {
                var image = new byte[p.FileSize];
                Array.Copy(this.firmware, image, Math.Min(this.firmware.Length, image.Length));
                Array.Copy(p.Data, 0, image, p.FragmentOffset, Math.Min(p.Data.Length, Math.Max(0, image.Length - (int)p.FragmentOffset)));
                this.firmware = image;
                return ConetEnums.ConetFileErrorCode.Success;
            }

            string path = this.Local(p.FilePathBytes);
            if (path == null || path == this.Folder || !Directory.Exists(Path.GetDirectoryName(path)))
            {
                return ConetEnums.ConetFileErrorCode.FilePath;
            }

            if (p.FileAttribute == ConetEnums.ConetFileAttribute.Directory)
            {
                if (File.Exists(path))
                {
                    return ConetEnums.ConetFileErrorCode.FilePath;
                }

                Directory.CreateDirectory(path);
                return ConetEnums.ConetFileErrorCode.Success;
            }

            if (Directory.Exists(path))
            {
                return ConetEnums.ConetFileErrorCode.FilePath;
            }

            // Writing at the offset and setting the length keeps a repeated fragment harmless.
            using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
            {
                stream.SetLength(p.FileSize);
                stream.Position = p.FragmentOffset;
                stream.Write(p.Data, 0, p.Data.Length);
            }

            if (p.LastWriteTime != default)
            {
                File.SetLastWriteTime(path, p.LastWriteTime);
            }

            return ConetEnums.ConetFileErrorCode.Success;
        }

        private ConetFileGetListCommand.TRecvParameters List(ConetFileGetListCommand.TSendParameters p)
        {
            var reply = new ConetFileGetListCommand.TRecvParameters { ResultStatus = ConetEnums.ConetFileErrorCode.Success };
            string path = this.Local(p.FilePathBytes);
            if (path == null || !Directory.Exists(path))
            {
                reply.ResultStatus = ConetEnums.ConetFileErrorCode.FilePath;
                return reply;
            }

            foreach (var entry in new DirectoryInfo(path).GetFileSystemInfos().OrderBy(x => x.Name, StringComparer.Ordinal).Skip(p.ListIndex).Take(p.CountToRead))
            {
                bool isDir = entry is DirectoryInfo;
                reply.FileInfomations.Add(new ConetFileGetListCommand.TFileInfomation
                {
                    FileAttribute = isDir ? ConetEnums.ConetFileAttribute.Directory : ConetEnums.ConetFileAttribute.Normal,
                    FileSize = isDir ? 0 : (uint)((FileInfo)entry).Length,
                    LastWriteTime = entry.LastWriteTime,
                    FileNameBytes = this.encoding.GetBytes(entry.Name),
                });
            }

            return reply;
        }

        private ConetFileDownloadCommand.TRecvParameters Download(ConetFileDownloadCommand.TSendParameters p)
        {
            string path = this.Local(p.FilePathBytes);
            if (path == null || !File.Exists(path))
            {
                return new ConetFileDownloadCommand.TRecvParameters { ResultStatus = ConetEnums.ConetFileErrorCode.FilePath, Data = new byte[0] };
            }

            byte[] all = File.ReadAllBytes(path);
            int start = (int)Math.Min(p.FragmentOffset, (uint)all.Length);
            return new ConetFileDownloadCommand.TRecvParameters
            {
                ResultStatus = ConetEnums.ConetFileErrorCode.Success,
                FileSize = (uint)all.Length,
                FileAttribute = ConetEnums.ConetFileAttribute.Normal,
                LastWriteTime = File.GetLastWriteTime(path),
                Data = all.Skip(start).Take(Math.Min(p.FragmentSize, all.Length - start)).ToArray(),
            };
        }

        private ConetEnums.ConetFileErrorCode Delete(byte[] pathBytes)
        {
            string path = this.Local(pathBytes);
            if (path != null && path != this.Folder && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            else if (path != null && File.Exists(path))
            {
                File.Delete(path);
            }
            else
            {
                return ConetEnums.ConetFileErrorCode.FilePath;
            }

            return ConetEnums.ConetFileErrorCode.Success;
        }
    }
}
