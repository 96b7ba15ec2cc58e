/*
 * Tests ConetManager file transfer with the OpenUnit and SecureUnit devices hosted by the shared
 * StandInFixture. Each test finds its device by name through a pair of ConetSearch calls and
 * asserts that the file transfer info read succeeds. Most tests then work in a new random
 * directory and delete it at the end. Results are checked both through the manager's return values
 * and directly against the device's DeviceFileStore on local disk, through its Folder and
 * Firmware. The store is reached by matching the device name in the fixture host.
 */
namespace Conet.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Conet.Models;
    using Conet.Types;
    using DeviceStandIn;
    using Xunit;
    using ComProcResult = Conet.ConetManager.ComProcResult;

    /// <summary>
    /// File transfer against the stand-in (issue 10).
    /// </summary>
    [Collection("StandIn")]
    public class FileTransferTests
    {
        /// <summary>
        /// Used only to reach each device's DeviceFileStore for direct checks on disk.
        /// </summary>
        private readonly StandInFixture fixture;

        /// <summary>
        /// Takes the shared stand-in.
        /// </summary>
        public FileTransferTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        private static ConetManager M => ConetManager.Instance;

        /// <summary>
        /// The first search sends the requests and the 500 ms sleep lets the replies arrive; the
        /// second call returns the registry with them merged. First throws if no device has that
        /// name.
        /// </summary>
        private static Device Find(string name)
        {
            M.UpdateDevices(ConetManager.UpdateTypes.ConetSearch);
            Thread.Sleep(500);
            var dev = M.UpdateDevices(ConetManager.UpdateTypes.ConetSearch).Values.First(d => d.Name == name);
            Assert.Equal(ComProcResult.Success, M.GetFileTransferInfo(dev.DeviceId));
            return dev;
        }

        // A fresh directory on the device, so runs and tests do not see each other's files.
        private static string NewDir(Device dev)
        {
            // The "N" format has no hyphens, so this gives a path such as "/ft3f2a9c1b" with eight
            // hex characters.
            string dir = "/ft" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.Equal(ComProcResult.Success, M.CreateDirectory(dev.DeviceId, dir));
            return dir;
        }

        private static ConetFileInfo NewFile(string path, int length)
        {
            // Byte i is i*7 plus i>>8, so the pattern shifts every 256 bytes: i=1 gives 7, and
            // i=256 gives 1793, which becomes 1 as a byte. A fragment written at the wrong offset
            // therefore changes the content.
            var data = Enumerable.Range(0, length).Select(i => (byte)(i * 7 + (i >> 8))).ToArray();
            // The fixed LastWriteTime is compared exactly after the download and after the
            // listing.
            return new ConetFileInfo { FullName = path, Data = data, Length = (uint)length, LastWriteTime = new DateTime(2024, 5, 6, 7, 8, 9) };
        }

        /// <summary>
        /// First throws if the fixture host has no device with the same name.
        /// </summary>
        private DeviceFileStore Store(Device dev) => this.fixture.Host.Devices.First(d => d.Name == dev.Name).Files;

        /// <summary>
        /// Over three fragments go up with progress into the device's folder and come back the same.
        /// </summary>
        [Fact]
        public void UploadThenDownloadGivesSameBytes()
        {
            var dev = Find("OpenUnit");
            string dir = NewDir(dev);
            // Three whole fragments plus 5200 bytes; with a fragment size of 1024 that is 8272
            // bytes, spread over nine fragments.
            var file = NewFile(dir + "/a.bin", (dev.HardwareInfo.UploadFragmentSize * 3) + 5200);
            var progress = new List<uint>();
            // The callback records the position reported for each fragment.
            Assert.Equal(ComProcResult.Success, M.UploadFile(dev.DeviceId, file, false, (pos, total) => progress.Add((uint)pos)));
            Assert.True(progress.Count >= 3);
            // No call reports a position equal to the full length.
            Assert.All(progress, p => Assert.True(p < file.Length));
            // Substring(1) drops the leading slash, because Path.Combine would otherwise treat the
            // path as rooted and discard the store folder.
            Assert.Equal(file.Data, File.ReadAllBytes(Path.Combine(this.Store(dev).Folder, dir.Substring(1), "a.bin")));

            // Item1 is the result code and Item2 the file with its data and metadata; null means
            // no progress callback.
            var got = M.DownloadFile(dev.DeviceId, file.FullName, null);
            Assert.Equal(ComProcResult.Success, got.Item1);
            Assert.Equal(file.Data, got.Item2.Data);
            Assert.Equal(file.Length, got.Item2.Length);
            Assert.Equal(ConetEnums.ConetFileAttribute.Normal, got.Item2.Attribute);
            Assert.Equal(file.LastWriteTime, got.Item2.LastWriteTime);
            // Deletes the directory while a.bin is still inside it and expects Success; this also
            // serves as cleanup.
            Assert.Equal(ComProcResult.Success, M.DeleteFile(dev.DeviceId, dir));
        }

        /// <summary>
        /// A firmware upload sends the Firmware type: the device takes it as its image, not as a file.
        /// </summary>
        [Fact]
        public void FirmwareUploadGoesToTheImage()
        {
            var dev = Find("OpenUnit");
            var file = NewFile("/fw.bin", 3000);
            // The true argument selects the Firmware transfer type.
            Assert.Equal(ComProcResult.Success, M.UploadFile(dev.DeviceId, file, true, null));
            Assert.Equal(file.Data, this.Store(dev).Firmware);
            Assert.False(File.Exists(Path.Combine(this.Store(dev).Folder, "fw.bin")));
        }

        /// <summary>
        /// A listing after mkdir and upload gives every entry over pages of 64, with attributes.
        /// </summary>
        [Fact]
        public void ListGivesAllEntriesOverPages()
        {
            var dev = Find("OpenUnit");
            string dir = NewDir(dev);
            // 65 directories plus one file make 66 entries, more than one page of 64, so the
            // listing must fetch a second page.
            for (int i = 0; i < 65; i++)
            {
                // The D2 format names the directories d00 to d64.
                Assert.Equal(ComProcResult.Success, M.CreateDirectory(dev.DeviceId, $"{dir}/d{i:D2}"));
            }

            var file = NewFile(dir + "/z.txt", 10);
            Assert.Equal(ComProcResult.Success, M.UploadFile(dev.DeviceId, file, false, null));
            Assert.Equal(ComProcResult.Success, M.GetFileList(dev.DeviceId, dir, out var list));
            Assert.Equal(66, list.Count);
            Assert.Equal(65, list.Count(x => x.Attribute == ConetEnums.ConetFileAttribute.Directory));
            var z = list.Single(x => x.FullName == dir + "/z.txt");
            Assert.Equal(ConetEnums.ConetFileAttribute.Normal, z.Attribute);
            Assert.Equal(10u, z.Length);
            Assert.Equal(file.LastWriteTime, z.LastWriteTime);
            Assert.Equal(ComProcResult.Success, M.DeleteFile(dev.DeviceId, dir));
        }

        /// <summary>
        /// A deleted file or directory is gone: download and list give InvalidOperation (FilePath).
        /// </summary>
        [Fact]
        public void DeleteRemovesFileAndDirectory()
        {
            var dev = Find("OpenUnit");
            string dir = NewDir(dev);
            Assert.Equal(ComProcResult.Success, M.UploadFile(dev.DeviceId, NewFile(dir + "/x.bin", 100), false, null));
            Assert.Equal(ComProcResult.Success, M.DeleteFile(dev.DeviceId, dir + "/x.bin"));
            Assert.Equal(ComProcResult.Success, M.GetFileList(dev.DeviceId, dir, out var list));
            Assert.Empty(list);
            // For a missing file, Item1 is InvalidOperation and Item2 is null.
            var missing = M.DownloadFile(dev.DeviceId, dir + "/x.bin", null);
            Assert.Equal(ComProcResult.InvalidOperation, missing.Item1);
            Assert.Null(missing.Item2);
            Assert.Equal(ComProcResult.Success, M.DeleteFile(dev.DeviceId, dir));
            // Once the directory is gone, both listing it and deleting it again give
            // InvalidOperation.
            Assert.Equal(ComProcResult.InvalidOperation, M.GetFileList(dev.DeviceId, dir, out _));
            Assert.Equal(ComProcResult.InvalidOperation, M.DeleteFile(dev.DeviceId, dir));
        }

        /// <summary>
        /// The async forms report their results through the completed callbacks.
        /// </summary>
        [Fact]
        public void AsyncFormsReportThroughCompletedCallbacks()
        {
            var dev = Find("OpenUnit");
            string dir = NewDir(dev);
            var file = NewFile(dir + "/b.bin", 6000);
            var uploaded = new TaskCompletionSource<ComProcResult>();
            // The completed callback sets the TaskCompletionSource result, and the 30-second wait
            // makes a callback that never runs fail the test instead of hanging it.
            M.UploadFileAsync(dev.DeviceId, file, false, null, r => uploaded.SetResult(r));
            Assert.True(uploaded.Task.Wait(30000));
            Assert.Equal(ComProcResult.Success, uploaded.Task.Result);

            var downloaded = new TaskCompletionSource<Tuple<ComProcResult, ConetFileInfo>>();
            M.DownloadFileAsync(dev.DeviceId, file.FullName, null, (r, f) => downloaded.SetResult(Tuple.Create(r, f)));
            Assert.True(downloaded.Task.Wait(30000));
            Assert.Equal(ComProcResult.Success, downloaded.Task.Result.Item1);
            Assert.Equal(file.Data, downloaded.Task.Result.Item2.Data);
            Assert.Equal(ComProcResult.Success, M.DeleteFile(dev.DeviceId, dir));
        }

        /// <summary>
        /// An upload to a path the file security refuses gives OperationLimiting.
        /// </summary>
        [Fact]
        public void UploadToRefusedPathIsLimited()
        {
            // The SecureUnit's file security refuses writes under /readonly.
            var dev = Find("SecureUnit");
            Assert.Equal(ComProcResult.OperationLimiting, M.UploadFile(dev.DeviceId, NewFile("/readonly/r.bin", 10), false, null));
            // Confirms that the refused upload left no file in the device folder.
            Assert.False(File.Exists(Path.Combine(this.Store(dev).Folder, "readonly", "r.bin")));
        }
    }
}
