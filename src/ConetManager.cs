/*
 * Keeps one registry of discovered devices, keyed by device key, and runs every read, write and
 * file transfer against it. Each local IPv4 address gets its own ConetComm. UpdateDevices first
 * merges replies to earlier broadcasts into the registry and then starts the searches its flags
 * ask for. Register and file operations find the device, build an authentication digest and AES
 * key on demand, send on all adapters and wait, and resend once after a password mismatch. Mock
 * devices are edited and saved through DeviceMockManager, and cloud devices go through request and
 * response files on a Web API.
 */
namespace Conet
{
    using Conet.Cloud;
    using Conet.Drivers.Conet;
    using Conet.Drivers.EtherNetIp;
    using Conet.Drivers.EtherNetIp.ExplicitCommands;
    using Conet.Models;
    using Conet.Types;
    using ConetCommon.Logs;
    using ConetCommon.Utilities.Helpers;
    using EZSWrapper.src;
    using ZentaVexIoTUnit;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Security;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Conet のdll制御のラッパークラス
    /// </summary>
    public class ConetManager
    {
        /// <summary>
        /// プログレスバーを表示する更新関数
        /// </summary>
        /// <param name="current"></param>
        /// <param name="total"></param>
        public delegate void CommandProgressCallback(uint current, uint total);

        /// <summary>
        /// アップロード完了時のコールバック関数
        /// </summary>
        /// <param name="result"></param>
        public delegate void UploadCompletedCallback(ComProcResult result);

        /// <summary>
        /// ダウンロード完了時のコールバック関数
        /// </summary>
        /// <param name="result"></param>
        /// <param name="fileInfo"></param>
        public delegate void DownloadCompletedCallback(ComProcResult result, ConetFileInfo fileInfo);

        /// <summary>
        /// パスワード入力コールバック
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public delegate SecureString ConetPasswordInputCallback(DeviceId target);

        /// <summary>
        /// 検索時の出力値のフィルターフラグ
        /// </summary>
        [Flags]
        public enum UpdateTypes : ushort
        {
            /// <summary>
            /// Each member is one bit, so callers can OR several searches into one UpdateDevices
            /// request. A Device's DetectedType holds one of these values, and
            /// IncrementNotFoundCount tests it bit by bit against the searches being sent.
            /// </summary>
            None = 0,
            ConetSearch = 1 << 0,
            WdSearch = 1 << 1,
            UsbSearch = 1 << 2,
            CloudSearch = 1 << 3,
            MockSearch = 1 << 4,
            SimpleLink = 1 << 5,
            Link = 1 << 6,
            ConetSimpleSearch = 1 << 7,
            EZSocketSearch = 1 << 8,
            EtherNetIPSearch = 1 << 9,
        }

        /// <summary>
        /// 通信関数の戻り値ステータス
        /// </summary>
        public enum ComProcResult
        {
            /// <summary>
            /// Success is 0 and the others follow in order from 1. Public operations report failure
            /// through these values rather than by throwing. Cancel comes only from a password
            /// prompt that returns null, and DeviceLockout only from a lockout security result.
            /// </summary>
            Success = 0,
            InvalidPassword,
            CommunicationError,
            DeviceLockout,
            Cancel,
            OperationLimiting,
            NotSupported,
            InvalidOperation,
            UnknownError,
            OthersError
        }

        #region CONSTANTS

        /// <summary>
        /// Seconds that SendConetCommandSync waits for one reply before it resends or gives up. The
        /// register reads and writes and every file command built here pass this value.
        /// </summary>
        private const int SyncCommandTimeout = 5;

        /// <summary>
        /// Seconds the cloud IPv4 read keeps polling for its response file before it logs a timeout
        /// and returns UnknownError.
        /// </summary>
        private const int CloudIpsettingReadTimeout = 15;

        /// <summary>
        /// Seconds the cloud IPv4 write keeps polling for its response file. It is twice the read
        /// limit, and a timeout also ends in UnknownError.
        /// </summary>
        private const int CloudIpsettingWriteTimeout = 30;

        /// <summary>
        /// Seconds the remote-session start-up waits for the bridge process to print its first
        /// output line before it disconnects the session and reports failure.
        /// </summary>
        private const int RemoteSessionConnectTimeout = 100;

        #endregion CONSTANTS

        #region Fields

        /// <summary>
        /// Bit length of the RSA pair created in the constructor. The public half goes to the
        /// device in PKCS#1 DER form when an AES session key is requested, and the private half
        /// decrypts the key that comes back.
        /// </summary>
        private const int RsaKeySize = 2048;

        /// <summary>
        /// ConetManagerのインスタンス
        /// </summary>
        private static ConetManager instance;

        /// <summary>
        /// Conet通信クラスのインスタンスリスト
        /// </summary>
        private List<ConetComm> conetComms = new List<ConetComm>();

        /// <summary>
        /// EtherNetIpProduct一覧
        /// </summary>
        private List<Product> solsaviaEipProducts = new List<Product>();

        /// <summary>
        /// EtherNetIpSearchクラス
        /// </summary>
        private EtherNetIpSearch enipSearch = new EtherNetIpSearch();

        /// <summary>
        /// 検出したデバイスの最終状態を保持するディクショナリ
        /// </summary>
        private Dictionary<string, Device> detectedDevs = new Dictionary<string, Device>();

        /// <summary>
        /// Axedaリモートセッションを保持するディクショナリ
        /// </summary>
        private Dictionary<string, RemoteSession> remoteSessions = new Dictionary<string, RemoteSession>();

        /// <summary>
        /// リンクコマンド送信後のリンクが有効な時間を計測するために使用する時間計測用オブジェクト
        /// </summary>
        private Stopwatch linkModeChangingStopwatch = new Stopwatch();

        /// <summary>
        /// Held by ReadCloudDeviceInfo and WriteCloudDeviceInfo, so only one cloud request-file
        /// round trip runs at a time. The Conet register paths do not take it.
        /// </summary>
        private object devReadWritelockObj = new object();

        /// <summary>
        /// Held for the whole of UpdateDevices, so overlapping refresh calls run one after another
        /// instead of draining the same receive queues at the same time.
        /// </summary>
        private object updateDevicesLockObj = new object();

        /// <summary>
        /// Taken only around the LinkMode write in SetLinkMode. The search receive handlers and the
        /// link senders read and write LinkMode without it.
        /// </summary>
        private object linkDeviceLockObj = new object();

        /// <summary>
        /// One lock object per response command code, added the first time SendConetCommandSync
        /// needs it. Two callers waiting for the same kind of reply take turns, while different
        /// commands can wait in parallel.
        /// </summary>
        private ConcurrentDictionary<ConetEnums.ConetCommandCode, object> syncCommandLockObjects = new ConcurrentDictionary<ConetEnums.ConetCommandCode, object>();

        /// <summary>
        /// Timestamp of the last cloud request file. Together with countCloudUpload it counts
        /// requests made at the same DateTime.Now value, and the count goes back to 0 whenever the
        /// time differs.
        /// </summary>
        private DateTime? lastCloudUpload;

        private int countCloudUpload;

        /// <summary>
        /// Session that the remote-session start-up is bringing up. The process output handlers
        /// change its Status, and ConnectRemoteSession files it under the device key once start-up
        /// succeeds.
        /// </summary>
        private RemoteSession connectingRemoteSession;

        /// <summary>
        /// This PC modelled as a Device. Its DeviceId is the source of every command, its
        /// ResponseFilter goes out with search and link broadcasts, and its IPv4 list decides which
        /// ConetComm objects exist.
        /// </summary>
        private Device localMachine;

        /// <summary>
        /// Devices that the mock search marks as SelectedLink when a link search is requested. Each
        /// entry is compared with == against the mock's DeviceId, so DeviceId's own equality
        /// decides what matches.
        /// </summary>
        private List<DeviceId> linkSelectedDevices;

        /// <summary>
        /// Raised by SetLinkMode while it waits. While it is raised, search replies do not
        /// overwrite a device's LinkMode. The first search reply whose LinkMode equals the device's
        /// stored value lowers it, and that ends the wait.
        /// </summary>
        private bool isLinkModeChanging;

        /// <summary>
        /// Item1 is the RSA public key and Item2 the private key. Both are kept for the lifetime of
        /// the instance.
        /// </summary>
        private Tuple<RSAParameters, RSAParameters> rsaKeys;

        #endregion Fields

        /// <summary>
        /// Runs once, on the first access to Instance. It enumerates the network adapters, so the
        /// local device id and adapter list stay fixed here until UpdateLocalMachineInfo replaces
        /// them.
        /// </summary>
        private ConetManager()
        {
            // 初期化
            this.CharacterCode = ConetEnums.CharacterCodes.Shift_JIS;
            this.Ttl = 2;
            this.localMachine = this.GetLocalMachineInfo();
            this.linkSelectedDevices = new List<DeviceId>();
            RSAParameters publicKey = default, privateKey = default;
            // A new RSA pair is generated for each instance, so an AES session key obtained from a
            // device can only be decrypted with this instance's private key.
            RsaEncryptHelper.CreateKeys(RsaKeySize, ref publicKey, ref privateKey);
            this.rsaKeys = new Tuple<RSAParameters, RSAParameters>(publicKey, privateKey);
            // Cloud, EZSocket, EtherNet/IP and both link flags are left out of the default, so
            // callers must add them explicitly.
            this.DefaultUpdateTypes = UpdateTypes.ConetSearch | UpdateTypes.WdSearch | UpdateTypes.UsbSearch | UpdateTypes.MockSearch;
        }

        /// <summary>
        /// Conet-Net通信クラスのインスタンスを取得するプロパティ.
        /// </summary>
        public static ConetManager Instance
        {
            // The first access creates the instance, which also runs the adapter scan and the
            // 2048-bit RSA key generation. That first call can therefore take noticeably longer
            // than later ones.
            get
            {
                if (instance == null)
                {
                    instance = new ConetManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// 検索時に必要な製品リストを取得、設定するためのプロパティ
        /// </summary>
        public Dictionary<int, Product> ProductInfo { get; set; }

        public Dictionary<int, Dictionary<int, Notification>> NotificationInfo { get; set; }

        /// <summary>
        /// デフォルトの検索時の出力値のフィルター
        /// </summary>
        public UpdateTypes DefaultUpdateTypes { get; private set; }

        /// <summary>
        /// モックを使用する機能で検索を行う際のモックファイル群へのパスを取得、設定するプロパティ
        /// </summary>
        public string MockPath { get; set; } = string.Empty;

        /// <summary>
        /// キャラクターコードを取得、設定するプロパティ
        /// </summary>
        public ConetEnums.CharacterCodes CharacterCode { get; set; }

        /// <summary>
        /// データの送信に使用する、Time To Liveを取得、設定するプロパティ
        /// </summary>
        public byte Ttl { get; set; }

        /// <summary>
        /// リンクのタイムアウト時間を取得、設定するプロパティ
        /// </summary>
        public int LinkTimeoutTime { get; set; }

        /// <summary>
        /// 共通AES暗号情報を取得するプロパティ
        /// </summary>
        public AESParameters ConetAesParameter { get; private set; } = new AESParameters(
                AESParameters.KeySizeTypes.AES_256,
                CipherMode.CBC,
                PaddingMode.PKCS7);

        /// <summary>
        /// パスワードを入力する際に使用するコールバック関数
        /// </summary>
        public ConetPasswordInputCallback ConetPasswordInputFunction { get; set; }

        /// <summary>
        /// Conetの通信用オブジェクトを登録された全てのIPアドレスに対して作成する関数.
        /// </summary>
        public void OpenConetComm()
        {
            // Binds one ConetComm to each local IPv4 address taken from the construction scan or
            // from UpdateLocalMachineInfo, and leaves out any address whose Start returns false.
            // Calling this again without StopConetComm adds a second set of objects next to the
            // first.
            foreach (EthernetOptions ip in this.localMachine.ConnectionInfo.IPv4)
            {
                ConetComm comObj = new ConetComm();
                if (comObj.Start(ip.IpAddress))
                {
                    this.conetComms.Add(comObj);
                }
            }

            // With no ConetComm at all, every broadcast below reaches nothing, and each
            // synchronous command ends in CommunicationError once its timeout passes.
            if (this.conetComms.Count == 0)
            {
                ConetLog.Print(LogLevels.ErrorAndFileOutput, LogTypes.Others, "UdpClientが生成されませんでした。通信機能が正しく動作しません。詳細はログを確認してください。");
            }
        }

        /// <summary>
        /// Conetの通信停止、リソースの破棄を行う関数.
        /// </summary>
        public void StopConetComm()
        {
            // Each transport is stopped before the list is emptied, so OpenConetComm can rebuild
            // it from the current adapter list.
            foreach (ConetComm comm in this.conetComms)
            {
                comm.Stop();
            }

            this.conetComms.Clear();
        }

        /// <summary>
        /// Asks one registered device to change its link mode, then blocks until a search reply
        /// confirms it or LinkTimeoutTime milliseconds pass. The wait can only end early if
        /// UpdateDevices runs on another thread meanwhile, because the flag is lowered by the
        /// search receive handlers. Example: with LinkTimeoutTime at 3000 and no search running, it
        /// polls every 10 ms and returns false after just over 3 seconds.
        /// </summary>
        public bool SetLinkMode(DeviceId devId, ConetEnums.LinkModes type)
        {
            // Raised before the checks below. When they return false it stays raised until a
            // search reply shows a matching mode.
            this.isLinkModeChanging = true;

            // 前回のリンク動作が終わっていないので、リンク動作を拒否する
            if (this.linkModeChangingStopwatch.IsRunning)
            {
                return false;
            }

            // デバイスを選択する
            Device targetDevice = null;
            // Only devices already in the registry can be linked. The lookup uses the Key of the
            // caller's DeviceId.
            if (!this.detectedDevs.TryGetValue(devId.Key, out targetDevice))
            {
                return false;
            }

            // デバイスのリンクモードを変更する
            lock (this.linkDeviceLockObj)
            {
                // SendLink and SendSimpleLink read this local value when they collect SelectedLink
                // devices, so the next link broadcast carries the new choice.
                targetDevice.Status.LinkMode = type;
            }

            // リンクのタイムアウト時間を測り始める
            this.linkModeChangingStopwatch.Restart();

            // Each pass checks confirmation before the deadline, so a reply that lowers the flag
            // just before the timeout still counts as success.
            while (true)
            {
                // リンクの設定がターゲットのデバイスから戻ってきている
                if (!this.isLinkModeChanging)
                {
                    this.linkModeChangingStopwatch.Stop();
                    return true;
                }

                // リンクのタイムアウト時間を超えているか
                if (this.linkModeChangingStopwatch.ElapsedMilliseconds > this.LinkTimeoutTime)
                {
                    // Lowering the flag here lets search replies update LinkMode on devices again.
                    this.isLinkModeChanging = false;
                    this.linkModeChangingStopwatch.Stop();
                    return false;
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// 閾値以上の受信データのエラーカウントが存在していなかったらリストから削除してリストとして返す関数.<br/>
        /// ※コールした回数に比例して処理時間が増えます
        /// </summary>
        /// <returns>閾値以上の受信データのエラーカウントが存在していなかったらリストから削除したDevice一覧</returns>
        public Dictionary<string, Device> UpdateDevices(UpdateTypes type)
        {
            lock (this.updateDevicesLockObj)
            {
                // Replies to the previous call's broadcasts are drained before new broadcasts go
                // out. A device that answers a search sent now therefore appears on the next call,
                // and a first call after start-up holds no Conet or WD results. All four receive
                // steps run whatever the flags, so replies to earlier searches are still merged.
                try
                {
                    // ****** 受信 ******
                    this.ReceiveConetSimpleSearch();
                    this.ReceiveConetSearch();
                    this.ReceiveWdSearch();
                    this.ReceiveEthernetIPSearch();

                    // ****** 送信 ******
                    if (type.HasFlag(UpdateTypes.ConetSimpleSearch))
                    {
                        // Most send steps first raise NotFoundCnt on devices last found by that
                        // search. The matching receive step on a later call sets it back to 0, so
                        // the count is the number of searches in a row without an answer. No entry
                        // is removed here.
                        this.SendConetSimpleSearch();
                    }

                    if (type.HasFlag(UpdateTypes.ConetSearch))
                    {
                        this.SendConetSearch();
                    }

                    if (type.HasFlag(UpdateTypes.WdSearch))
                    {
                        this.SendWdSearch();
                    }

                    if (type.HasFlag(UpdateTypes.SimpleLink))
                    {
                        this.SendSimpleLink();
                    }

                    if (type.HasFlag(UpdateTypes.Link))
                    {
                        this.SendLink();
                    }

                    if (type.HasFlag(UpdateTypes.EtherNetIPSearch))
                    {
                        this.SendEtherNetIPSearch();
                    }

                    if (type.HasFlag(UpdateTypes.CloudSearch))
                    {
                        // Cloud, USB, mock and EZSocket searches finish inside this call rather
                        // than going through the receive queues.
                        this.ExecCloudSearch();
                    }

                    if (type.HasFlag(UpdateTypes.UsbSearch))
                    {
                        this.ExecUsbSearch();
                    }

                    if (type.HasFlag(UpdateTypes.MockSearch))
                    {
                        // Mock devices get a link mode only when a link flag is also set in this
                        // call.
                        bool isLink = type.HasFlag(UpdateTypes.SimpleLink) || type.HasFlag(UpdateTypes.Link);
                        this.ExecMockSearch(isLink);
                    }

                    if (type.HasFlag(UpdateTypes.EZSocketSearch))
                    {
                        this.ExecEZSocketSearch();
                    }
                }
                catch (Exception ex)
                {
                    // An exception skips the remaining steps and is only logged. The registry
                    // keeps whatever was merged before it.
                    ConetLog.Print(LogLevels.Error, LogTypes.Others, "デバイスの検索に失敗しました。\n" + ex.Message);
                }

                // The live dictionary is returned, not a copy, so callers see later merges and
                // clears made by other threads.
                return this.detectedDevs;
            }
        }

        /// <summary>
        /// 見つかったデバイスをIDを指定して検索して返す関数.
        /// </summary>
        /// <param name="id">デバイスのID</param>
        /// <returns>デバイスのオブジェクト。見つからなかったらnullを返す</returns>
        public Device GetDevice(DeviceId id)
        {
            // Scans the values for a matching Key and returns null when the device is not
            // registered. Most operations below use the result directly, so their target must come
            // from the registry.
            return this.detectedDevs.Values.FirstOrDefault(x => x.DeviceId.Key == id.Key);
        }

        public Device GetLocalMachine()
        {
            // Returns the stored object itself, which UpdateLocalMachineInfo may later replace
            // with a new one.
            return this.localMachine;
        }

        /// <summary>
        /// ローカルマシン情報を更新する
        /// </summary>
        public void UpdateLocalMachineInfo()
        {
            // Re-reads the adapters and rebuilds the transports only when the set of MAC addresses
            // changes. Example: an adapter that keeps its MAC but gets a new DHCP address leaves
            // both lists equal, so the old ConetComm objects and the old local device stay.
            // Sorting makes the check ignore adapter order, and an adapter with two IPv4 addresses
            // adds its MAC twice to each list.
            Device source = this.GetLocalMachineInfo();

            var srcMacs = source.ConnectionInfo.IPv4.ConvertAll(ip => ip.MacAddress);
            var desMacs = this.localMachine.ConnectionInfo.IPv4.ConvertAll(ip => ip.MacAddress);
            srcMacs.Sort();
            desMacs.Sort();
            if (!srcMacs.SequenceEqual(desMacs))
            {
                // Stopping first empties conetComms, so OpenConetComm refills it only from the new
                // local machine's addresses.
                this.StopConetComm();
                this.localMachine = source;
                this.OpenConetComm();
            }
        }

        /// <summary>
        /// Detecteテした一覧を削除する
        /// </summary>
        public void DeleteDetectedDevs()
        {
            // Empties the registry, so the next searches add every device again as new. Cached
            // security data, logs and link choices held in the old Device objects are not carried
            // over.
            this.detectedDevs.Clear();
        }

        /// <summary>
        /// デバイスのユニット名を取得する機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetUnitName(DeviceId target)
        {
            // The Mock test comes first, so a target that carries both the Mock and the Conet
            // flags is never sent over the network.
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            // On success the register value is copied into the registered Device. On failure the
            // device keeps its old name.
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.Name,
                    };
                ConetRegisterDataObject readData;
                var ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    this.GetDevice(target).Name = readData.Name;
                }

                return ret;
            }

            // Any other device type, WD included, is logged and reported as NotSupported.
            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのユニット名を書き込む機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <param name="name">設定するデバイスの名前</param>
        /// <param name="wdUserPassword">（取扱説明書を参照）</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult SetUnitName(DeviceId target, string name, string wdUserPassword = "WdUserPassword")
        {
            // For mocks the change is applied to the registry entry and written back through
            // DeviceMockManager to MockPath, the same place ExecMockSearch loads mocks from.
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                var wantDev = this.GetDevice(target);
                wantDev.Name = name;
                DeviceMockManager.SaveMock(wantDev, this.MockPath);
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterWriteCommand.TSendParameters sendParams
                    = new ConetRegisterWriteCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.Name,
                        RegisterData = new ConetRegisterDataObject() { Name = name },
                    };

                return this.ProcessConetRegisterWrite(target, sendParams);
            }

            // WD devices take the name through the IP-setting command. That command also carries
            // the current IPv4[0] settings, so the address is sent back unchanged.
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Wd))
            {
                WdIpSettingCommand command
                                = new WdIpSettingCommand(name, wdUserPassword, this.GetDevice(target).ConnectionInfo.IPv4[0]);
                // A null reply means no WD answer arrived within about 8 seconds on any adapter.
                var response = this.SendWdIpSetting(command);
                if (response == null)
                {
                    return ComProcResult.UnknownError;
                }
                else if (response.WdErrorCode == ConetEnums.WdError.NoError)
                {
                    return ComProcResult.Success;
                }
                else
                {
                    return ComProcResult.UnknownError;
                }
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのハードウェア情報を読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetHardwareInfo(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                = new ConetRegisterReadCommand.TSendParameters
                {
                    RegisterId = ConetEnums.RegisterId.HardwareInfo,
                };
                ConetRegisterDataObject readData;
                var ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    this.GetDevice(target).HardwareInfo = readData.HardwareInfo;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのレスポンスフィルタを読み取る機能.
        /// </summary>
        /// <param name="target">対象のデバイス</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetResponseFilter(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                = new ConetRegisterReadCommand.TSendParameters
                {
                    RegisterId = ConetEnums.RegisterId.ResponceFilter,
                };
                ConetRegisterDataObject readData;
                var ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    this.GetDevice(target).ResponseFilter = readData.ResponceFilter;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのレスポンスフィルタを書き込む機能.
        /// </summary>
        /// <param name="target">対象のデバイス</param>
        /// <param name="filter">レスポンスフィルタ</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult SetResponseFilter(DeviceId target, byte[] filter)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                var mockDev = this.GetDevice(target);
                mockDev.ResponseFilter = filter;
                DeviceMockManager.SaveMock(mockDev, this.MockPath);
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterWriteCommand.TSendParameters sendParams
                    = new ConetRegisterWriteCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.ResponceFilter,
                        RegisterData = new ConetRegisterDataObject() { ResponceFilter = filter },
                    };
                return this.ProcessConetRegisterWrite(target, sendParams);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのオペレーションステータスを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetOperationStatus(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                = new ConetRegisterReadCommand.TSendParameters
                {
                    RegisterId = ConetEnums.RegisterId.OperationStatus,
                };
                ConetRegisterDataObject readData;
                var ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    this.GetDevice(target).Status.Operation = readData.OperationStatus;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのオペレーションステータスを変更する機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <param name="operation">オペレーションステータス</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult SetOperationStatus(DeviceId target, ConetEnums.OperationTypes operation)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                var mockDev = this.GetDevice(target);
                mockDev.Status.Operation = operation;
                DeviceMockManager.SaveMock(mockDev, this.MockPath);
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterWriteCommand.TSendParameters sendParams
                    = new ConetRegisterWriteCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.OperationStatus,
                        RegisterData = new ConetRegisterDataObject() { OperationStatus = operation },
                    };
                return this.ProcessConetRegisterWrite(target, sendParams);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのエラーカウンタを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetErrorInfo(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                // ReadConetRegErrorInfo reads error entries in pages of eight and replaces
                // Status.Errors only when the whole list has arrived.
                Device targetDev = this.GetDevice(target);
                return this.ReadConetRegErrorInfo(targetDev);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのワーニングカウンタを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetWarningInfo(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                Device targetDev = this.GetDevice(target);
                return this.ReadConetRegWarningInfo(targetDev);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのプッシュログを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetPushInfo(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                Device targetDev = this.GetDevice(target);
                // New push events are appended to the device's existing Pushes list. Reading
                // resumes after the last kept event when that event is still valid for the current
                // power-on period.
                return this.ReadConetRegPushLog(targetDev, ConetEnums.RegisterId.PushInfo);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのタイム情報を読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetTimeInfo(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.TimeInfo,
                    };

                // ReadConetRegPushLog subtracts the RunTime read here from the current time to
                // find when the device last started.
                ConetRegisterDataObject readData;
                ComProcResult ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    Device targetDev = this.GetDevice(target);
                    targetDev.Status.RunTime = readData.TimeInfo.RunTime;
                    targetDev.Status.ClockTime = readData.TimeInfo.ClockTime;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスの時計を書き込む機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <param name="clockTime">設定する時刻</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult SetTimeInfo(DeviceId target, DateTime clockTime)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                var mockDev = this.GetDevice(target);
                mockDev.Status.ClockTime = clockTime;
                DeviceMockManager.SaveMock(mockDev, this.MockPath);
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                // The time register is written as a whole. RunTime goes out as 0, and the cached
                // device status is not changed until GetTimeInfo reads it back.
                ConetRegisterWriteCommand.TSendParameters sendParams
                    = new ConetRegisterWriteCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.TimeInfo,
                        RegisterData = new ConetRegisterDataObject()
                        {
                            TimeInfo = new ConetRegisterDataObject.TRegTimeInfo()
                            {
                                ClockTime = clockTime,
                                RunTime = 0x00,
                            },
                        },
                    };
                return this.ProcessConetRegisterWrite(target, sendParams);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのSNTP情報を読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetSntpInfo(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.Sntp,
                    };
                ConetRegisterDataObject readData;
                var ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    this.GetDevice(target).Sntp = readData.Sntp;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのSNTP情報を書き込む機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <param name="sntp">設定するSNTPの情報</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult SetSntpInfo(DeviceId target, Sntp sntp)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                var mockDev = this.GetDevice(target);
                mockDev.Sntp = sntp;
                DeviceMockManager.SaveMock(mockDev, this.MockPath);
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterWriteCommand.TSendParameters sendParams
                    = new ConetRegisterWriteCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.Sntp,
                        RegisterData = new ConetRegisterDataObject() { Sntp = sntp },
                    };
                return this.ProcessConetRegisterWrite(target, sendParams);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// ファイル転送仕様情報を読む機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetFileTransferInfo(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.FileTransferInfo,
                    };
                ConetRegisterDataObject readData;
                var ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    // FilePathEncoding decides how paths are encoded in every file command, and
                    // UploadFragmentSize is the chunk size UploadFile sends. Each file operation
                    // refreshes both through this method before it starts.
                    var targetDev = this.GetDevice(target);
                    targetDev.HardwareInfo.FilePathEncoding = readData.FileTransferInfo.CharacterCode;
                    targetDev.HardwareInfo.UploadFragmentSize = readData.FileTransferInfo.UploadFragmentSize;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// レジスター番号毎のセキュリティ要求設定を取得する.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetRegisterSecurityDefinitions(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.RegisterSecurityDefinitions,
                    };
                ConetRegisterDataObject readData;
                // This read carries no security fields because
                // CreateConetSecurityForRegisterCommand calls this method when the definitions are
                // missing. Going through the security builder would lead back here.
                var ret = this.ProcessConetRegisterRead(target, sendParams, out readData, true);
                if (ret == ComProcResult.Success)
                {
                    this.GetDevice(target).SecurityInfo.RegisterSecurityDefinitions = readData.RegisterSecurityDefinition.Definitions;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// ファイルパス毎のセキュリティ要求設定を取得する.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetFileSecurityDefinitionInfo(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                Device targetDev = this.GetDevice(target);
                // File commands cannot be given their security fields until this table is present.
                // ReadFileSecurityDefinitionInfo refreshes the file transfer info first so it can
                // decode the path bytes.
                return this.ReadFileSecurityDefinitionInfo(targetDev);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスの認証設定情報を読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetAuthSetting(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.AuthSetting,
                    };

                ConetRegisterDataObject readData;
                ComProcResult ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    this.GetDevice(target).SecurityInfo.AuthStatus = readData.AuthSetting.AuthenticationStatus;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスの認証設定情報を書き込む機能.<br/>
        /// 認証設定成功後のデバイスはAESの使用が可能になる.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <param name="password">設定するパスワード</param>
        public ComProcResult SetAuthSetting(DeviceId target, SecureString password)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                // An empty password turns authentication off on the device, and any other value
                // turns it on with that password. PassLen is the length cast to a byte, so a
                // 300-character password is sent with a length of 44.
                var sendParams = new ConetRegisterWriteCommand.TSendParameters
                {
                    RegisterId = ConetEnums.RegisterId.AuthSetting,
                    RegisterData = new ConetRegisterDataObject()
                    {
                        AuthSetting = new ConetRegisterDataObject.TRegAuthSetting()
                        {
                            AuthenticationStatus = password.Length == 0 ?
                                SecurityInfo.AuthenticationStatusInvalid : // 認証機能無効へ
                                SecurityInfo.AuthenticationStatusNormal,   // 認証機能を有効にする
                            Password = password,
                            PassLen = (byte)password.Length,
                        },
                    },
                };
                var ret = this.ProcessConetRegisterWrite(target, sendParams);
                if (ret == ComProcResult.Success)
                {
                    // The new password is cached, so later authenticated commands use it without
                    // calling ConetPasswordInputFunction.
                    this.GetDevice(target).SecurityInfo.TempStorageForPassword = password;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// Aesセッションキーを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetAesSessionKey(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                // This read goes out without security, because encryption depends on the key it
                // fetches. The device receives this instance's RSA public key and returns the AES
                // key encrypted with it.
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.AesSessionKey,
                        PublicKey = RsaPublicKeyConverter.ToPkcs1DerFormat(this.rsaKeys.Item1),
                    };

                ConetRegisterDataObject readData;
                ComProcResult ret = this.ProcessConetRegisterRead(target, sendParams, out readData, true);
                if (ret == ComProcResult.Success)
                {
                    Device wantDev = this.GetDevice(target);
                    // If the decrypt helper returns null, the method ends with OthersError and
                    // leaves any earlier cached session key in place.
                    byte[] aesKey = RsaEncryptHelper.DecryptToBytes(readData.AesSessionKey, this.rsaKeys.Item2, false);
                    if (aesKey == null)
                    {
                        return ComProcResult.OthersError;
                    }

                    // The cached key is reused for every encrypted command until an unexpected
                    // security result clears it in EvaluateSecurityResult.
                    wantDev.SecurityInfo.TempStorageForAesKey = aesKey;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスの接続情報を読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetMainIpv4(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            // The cloud test reads the registered device before the Conet test, so the target must
            // be registered even when it is an ordinary Conet device. Cloud-connected devices are
            // read through the Web API file exchange, not over UDP.
            if (this.GetDevice(target).ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.Cloud))
            {
                return this.ReadCloudDeviceInfo(target, ConetEnums.RegisterId.IPv4_Main);
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.IPv4_Main,
                    };
                ConetRegisterDataObject readData;
                ComProcResult ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    // The register contents replace the whole first IPv4 entry, not only the
                    // address.
                    this.GetDevice(target).ConnectionInfo.IPv4[0] = readData.IPv4Main;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのメインIPアドレスを書き込む機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <param name="eo">接続情報</param>
        /// <param name="wdUserName">（取扱説明書を参照）</param>
        /// <param name="wdUserPassword">（取扱説明書を参照）</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult SetMainIpv4(DeviceId target, EthernetOptions eo, string wdUserName = "WdUserName", string wdUserPassword = "WdUserPassword")
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                var mockDev = this.GetDevice(target);

                mockDev.ConnectionInfo.IPv4[0] = eo;
                // For mocks, an empty wdUserPassword makes wdUserName the mock's new name,
                // including the default value. Otherwise only the IPv4 entry changes.
                if (wdUserPassword == string.Empty)
                {
                    mockDev.Name = wdUserName;
                }

                DeviceMockManager.SaveMock(mockDev, this.MockPath);
                return ComProcResult.Success;
            }

            if (this.GetDevice(target).ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.Cloud))
            {
                // Cloud writes go through WriteCloudDeviceIpv4Main. That method checks only the
                // result code in the response file and leaves the registered device unchanged.
                return this.WriteCloudDeviceInfo(target, eo, ConetEnums.RegisterId.IPv4_Main);
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterWriteCommand.TSendParameters sendParams
                    = new ConetRegisterWriteCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.IPv4_Main,
                        RegisterData = new ConetRegisterDataObject() { IPv4Main = eo },
                    };

                return this.ProcessConetRegisterWrite(target, sendParams);
            }

            // WD replies carry their own error codes. A mode error becomes OperationLimiting, a
            // user-password error becomes InvalidPassword and anything else becomes UnknownError.
            // No reply becomes CommunicationError here, while SetUnitName reports UnknownError for
            // the same case.
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Wd))
            {
                WdIpSettingCommand command
                                = new WdIpSettingCommand(wdUserName, wdUserPassword, eo);
                var response = this.SendWdIpSetting(command);
                if (response == null)
                {
                    return ComProcResult.CommunicationError;
                }
                else if (response.WdErrorCode == ConetEnums.WdError.NoError)
                {
                    return ComProcResult.Success;
                }
                else
                {
                    if (response.WdErrorCode == ConetEnums.WdError.Mode)
                    {
                        return ComProcResult.OperationLimiting;
                    }
                    else if (response.WdErrorCode == ConetEnums.WdError.UserPassword)
                    {
                        return ComProcResult.InvalidPassword;
                    }
                    else
                    {
                        return ComProcResult.UnknownError;
                    }
                }
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのメインIPv6アドレスを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetMainIpv6(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.IPv6_Main,
                    };
                ConetRegisterDataObject readData;
                var ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    // Only the first IPv6 entry is replaced by the register contents.
                    this.GetDevice(target).ConnectionInfo.IPv6[0] = readData.IPv6Main;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのメインIPv6アドレスを書き込む機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <param name="eo">接続情報</param>
        public ComProcResult SetMainIpv6(DeviceId target, EthernetOptions eo)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                var mockDev = this.GetDevice(target);
                mockDev.ConnectionInfo.IPv6[0] = eo;
                DeviceMockManager.SaveMock(mockDev, this.MockPath);
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterWriteCommand.TSendParameters sendParams
                    = new ConetRegisterWriteCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.IPv6_Main,
                        RegisterData = new ConetRegisterDataObject() { IPv6Main = eo },
                    };
                return this.ProcessConetRegisterWrite(target, sendParams);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのシリアル通信設定を読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetSerialCom(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.Serial,
                    };
                ConetRegisterDataObject readData;
                var ret = this.ProcessConetRegisterRead(target, sendParams, out readData);
                if (ret == ComProcResult.Success)
                {
                    this.GetDevice(target).ConnectionInfo.SerialOptions = readData.Serial;
                }

                return ret;
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのシリアル通信設定を書き込む機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <param name="so">シリアル通信設定情報</param>
        public ComProcResult SetSerialCom(DeviceId target, SerialOptions so)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                var mockDev = this.GetDevice(target);
                mockDev.ConnectionInfo.SerialOptions = so;
                DeviceMockManager.SaveMock(mockDev, this.MockPath);
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                ConetRegisterWriteCommand.TSendParameters sendParams
                    = new ConetRegisterWriteCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.Serial,
                        RegisterData = new ConetRegisterDataObject() { Serial = so },
                    };
                return this.ProcessConetRegisterWrite(target, sendParams);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// デバイスのイベントログを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetEventLog(DeviceId target)
        {
            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Mock))
            {
                // do nothing
                // モックの情報は検出時に反映される
                return ComProcResult.Success;
            }

            if (target.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                Device targetDev = this.GetDevice(target);
                return this.ReadConetRegPushLog(targetDev, ConetEnums.RegisterId.EventLog);
            }

            ConetLog.Print(LogLevels.Error, LogTypes.Others, $"{MethodBase.GetCurrentMethod().Name} method can not be used for DeviceId.Type = {target.Type}.");
            return ComProcResult.NotSupported;
        }

        /// <summary>
        /// ファイル転送ファンクションを使用して、ディレクトリを作成する機能.
        /// </summary>
        /// <param name="devId">操作の対象デバイスのID</param>
        /// <param name="path">ディレクトリの作成先のパス</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult CreateDirectory(DeviceId devId, string path)
        {
            // File operations need a registered device with the Conet flag. Anything else gets
            // NotSupported without any traffic.
            var dev = this.GetDevice(devId);
            if ((dev == null) ||
                !dev.DeviceId.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                // 利用可能な情報が何も無いことを返却
                return ComProcResult.NotSupported;
            }

            // Refreshed on every call, so the path encoding used below matches the device's
            // current setting.
            ComProcResult ret = this.GetFileTransferInfo(devId);
            if (ret != ComProcResult.Success)
            {
                return ret;
            }

            Encoding pathEncoding = ConetCommandConverter.GetEncoding(dev.HardwareInfo.FilePathEncoding);

            // A directory is created by uploading an empty entry with the Directory attribute at
            // offset 0 with no data.
            ConetFileUploadCommand.TSendParameters param
                = new ConetFileUploadCommand.TSendParameters
                {
                    UploadType = ConetEnums.FileUploadTypes.FileSystem,
                    FragmentOffset = 0,
                    FileAttribute = ConetEnums.ConetFileAttribute.Directory,
                    FileSize = 0,
                    LastWriteTime = default,
                };
            param.SetFilePath(path, pathEncoding);

            // Built as a closure so EvaluateSecurityResult can resend the same request after a
            // password mismatch. Each call rebuilds the digest and a new IV, so it picks up a
            // fresh challenge code.
            Func<Tuple<ComProcResult, ConetCommandBase>> fp_SendCommandRetryFunction = () =>
            {
                ConetSecurityArea.TSendParameters securityParams = default;
                AESParameters aesParam = null;
                ComProcResult securityRet = this.CreateConetSecurityForFileCommand(dev, path, ConetEnums.ConetCommandCode.FileUpload, ref securityParams, ref aesParam);
                if (securityRet != ComProcResult.Success)
                {
                    return Tuple.Create<ComProcResult, ConetCommandBase>(securityRet, null);
                }

                var command = new ConetFileUploadCommand(dev.DeviceId, this.localMachine.DeviceId, param, securityParams, aesParam);
                // With a retry count of 0, a single 5-second wait with no reply returns
                // CommunicationError.
                return this.SendConetCommandSync(command, 0, SyncCommandTimeout);
            };

            Tuple<ComProcResult, ConetCommandBase> cmdRet = fp_SendCommandRetryFunction();
            if (cmdRet.Item1 != ComProcResult.Success)
            {
                return cmdRet.Item1;
            }

            ConetCommandBase cmdRetCmd = cmdRet.Item2;
            // May replace cmdRetCmd with the reply to the resent command, which is why the result
            // below is read from cmdRetCmd rather than from the first response.
            ComProcResult comPr = this.EvaluateSecurityResult(dev, ref cmdRetCmd, fp_SendCommandRetryFunction);
            if (comPr != ComProcResult.Success)
            {
                return comPr;
            }

            // Abort becomes OperationLimiting and a bad path becomes InvalidOperation. Every other
            // file result code becomes OthersError.
            if (((ConetFileUploadCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.Success)
            {
                return ComProcResult.Success;
            }
            else if (((ConetFileUploadCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.Abort)
            {
                return ComProcResult.OperationLimiting;
            }
            else if (((ConetFileUploadCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.FilePath)
            {
                return ComProcResult.InvalidOperation;
            }

            return ComProcResult.OthersError;
        }

        /// <summary>
        /// ファイル転送ファンクションまたはファームウェアアップデートを使用して、ファイルをアップロードする機能.
        /// </summary>
        /// <param name="devId">操作の対象デバイスのID</param>
        /// <param name="file">アップロードするファイル</param>
        /// <param name="isFirmware">ファームウェアファイルかどうか</param>
        /// <param name="callback">プログレスバーを表示する更新関数</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult UploadFile(DeviceId devId, ConetFileInfo file, bool isFirmware, CommandProgressCallback callback)
        {
            Device dev = this.GetDevice(devId);
            // Counts checksum rejections in a row for the current fragment. An accepted fragment
            // resets it to 0.
            int checkSumErrorCount = 0;

            if ((dev == null) ||
                !dev.DeviceId.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                // 利用可能な情報が何も無いことを返却
                return ComProcResult.NotSupported;
            }

            ComProcResult ret = this.GetFileTransferInfo(devId);
            if (ret != ComProcResult.Success)
            {
                return ret;
            }

            Encoding pathEncoding = ConetCommandConverter.GetEncoding(dev.HardwareInfo.FilePathEncoding);
            // Fragment length in bytes as reported by the device. Each pass of the loop sends at
            // most this many bytes.
            ushort unitSize = dev.HardwareInfo.UploadFragmentSize;

            // Offset of the next fragment. Example: a 12000-byte file with a fragment size of 5000
            // goes out at offsets 0, 5000 and 10000, the last carrying 2000 bytes; currentPos then
            // becomes 15000, which is at least 12000, so the upload succeeds. A zero-length file
            // sends one empty fragment and then succeeds.
            uint currentPos = 0;
            while (true)
            {
                ConetFileUploadCommand.TSendParameters param
                    = new ConetFileUploadCommand.TSendParameters
                    {
                        UploadType = isFirmware ? ConetEnums.FileUploadTypes.Firmware : ConetEnums.FileUploadTypes.FileSystem,
                        FragmentOffset = currentPos,
                        FileAttribute = isFirmware ? ConetEnums.ConetFileAttribute.Normal : file.Attribute,
                        FileSize = file.Length,
                        LastWriteTime = file.LastWriteTime,
                    };
                // Firmware is sent with an empty path and the Normal attribute, whatever the
                // file's own attribute and name are.
                string targetPath = isFirmware ? string.Empty : file.FullName;
                param.SetFilePath(targetPath, pathEncoding);

                byte[] data;
                // The slice is cut from Data, while the end test below uses file.Length, so both
                // must describe the same content.
                if (file.Data.Length - currentPos > unitSize)
                {
                    data = ByteHelper.GetSubArray(file.Data, currentPos, unitSize);
                }
                else
                {
                    data = ByteHelper.GetSubArray(file.Data, currentPos, file.Data.Length - currentPos);
                }

                // The checksum is the 16-bit two's complement of the byte sum. Example: the bytes
                // 0x10, 0x20 and 0xF0 sum to 0x120, which is 288; ~288 + 1 is -288, sent as
                // 0xFEE0, so the bytes plus the checksum add up to 0 modulo 65536.
                short checkSumVal = (short)(data.Sum(x => x));
                checkSumVal = (short)(~checkSumVal + 1);

                param.DataSize = (ushort)data.Length;
                param.DataSum = checkSumVal;
                param.Data = data;

                // Created again for each fragment, so a resend inside EvaluateSecurityResult
                // repeats this fragment with fresh security fields.
                Func<Tuple<ComProcResult, ConetCommandBase>> fp_SendCommandRetryFunction = () =>
                {
                    ConetSecurityArea.TSendParameters securityParams = default;
                    AESParameters aesParam = null;
                    ComProcResult securityRet = this.CreateConetSecurityForFileCommand(dev, file.FullName, ConetEnums.ConetCommandCode.FileUpload, ref securityParams, ref aesParam);
                    if (securityRet != ComProcResult.Success)
                    {
                        return Tuple.Create<ComProcResult, ConetCommandBase>(securityRet, null);
                    }

                    var command = new ConetFileUploadCommand(dev.DeviceId, this.localMachine.DeviceId, param, securityParams, aesParam);
                    // Allows up to three resends after a timeout, so one fragment can take four
                    // 5-second waits, about 20 seconds, before CommunicationError.
                    return this.SendConetCommandSync(command, 3, SyncCommandTimeout);
                };

                Tuple<ComProcResult, ConetCommandBase> cmdRet = fp_SendCommandRetryFunction();
                if (cmdRet.Item1 != ComProcResult.Success)
                {
                    return cmdRet.Item1;
                }

                ConetCommandBase cmdRetCmd = cmdRet.Item2;
                ComProcResult comPr = this.EvaluateSecurityResult(dev, ref cmdRetCmd, fp_SendCommandRetryFunction);
                if (comPr != ComProcResult.Success)
                {
                    return comPr;
                }

                if (((ConetFileUploadCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.Success)
                {
                    checkSumErrorCount = 0;

                    // Advances by the full fragment size even after the last, shorter fragment,
                    // which is why the end test uses >= rather than ==.
                    currentPos += unitSize;
                    if (currentPos >= file.Length)
                    {
                        return ComProcResult.Success;
                    }

                    // Progress is reported after each accepted fragment except the last. The final
                    // success returns without a callback.
                    if (callback != null)
                    {
                        callback(currentPos, file.Length);
                    }
                }
                else if (((ConetFileUploadCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.CheckSum)
                {
                    // A checksum rejection resends the same fragment. The first three rejections
                    // go back round the loop, and the fourth returns CommunicationError.
                    if (checkSumErrorCount++ < 3)
                    {
                        continue;
                    }

                    return ComProcResult.CommunicationError;
                }
                else if (((ConetFileUploadCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.FilePath)
                {
                    return ComProcResult.InvalidOperation;
                }
                else
                {
                    return ComProcResult.OthersError;
                }
            }
        }

        /// <summary>
        /// FileTransfer Function、またはファームウェアアップデートを使用して、ファイルをアップロードする機能.
        /// </summary>
        /// <param name="devId">操作の対象デバイスのID</param>
        /// <param name="file">アップロードするコギトファイル</param>
        /// <param name="isFirmware">ファームウェアファイルかどうか</param>
        /// <param name="progressCallback">プログレスバーを表示する更新関数</param>
        /// <param name="completedCallback">アップロード完了時のコールバック関数</param>
        public void UploadFileAsync(DeviceId devId, ConetFileInfo file, bool isFirmware, CommandProgressCallback progressCallback, UploadCompletedCallback completedCallback)
        {
            // Runs UploadFile on a thread-pool task and calls completedCallback on that thread, so
            // both callbacks arrive off the UI thread and must be marshalled before they touch
            // controls. If UploadFile throws, completedCallback is not called.
            Task.Factory.StartNew(() =>
            {
                var result = this.UploadFile(devId, file, isFirmware, progressCallback);
                completedCallback(result);
            });
        }

        /// <summary>
        /// FileTransfer Functionを使用して、ファイル一覧を取得する機能.
        /// </summary>
        /// <param name="devId">操作の対象デバイスのID</param>
        /// <param name="path">ファイル一覧を取得するディレクトリパス</param>
        /// <param name="fileList">ファイル一覧が返却されるリスト</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult GetFileList(DeviceId devId, string path, out List<ConetFileInfo> fileList)
        {
            // The list is created at once, so callers get an empty list rather than null when the
            // call fails. Entries from pages read before an error stay in it.
            fileList = new List<ConetFileInfo>();
            Device dev = this.GetDevice(devId);
            if ((dev == null) ||
                !dev.DeviceId.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                // 利用可能な情報が何も無いことを返却
                return ComProcResult.NotSupported;
            }

            ComProcResult ret = this.GetFileTransferInfo(devId);
            if (ret != ComProcResult.Success)
            {
                return ret;
            }

            Encoding pathEncoding = ConetCommandConverter.GetEncoding(dev.HardwareInfo.FilePathEncoding);

            // Index of the next entry to request. Example: a directory of 100 entries takes three
            // requests. Index 0 returns 64, index 64 returns 36, and index 100 returns 0, which
            // ends the loop with Success.
            ushort currentIndex = 0;
            while (true)
            {
                ConetFileGetListCommand.TSendParameters param
                    = new ConetFileGetListCommand.TSendParameters
                    {
                        ListIndex = currentIndex,
                        CountToRead = 64,
                    };
                param.SetFilePath(path, pathEncoding);

                Func<Tuple<ComProcResult, ConetCommandBase>> fp_SendCommandRetryFunction = () =>
                {
                    ConetSecurityArea.TSendParameters securityParams = default;
                    AESParameters aesParam = null;
                    ComProcResult securityRet = this.CreateConetSecurityForFileCommand(dev, path, ConetEnums.ConetCommandCode.FileGetList, ref securityParams, ref aesParam);
                    if (securityRet != ComProcResult.Success)
                    {
                        return Tuple.Create<ComProcResult, ConetCommandBase>(securityRet, null);
                    }

                    var command = new ConetFileGetListCommand(dev.DeviceId, this.localMachine.DeviceId, param, securityParams, aesParam);
                    // Each page may be resent three times after a timeout, and a resend repeats
                    // the same index.
                    return this.SendConetCommandSync(command, 3, SyncCommandTimeout);
                };

                Tuple<ComProcResult, ConetCommandBase> cmdRet = fp_SendCommandRetryFunction();
                if (cmdRet.Item1 != ComProcResult.Success)
                {
                    return cmdRet.Item1;
                }

                ConetCommandBase cmdRetCmd = cmdRet.Item2;
                ComProcResult comPr = this.EvaluateSecurityResult(dev, ref cmdRetCmd, fp_SendCommandRetryFunction);
                if (comPr != ComProcResult.Success)
                {
                    return comPr;
                }

                if (((ConetFileGetListCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.Success)
                {
                    // An empty page is the only normal end of the listing, so every listing costs
                    // one request after the last page that has entries.
                    if (((ConetFileGetListCommand)cmdRetCmd).RecvParameters.Count == 0)
                    {
                        return ComProcResult.Success;
                    }

                    List<ConetFileInfo> tempFileList = new List<ConetFileInfo>();
                    ((ConetFileGetListCommand)cmdRetCmd).RecvParameters.FileInfomations.ForEach(x =>
                    {
                        var file = new ConetFileInfo();
                        file.Attribute = x.FileAttribute;
                        file.Length = x.FileSize;
                        file.LastWriteTime = x.LastWriteTime;
                        // Names arrive as raw bytes in the device's path encoding. Each one is
                        // decoded and joined onto the requested directory to give a full path.
                        string strPath = ConvertHelper.ToString(x.FileNameBytes, pathEncoding);
                        file.FullName = Path.Combine(path, strPath);
                        tempFileList.Add(file);
                    });

                    fileList.AddRange(tempFileList);
                }
                else if (((ConetFileGetListCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.Abort)
                {
                    return ComProcResult.OperationLimiting;
                }
                else if (((ConetFileGetListCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.FilePath)
                {
                    return ComProcResult.InvalidOperation;
                }
                else
                {
                    return ComProcResult.OthersError;
                }

                // Advances by the number of entries returned, so a page shorter than 64 entries
                // skips nothing.
                currentIndex += ((ConetFileGetListCommand)cmdRetCmd).RecvParameters.Count;
            }
        }

        /// <summary>
        /// FileTransfer Functionを使用して、ファイルをダウンロードする機能.
        /// </summary>
        /// <param name="devId">操作の対象デバイスのID</param>
        /// <param name="path">ファイルのパス</param>
        /// <param name="callback">プログレスバーを表示する更新関数</param>
        /// <returns>ダウンロードしたファイルオブジェクト</returns>
        public Tuple<ComProcResult, ConetFileInfo> DownloadFile(DeviceId devId, string path, CommandProgressCallback callback)
        {
            ConetFileInfo file = new ConetFileInfo();
            int checkSumErrorCount = 0;
            Device dev = this.GetDevice(devId);
            if ((dev == null) ||
                !dev.DeviceId.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                // 利用可能な情報が何も無いことを返却
                return new Tuple<ComProcResult, ConetFileInfo>(ComProcResult.NotSupported, null);
            }

            ComProcResult ret = this.GetFileTransferInfo(devId);
            if (ret != ComProcResult.Success)
            {
                return new Tuple<ComProcResult, ConetFileInfo>(ret, null);
            }

            Encoding pathEncoding = ConetCommandConverter.GetEncoding(dev.HardwareInfo.FilePathEncoding);

            uint currentPos = 0;
            // Collects the fragments in order. The byte array is produced only once the last byte
            // has arrived.
            var fileData = new MemoryStream();
            while (true)
            {
                // Requests up to 5120 bytes at a time. Example: a 12000-byte file arrives as 5120,
                // 5120 and 1760 bytes; after the third, currentPos equals 12000 and the file is
                // returned.
                ConetFileDownloadCommand.TSendParameters param
                    = new ConetFileDownloadCommand.TSendParameters
                    {
                        FragmentOffset = currentPos,
                        FragmentSize = 5120,
                    };
                param.SetFilePath(path, pathEncoding);

                Func<Tuple<ComProcResult, ConetCommandBase>> fp_SendCommandRetryFunction = () =>
                {
                    ConetSecurityArea.TSendParameters securityParams = default;
                    AESParameters aesParam = null;
                    ComProcResult securityRet = this.CreateConetSecurityForFileCommand(dev, path, ConetEnums.ConetCommandCode.FileDownload, ref securityParams, ref aesParam);
                    if (securityRet != ComProcResult.Success)
                    {
                        return Tuple.Create<ComProcResult, ConetCommandBase>(securityRet, null);
                    }

                    var command = new ConetFileDownloadCommand(devId, this.localMachine.DeviceId, param, securityParams, aesParam);
                    return this.SendConetCommandSync(command, 3, SyncCommandTimeout);
                };

                Tuple<ComProcResult, ConetCommandBase> cmdRet = fp_SendCommandRetryFunction();
                if (cmdRet.Item1 != ComProcResult.Success)
                {
                    return new Tuple<ComProcResult, ConetFileInfo>(cmdRet.Item1, null);
                }

                ConetCommandBase cmdRetCmd = cmdRet.Item2;
                ComProcResult comPr = this.EvaluateSecurityResult(dev, ref cmdRetCmd, fp_SendCommandRetryFunction);
                if (comPr != ComProcResult.Success)
                {
                    return new Tuple<ComProcResult, ConetFileInfo>(comPr, null);
                }

                ConetFileDownloadCommand.TRecvParameters recvParam = ((ConetFileDownloadCommand)cmdRetCmd).RecvParameters;
                if (recvParam.ResultStatus == ConetEnums.ConetFileErrorCode.Success)
                {
                    checkSumErrorCount = 0;
                    // A file size of zero or an empty fragment counts as failure, so an empty file
                    // cannot be downloaded through this method.
                    if (recvParam.FileSize == 0 || recvParam.Data.Length == 0)
                    {
                        return new Tuple<ComProcResult, ConetFileInfo>(ComProcResult.OthersError, null);
                    }

                    // Attribute, time and size are taken from the first fragment. A later fragment
                    // that reports a different size ends the download with OthersError.
                    if (currentPos == 0)
                    {
                        file.Attribute = recvParam.FileAttribute;
                        file.LastWriteTime = recvParam.LastWriteTime;
                        file.Length = recvParam.FileSize;
                    }
                    else if (recvParam.FileSize != file.Length)
                    {
                        return new Tuple<ComProcResult, ConetFileInfo>(ComProcResult.OthersError, null);
                    }

                    // A fragment longer than the bytes still expected is rejected before it is
                    // written to the stream.
                    if (recvParam.Data.Length > file.Length - currentPos)
                    {
                        return new Tuple<ComProcResult, ConetFileInfo>(ComProcResult.OthersError, null);
                    }

                    fileData.Write(recvParam.Data, 0, recvParam.Data.Length);
                    currentPos += (uint)recvParam.Data.Length;

                    if (recvParam.FileSize == currentPos)
                    {
                        file.Data = fileData.ToArray();
                        return new Tuple<ComProcResult, ConetFileInfo>(ComProcResult.Success, file);
                    }
                    else if (recvParam.FileSize < currentPos)
                    {
                        return new Tuple<ComProcResult, ConetFileInfo>(ComProcResult.OthersError, null);
                    }

                    // Progress is reported only for fragments that leave the file incomplete.
                    if (callback != null)
                    {
                        callback(currentPos, recvParam.FileSize);
                    }
                }
                else if (recvParam.ResultStatus == ConetEnums.ConetFileErrorCode.CheckSum)
                {
                    // Uses the same checksum rule as UploadFile: three resends of the same offset,
                    // then CommunicationError on the fourth rejection.
                    if (checkSumErrorCount++ < 3)
                    {
                        continue;
                    }

                    return new Tuple<ComProcResult, ConetFileInfo>(ComProcResult.CommunicationError, null);
                }
                else if (recvParam.ResultStatus == ConetEnums.ConetFileErrorCode.FilePath)
                {
                    return new Tuple<ComProcResult, ConetFileInfo>(ComProcResult.InvalidOperation, null);
                }
                else
                {
                    return new Tuple<ComProcResult, ConetFileInfo>(ComProcResult.OthersError, null);
                }
            }
        }

        /// <summary>
        /// FileTransfer Functionを使用して、ファイルをダウンロードするをする機能.
        /// </summary>
        /// <param name="devId">操作の対象デバイスのID</param>
        /// <param name="path">ファイルのパス</param>
        /// <param name="progressCallback">プログレスバーを表示する更新関数</param>
        /// <param name="completedCallback">ダウンロード完了時のコールバック関数</param>
        public void DownloadFileAsync(DeviceId devId, string path, CommandProgressCallback progressCallback, DownloadCompletedCallback completedCallback)
        {
            // Runs DownloadFile on a thread-pool task, and completedCallback runs on that thread.
            // The file info passed to it is null on every failure.
            Task.Factory.StartNew(() =>
            {
                var result = this.DownloadFile(devId, path, progressCallback);
                completedCallback(result.Item1, result.Item2);
            });
        }

        /// <summary>
        /// FileTransfer Functionを使用して、ファイルまたはディレクトリを削除する機能.
        /// </summary>
        /// <param name="devId">操作の対象デバイスのID</param>
        /// <param name="path">ファイルまたは削除先のディレクトリパス</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        public ComProcResult DeleteFile(DeviceId devId, string path)
        {
            Device dev = this.GetDevice(devId);
            if ((dev == null) ||
                !dev.DeviceId.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
            {
                // 利用可能な情報が何も無いことを返却
                return ComProcResult.NotSupported;
            }

            ComProcResult ret = this.GetFileTransferInfo(devId);
            if (ret != ComProcResult.Success)
            {
                return ret;
            }

            Encoding pathEncoding = ConetCommandConverter.GetEncoding(dev.HardwareInfo.FilePathEncoding);

            // The path is encoded into the parameters once, before the closure, so any resend
            // reuses the same bytes.
            ConetFileDeleteCommand.TSendParameters param
                = new ConetFileDeleteCommand.TSendParameters(path, pathEncoding);

            Func<Tuple<ComProcResult, ConetCommandBase>> fp_SendCommandRetryFunction = () =>
            {
                ConetSecurityArea.TSendParameters securityParams = default;
                AESParameters aesParam = null;
                ComProcResult securityRet = this.CreateConetSecurityForFileCommand(dev, path, ConetEnums.ConetCommandCode.FileDelete, ref securityParams, ref aesParam);
                if (securityRet != ComProcResult.Success)
                {
                    return Tuple.Create<ComProcResult, ConetCommandBase>(securityRet, null);
                }

                var command = new ConetFileDeleteCommand(dev.DeviceId, this.localMachine.DeviceId, param, securityParams, aesParam);
                // No resend after a timeout; one 5-second wait with no reply returns
                // CommunicationError.
                return this.SendConetCommandSync(command, 0, SyncCommandTimeout);
            };

            Tuple<ComProcResult, ConetCommandBase> cmdRet = fp_SendCommandRetryFunction();
            if (cmdRet.Item1 != ComProcResult.Success)
            {
                return cmdRet.Item1;
            }

            ConetCommandBase cmdRetCmd = cmdRet.Item2;
            ComProcResult comPr = this.EvaluateSecurityResult(dev, ref cmdRetCmd, fp_SendCommandRetryFunction);
            if (comPr != ComProcResult.Success)
            {
                return comPr;
            }

            // Only Success and a bad path are told apart. Every other file result code becomes
            // OthersError.
            if (((ConetFileDeleteCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.Success)
            {
                return ComProcResult.Success;
            }
            else if (((ConetFileDeleteCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.ConetFileErrorCode.FilePath)
            {
                return ComProcResult.InvalidOperation;
            }

            return ComProcResult.OthersError;
        }

        /// <summary>
        /// RemoteSessionManager経由でリモートセッションを開始.
        /// </summary>
        /// <param name="dev">対象のデバイス</param>
        /// <returns>true:成功 false:失敗</returns>
        public bool ConnectRemoteSession(Device dev)
        {
            // One session is kept per device key. A device that already has one returns true
            // without starting another process.
            if (this.remoteSessions.ContainsKey(dev.DeviceId.Key))
            {
                return true;
            }

            // Start-up leaves the new session in connectingRemoteSession, and it is stored under
            // this device only when start-up reports true.
            bool ret = this.AxedaConnect();
            if (ret)
            {
                this.remoteSessions.Add(dev.DeviceId.Key, this.connectingRemoteSession);
            }

            return ret;
        }

        /// <summary>
        /// RemoteSessionManager経由でリモートセッションを終了
        /// </summary>
        /// <param name="dev">対象のデバイス</param>
        public void DisconnectRemoteSession(Device dev)
        {
            if (!this.remoteSessions.ContainsKey(dev.DeviceId.Key))
            {
                return;
            }

            // Disconnecting and removing together means a later ConnectRemoteSession for this
            // device starts a new process.
            this.remoteSessions[dev.DeviceId.Key].Disconnect();
            this.remoteSessions.Remove(dev.DeviceId.Key);
        }

        /// <summary>
        /// 全てRemoteSessionManager経由でオーダーした全てのリモートセッションを終了
        /// </summary>
        public void ClearRemoteSession()
        {
            // Each stored session is disconnected and its entry removed, so a later
            // ConnectRemoteSession starts a new process.
            foreach (var session in this.remoteSessions.Values)
            {
                session.Disconnect();
            }

            this.remoteSessions.Clear();
        }

        /// <summary>
        /// WD-IPセッティングコマンドを送信し、
        /// WD-IPセッティングステータスレスポンスを返却する関数
        /// </summary>
        /// <param name="command">WD-IPセッティングコマンド</param>
        /// <returns>WD-IPセッティングステータスレスポンス</returns>
        private WdIpSettingCommand SendWdIpSetting(WdIpSettingCommand command)
        {
            // Old IP-setting replies are cleared on every adapter before the command goes out on
            // all of them, so a reply found afterwards answers this send.
            foreach (ConetComm theConetComm in this.conetComms)
            {
                theConetComm.ClearRecvQueue(ConetEnums.WdCommandCode.IPSettingCode);
                theConetComm.EnqueueSendCommand(command);
            }

            // Polls every adapter until one holds a reply or 8 seconds pass. The first reply found
            // is returned, and any others stay queued.
            var stopWatchTimeoutLoop = new Stopwatch();
            stopWatchTimeoutLoop.Start();
            TimeSpan checkTimeout;
            do
            {
                foreach (ConetComm theConetComm in this.conetComms)
                {
                    while (theConetComm.GetRecvQueueCount(ConetEnums.WdCommandCode.IPSettingCode) > 0)
                    {
                        return (WdIpSettingCommand)theConetComm.DequeueRecvQueue(ConetEnums.WdCommandCode.IPSettingCode);
                    }
                }

                // 8秒間受信があったかを確認して、なければこのデバイスを処理から外し
                // 他のデバイスの処理を行う
                checkTimeout = stopWatchTimeoutLoop.Elapsed;
            }
            while (checkTimeout.Seconds < 8);

            // Callers treat null as no reply: SetUnitName maps it to UnknownError and SetMainIpv4
            // to CommunicationError.
            return null;
        }

        /// <summary>
        /// デバイスのエラーカウンタを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        private ComProcResult ReadConetRegErrorInfo(Device target)
        {
            // エラー情報の読み取り開始要素番号 ＋ 1で実際の要素番号になる
            ushort startIndex = 0;
            // Collects every entry read so far. Status.Errors is replaced only when the full list
            // has arrived.
            var theDeviceError = new List<DeviceError>();

            // Reads pages of eight from startIndex. Example: with 11 errors on the device, index 0
            // returns 8, index 8 returns 3, and 11 then matches the reported total, so the loop
            // stops. With exactly 16, the second page brings the collected count to 16 and also
            // ends it.
            while (true)
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.ErrorInfo,
                        Index = startIndex,
                        CountToRead = 8,
                    };
                ConetRegisterDataObject readData;
                ComProcResult ret = this.ProcessConetRegisterRead(target.DeviceId, sendParams, out readData);
                if (ret != ComProcResult.Success)
                {
                    return ret;
                }

                theDeviceError.AddRange(readData.ErrorInfo.Errors);

                // 要素数が0になるまで呼ばれ続ける
                // 8の倍数でデータが存在していた場合、要素数が返ってこなくなるため9個目のエラーの数がゼロになるまで送信を行い続ける
                // または、異常回答をもらった時点で終了（読み取った件数と合計件数が同等なら読み取りを終了する）
                if ((readData.ErrorInfo.Errors.Count == 0) || (readData.ErrorInfo.Count == theDeviceError.Count))
                {
                    // The list is replaced as a whole, so readers see either the old list or the
                    // complete new one.
                    target.Status.Errors = theDeviceError;
                    return ComProcResult.Success;
                }
                else if (readData.ErrorInfo.Count < theDeviceError.Count)
                {
                    // A reported total smaller than the number collected counts as failure, and
                    // the collected entries are dropped.
                    return ComProcResult.OthersError;
                }

                // Moves past the entries just received, so the next page starts where this one
                // ended.
                startIndex += (ushort)readData.ErrorInfo.Errors.Count;
            }
        }

        /// <summary>
        /// デバイスのワーニングカウンタを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        private ComProcResult ReadConetRegWarningInfo(Device target)
        {
            // ワーニング情報の読み取り開始要素番号 ＋ 1で実際の要素番号になる
            ushort startIndex = 0;
            // Uses the same paging and stop rules as ReadConetRegErrorInfo, but the result goes to
            // Status.Warnings.
            var theDeviceError = new List<DeviceError>();

            while (true)
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.WarningInfo,
                        Index = startIndex,
                        CountToRead = 8,
                    };
                ConetRegisterDataObject readData;
                ComProcResult ret = this.ProcessConetRegisterRead(target.DeviceId, sendParams, out readData);
                if (ret != ComProcResult.Success)
                {
                    return ret;
                }

                if (readData == null)
                {
                    return ComProcResult.OthersError;
                }

                theDeviceError.AddRange(readData.WarningInfo.Warnings);

                // 要素数が0になるまで呼ばれ続ける
                // 8の倍数でデータが存在していた場合、要素数が返ってこなくなるため9個目のワーニングの数がゼロになるまで送信を行い続ける
                // または、異常回答をもらった時点で終了（読み取った件数と合計件数が同等なら読み取りを終了する）
                if ((readData.WarningInfo.Warnings.Count == 0) || (readData.WarningInfo.Count == theDeviceError.Count))
                {
                    target.Status.Warnings = theDeviceError;
                    return ComProcResult.Success;
                }
                else if (readData.WarningInfo.Count < theDeviceError.Count)
                {
                    return ComProcResult.OthersError;
                }

                startIndex += (ushort)readData.WarningInfo.Warnings.Count;
            }
        }

        /// <summary>
        /// デバイスのプッシュログを読み取る機能.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        private ComProcResult ReadConetRegPushLog(Device target, ConetEnums.RegisterId regId)
        {
            // Points at the device's own list, so new events are added to Status.Pushes in place
            // rather than returned.
            List<DeviceEvent> targetList;
            switch (regId)
            {
                case ConetEnums.RegisterId.PushInfo: targetList = target.Status.Pushes; break;
                case ConetEnums.RegisterId.EventLog:
                    // EventLog is refused with an assertion and OthersError, so only push logs are
                    // read.
                    ConetLog.Assert(false, LogTypes.Others, "EventLogは実装しなくなりました。");
                    return ComProcResult.OthersError;
                default: return ComProcResult.OthersError;
            }

            // 0xffff is the start Id used whenever there is no stored event to resume after. Any
            // other value resumes after that event's Id.
            ushort eventRegStartId = 0xffff;
            if (targetList.Count == 0)
            {
                eventRegStartId = 0xffff;
            }
            else if (targetList.Last().IsSavePush)
            {
                // An event marked IsSavePush is resumed from directly, without checking whether
                // the device has restarted.
                eventRegStartId = targetList.Last().Id;
            }
            else
            {
                // Otherwise the device's run time decides whether the stored events still belong
                // to its current power-on period. Reading the time info costs one extra register
                // read.
                ComProcResult ret = this.GetTimeInfo(target.DeviceId);
                if (ret != ComProcResult.Success)
                {
                    return ret;
                }

                // デバイスの起動同時刻を計算
                var deviceStartupTime = DateTime.Now - TimeSpan.FromSeconds(target.Status.RunTime);

                // 最後に記憶したデバイス起動時刻を比較
                var lastStartupTime = targetList.Last().DeviceStartupTime;

                // テーブルの再生成が必要かどうかを判定
                var subTime = deviceStartupTime - lastStartupTime;
                // Example: at 12:00:00 with a RunTime of 3600 seconds, the device started at
                // 11:00:00. A stored start-up of 11:00:30 gives -30 seconds, inside ±60 seconds,
                // so reading resumes after the last stored Id. A device restarted at 11:55:00
                // gives about +55 minutes, and the whole log is read again.
                if ((subTime <= TimeSpan.FromSeconds(60)) && (subTime >= TimeSpan.FromSeconds(-60)))
                {
                    eventRegStartId = targetList.Last().Id;
                }
                else if (subTime < TimeSpan.FromSeconds(-60))
                {
                    // どこをどう失敗してログ数が合わなくなったのか見当がつかないので強制的に全部更新する
                    eventRegStartId = 0xffff;
                }
                else
                {
                    // 上記以外、デバイス側の時刻が前回の記録より1分以上前の場合はデバイスと時刻がずれたと判断する
                    eventRegStartId = 0xffff;
                }
            }

            // 先頭から読んでいき、記憶しているログの一個前(回答されるログの最終要素)まで取得したらおしまい
            var events = new List<DeviceEvent>();
            // startId moves to the last Id of each page, so each request continues after the
            // previous page.
            ushort startId = eventRegStartId;
            while (true)
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = regId,
                        Id = startId,
                        CountToRead = 8,
                    };
                ConetRegisterDataObject readData;
                ComProcResult ret = this.ProcessConetRegisterRead(target.DeviceId, sendParams, out readData);
                if (ret != ComProcResult.Success)
                {
                    return ret;
                }

                // Reading stops on an empty page, or once the stored count plus the new events
                // equals the device's total. Example: with 20 stored events and a device total of
                // 27, one page of 7 makes 27 and ends the loop.
                events.AddRange(readData.PushLogInfo.Events);

                // 要素数が0になるまで呼ばれ続ける
                // 8の倍数でデータが存在していた場合、要素数が返ってこなくなるため9個目のエラーの数がゼロになるまで送信を行い続ける
                // または、異常回答をもらった時点で終了（読み取った件数と合計件数が同等なら読み取りを終了する）
                if ((readData.PushLogInfo.Events.Count == 0)
                 || ((readData.PushLogInfo.Count == (targetList.Count + events.Count))))
                {
                    // 起動時刻記録点を記録する
                    if (events.Count > 0)
                    {
                        // When the device names a start-up event, that event and every event
                        // before it in this batch are flagged IsLastBoot. Example: if the match is
                        // at index 2, indices 0, 1 and 2 are flagged.
                        if (readData.PushLogInfo.StartupId != 0xffff)
                        {
                            int lastOldLogId = events.FindIndex(x => x.Id == readData.PushLogInfo.StartupId);
                            if (lastOldLogId != -1)
                            {
                                Enumerable.Range(0, lastOldLogId + 1).ToList().ForEach(x => events[x].IsLastBoot = true);
                            }
                        }
                    }

                    // Events already in the list, as judged by DeviceEvent's own equality, are
                    // skipped, so rereading from the start does not duplicate entries that were
                    // kept.
                    targetList.AddRange(events.Where(x => !targetList.Contains(x)));
                    break;
                }
                else if (((readData.PushLogInfo.Count < events.Count))
                      || ((startId == readData.PushLogInfo.Events.Last().Id)))
                {
                    // A total smaller than the batch, or a page whose last Id equals the start Id,
                    // shows the read is not advancing, so it fails instead of repeating the same
                    // request.
                    return ComProcResult.OthersError;
                }

                startId = readData.PushLogInfo.Events.Last().Id;
            }

            return ComProcResult.Success;
        }

        /// <summary>
        /// ファイルセキュリティ要求設定を取得する.
        /// </summary>
        /// <param name="target">操作の対象デバイスのID</param>
        /// <returns>通信関数の戻り値ステータス</returns>
        private ComProcResult ReadFileSecurityDefinitionInfo(Device target)
        {
            // Refreshed first because the path bytes below are decoded with the device's file path
            // encoding.
            ComProcResult ret = this.GetFileTransferInfo(target.DeviceId);
            if (ret != ComProcResult.Success)
            {
                return ret;
            }

            Encoding pathEncoding = ConetCommandConverter.GetEncoding(target.HardwareInfo.FilePathEncoding);

            ushort startIndex = 0;
            // Maps each path to its options for each file command. Definitions for one path that
            // arrive on different pages are merged under the same key.
            var definitions = new Dictionary<string, Dictionary<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>>();
            while (true)
            {
                ConetRegisterReadCommand.TSendParameters sendParams
                    = new ConetRegisterReadCommand.TSendParameters
                    {
                        RegisterId = ConetEnums.RegisterId.FileSecurityDefinitions,
                        Index = startIndex,
                        CountToRead = 8,
                    };
                ConetRegisterDataObject readData;
                ret = this.ProcessConetRegisterRead(target.DeviceId, sendParams, out readData);
                if (ret != ComProcResult.Success)
                {
                    return ret;
                }

                foreach (var definition in readData.FileSecurityDefinitions.Definitions)
                {
                    string path = ConvertHelper.ToString(definition.Item1, pathEncoding);
                    if (!definitions.ContainsKey(path))
                    {
                        definitions.Add(path, new Dictionary<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>());
                    }

                    foreach (var codeOption in definition.Item2)
                    {
                        // A command code that appears twice for the same path makes Dictionary.Add
                        // throw ArgumentException.
                        definitions[path].Add(codeOption.Item1, codeOption.Item2);
                    }
                }

                // The stop test counts distinct paths. With a device total of 10 paths, pages of 8
                // and 2 end the loop when the tenth path is added, and an empty page ends it at
                // any point.
                if ((readData.FileSecurityDefinitions.Definitions.Count == 0)
                 || ((readData.FileSecurityDefinitions.TotalCount == definitions.Count)))
                {
                    target.SecurityInfo.FileSecurityDefinitions = definitions;
                    return ComProcResult.Success;
                }
                else if (readData.FileSecurityDefinitions.TotalCount < definitions.Count)
                {
                    return ComProcResult.OthersError;
                }

                // Advances by the number of definitions received, not by the number of distinct
                // paths.
                startIndex += (ushort)readData.FileSecurityDefinitions.Definitions.Count;
            }
        }

        /// <summary>
        /// Sends one register read and hands back the device's register data. With isSkipSecurity
        /// the command carries default security fields; this is used for the security definitions
        /// and the AES session key, which the security builder itself depends on. Otherwise the
        /// builder may first fetch definitions, a challenge code, a password or a session key. On
        /// any result but Success, readData is an empty object.
        /// </summary>
        private ComProcResult ProcessConetRegisterRead(DeviceId target, ConetRegisterReadCommand.TSendParameters sendParams, out ConetRegisterDataObject readData, bool isSkipSecurity = false)
        {
            readData = new ConetRegisterDataObject();

            Device dev = this.GetDevice(target);

            Func<Tuple<ComProcResult, ConetCommandBase>> fp_SendCommandRetryFunction = () =>
            {
                ConetSecurityArea.TSendParameters securityParams = default;
                AESParameters aesParam = null;
                if (!isSkipSecurity)
                {
                    ComProcResult securityRet = this.CreateConetSecurityForRegisterCommand(dev, sendParams.RegisterId, ConetEnums.ConetCommandCode.RegRead, ref securityParams, ref aesParam);
                    if (securityRet != ComProcResult.Success)
                    {
                        return Tuple.Create<ComProcResult, ConetCommandBase>(securityRet, null);
                    }
                }

                var command = new ConetRegisterReadCommand(target, this.localMachine.DeviceId, sendParams, securityParams, aesParam);
                // No resend, so a missing reply costs one SyncCommandTimeout and returns
                // CommunicationError.
                return this.SendConetCommandSync(command, 0, SyncCommandTimeout);
            };

            Tuple<ComProcResult, ConetCommandBase> cmdRet = fp_SendCommandRetryFunction();
            if (cmdRet.Item1 != ComProcResult.Success)
            {
                return cmdRet.Item1;
            }

            ConetCommandBase cmdRetCmd = cmdRet.Item2;
            ComProcResult comPr = this.EvaluateSecurityResult(dev, ref cmdRetCmd, fp_SendCommandRetryFunction);
            if (comPr != ComProcResult.Success)
            {
                return comPr;
            }

            // Register status codes: Unknown becomes UnknownError, an unsupported register id
            // becomes NotSupported, and anything else becomes OthersError.
            if (((ConetRegisterReadCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.RegisterResult.Success)
            {
                readData = ((ConetRegisterReadCommand)cmdRetCmd).RecvParameters.RegisterData;
                return ComProcResult.Success;
            }
            else if (((ConetRegisterReadCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.RegisterResult.Unknown)
            {
                return ComProcResult.UnknownError;
            }
            else if (((ConetRegisterReadCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.RegisterResult.RegisterId)
            {
                return ComProcResult.NotSupported;
            }

            return ComProcResult.OthersError;
        }

        /// <summary>
        /// Unlike reads, writes cannot skip security, so every write first consults the register
        /// security definitions and, when they ask for it, authenticates or encrypts.
        /// </summary>
        private ComProcResult ProcessConetRegisterWrite(DeviceId target, ConetRegisterWriteCommand.TSendParameters sendParams)
        {
            Device dev = this.GetDevice(target);

            Func<Tuple<ComProcResult, ConetCommandBase>> fp_SendCommandRetryFunction = () =>
            {
                ConetSecurityArea.TSendParameters securityParams = default;
                AESParameters aesParam = null;
                ComProcResult securityRet = this.CreateConetSecurityForRegisterCommand(dev, sendParams.RegisterId, ConetEnums.ConetCommandCode.RegWrite, ref securityParams, ref aesParam);
                if (securityRet != ComProcResult.Success)
                {
                    return Tuple.Create<ComProcResult, ConetCommandBase>(securityRet, null);
                }

                var command = new ConetRegisterWriteCommand(target, this.localMachine.DeviceId, sendParams, securityParams, aesParam);
                return this.SendConetCommandSync(command, 0, SyncCommandTimeout);
            };

            Tuple<ComProcResult, ConetCommandBase> cmdRet = fp_SendCommandRetryFunction();
            if (cmdRet.Item1 != ComProcResult.Success)
            {
                return cmdRet.Item1;
            }

            ConetCommandBase cmdRetCmd = cmdRet.Item2;
            ComProcResult comPr = this.EvaluateSecurityResult(dev, ref cmdRetCmd, fp_SendCommandRetryFunction);
            if (comPr != ComProcResult.Success)
            {
                return comPr;
            }

            if (((ConetRegisterWriteCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.RegisterResult.Success)
            {
                return ComProcResult.Success;
            }
            else if (((ConetRegisterWriteCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.RegisterResult.Unknown)
            {
                return ComProcResult.UnknownError;
            }
            else if (((ConetRegisterWriteCommand)cmdRetCmd).RecvParameters.ResultStatus == ConetEnums.RegisterResult.RegisterId)
            {
                return ComProcResult.NotSupported;
            }

            return ComProcResult.OthersError;
        }

        /// <summary>
        /// Fills the security fields for one register command. The definitions table is fetched on
        /// first use. The options for this register and command decide whether an authentication
        /// digest and an AES key are attached, and authentication is added only when the device
        /// also reports it as required. Any failure while preparing them is returned, and the
        /// command is not sent.
        /// </summary>
        private ComProcResult CreateConetSecurityForRegisterCommand(Device dev, ConetEnums.RegisterId regId, ConetEnums.ConetCommandCode code, ref ConetSecurityArea.TSendParameters securityParams, ref AESParameters aesParam)
        {
            if (dev.SecurityInfo.RegisterSecurityDefinitions == null)
            {
                // This read skips security itself, so the lookup cannot lead back to this method.
                ComProcResult fileRet = this.GetRegisterSecurityDefinitions(dev.DeviceId);
                if (fileRet != ComProcResult.Success)
                {
                    return fileRet;
                }
            }

            var options = dev.SecurityInfo.GetRegisterSecurityOption(regId, code);

            // 認証の要求がある場合は認証情報の送信を行う
            if (options.HasFlag(ConetEnums.SecurityOptions.Authentication)
             && dev.SecurityInfo.IsAuthRequired)
            {
                // May first send a challenge request, and may prompt for the password through the
                // callback.
                ComProcResult ret = this.CreateConetAuthenticationInfo(dev, out byte[] digest);
                if (ret == ComProcResult.Success)
                {
                    securityParams.SecurityOption |= ConetEnums.SecurityOptions.Authentication;
                    securityParams.AuthDigest = digest;
                }
                else
                {
                    return ret;
                }
            }

            // 暗号化の要求がある場合は暗号情報の送信を行う
            // 暗号化適用する認証機能を無効化している場合、暗号化できないため通信できなくなる
            if (options.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
            {
                // May first fetch the AES session key from the device. A new IV is made for every
                // command.
                ComProcResult ret = this.CreateConetOfficialEncryptionInfo(dev, out aesParam);
                if (ret != ComProcResult.Success)
                {
                    return ret;
                }

                securityParams.SecurityOption |= ConetEnums.SecurityOptions.OfficialEncryption;
            }

            return ComProcResult.Success;
        }

        /// <summary>
        /// Works like the register version, but options are looked up by path and file command. A
        /// path with no option for the command is refused with OperationLimiting before anything is
        /// sent.
        /// </summary>
        private ComProcResult CreateConetSecurityForFileCommand(Device dev, string targetPath, ConetEnums.ConetCommandCode code, ref ConetSecurityArea.TSendParameters securityParams, ref AESParameters aesParam)
        {
            // まだファイルセキュリティ要求設定を取得していなかったら取得する
            if (dev.SecurityInfo.FileSecurityDefinitions == null)
            {
                ComProcResult fileRet = this.GetFileSecurityDefinitionInfo(dev.DeviceId);
                if (fileRet != ComProcResult.Success)
                {
                    return fileRet;
                }
            }

            ConetEnums.SecurityOptions? options = dev.SecurityInfo.GetFileSecurityOption(targetPath, code);
            // A null option means the device lists no permission for this path and command.
            if (options == null)
            {
                return ComProcResult.OperationLimiting;
            }

            // 認証の要求がある場合は認証情報の送信を行う
            if (options.Value.HasFlag(ConetEnums.SecurityOptions.Authentication)
             && dev.SecurityInfo.IsAuthRequired)
            {
                ComProcResult ret = this.CreateConetAuthenticationInfo(dev, out byte[] digest);
                if (ret == ComProcResult.Success)
                {
                    securityParams.SecurityOption |= ConetEnums.SecurityOptions.Authentication;
                    securityParams.AuthDigest = digest;
                }
                else
                {
                    return ret;
                }
            }

            // 暗号化の要求がある場合は暗号情報の送信を行う
            // 暗号化適用する認証機能を無効化している場合、暗号化できないため通信できなくなる
            if (options.Value.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
            {
                ComProcResult ret = this.CreateConetOfficialEncryptionInfo(dev, out aesParam);
                if (ret != ComProcResult.Success)
                {
                    return ret;
                }

                securityParams.SecurityOption |= ConetEnums.SecurityOptions.OfficialEncryption;
            }

            return ComProcResult.Success;
        }

        /// <summary>
        /// Sends one command on every adapter and waits for the first matching reply. Replies are
        /// matched by response code, which is the request code plus 1; the byte cast wraps, so 0xFF
        /// would pair with 0x00. Example: retryCnt 3 and timeout 5 allow four sends and about 20
        /// seconds before CommunicationError. A reply the parser marks abnormal returns OthersError
        /// at once, without a resend.
        /// </summary>
        private Tuple<ComProcResult, ConetCommandBase> SendConetCommandSync(ConetCommandBase command, int retryCnt = 0, int timeout = SyncCommandTimeout)
        {
            var key = (ConetEnums.ConetCommandCode)(byte)((byte)command.GetCommandCode() + 1);
            // Lock objects are added on first use, one per response code.
            this.syncCommandLockObjects.GetOrAdd(key, _ => new object());

            int retryCount = 0;
            Stopwatch stopWatchTimeoutLoop;
            ConetCommandBase retCommand;
            while (true)
            {
                // The lock is held across clearing, sending and waiting, so a second caller for
                // the same reply code cannot clear or take this caller's reply.
                lock (this.syncCommandLockObjects[key])
                {
                    foreach (ConetComm theConetComm in this.conetComms)
                    {
                        // Clearing before each send drops late replies from an earlier attempt or
                        // caller, so the reply taken afterwards follows this send.
                        theConetComm.ClearRecvQueue(key);
                        theConetComm.EnqueueSendCommand(command);
                    }

                    stopWatchTimeoutLoop = new Stopwatch();
                    stopWatchTimeoutLoop.Start();
                    while (true)
                    {
                        foreach (ConetComm theConetComm in this.conetComms)
                        {
                            if (theConetComm.GetRecvQueueCount(key) > 0)
                            {
                                retCommand = (ConetCommandBase)theConetComm.DequeueRecvQueue(key);
                                if (retCommand.IsAnalysisAbnormalTermination)
                                {
                                    return Tuple.Create<ComProcResult, ConetCommandBase>(ComProcResult.OthersError, null);
                                }

                                return Tuple.Create<ComProcResult, ConetCommandBase>(ComProcResult.Success, retCommand);
                            }
                        }

                        if (stopWatchTimeoutLoop.Elapsed.Seconds >= timeout)
                        {
                            if (++retryCount <= retryCnt)
                            {
                                // break leaves only the inner wait loop. The outer loop takes the
                                // lock again and resends the same command object.
                                break;
                            }

                            return Tuple.Create<ComProcResult, ConetCommandBase>(ComProcResult.CommunicationError, null);
                        }

                        // Waits 5 ms between checks of every adapter's queue.
                        Thread.Sleep(5);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the security area of a reply into a result and keeps the device's cached security
        /// state in step. Success stores the next challenge and decrypts the payload. A password
        /// mismatch is retried once with a new challenge, and a second mismatch also clears the
        /// cached password so the next command prompts again. Lockout and tamper detection become
        /// DeviceLockout and CommunicationError, and any other result clears the challenge and
        /// session key so both are fetched again.
        /// </summary>
        private ComProcResult EvaluateSecurityResult(Device dev, ref ConetCommandBase response, Func<Tuple<ComProcResult, ConetCommandBase>> sendCommandRetryFunction)
        {
            var recentResult = response.SecurityArea.RecvParameters.SecurityResult;

            if (recentResult == ConetEnums.SecurityResults.Success)
            {
                this.ProcWhenSecuritySuccess(dev, response);
                return ComProcResult.Success;
            }
            else if (recentResult == ConetEnums.SecurityResults.MismatchPassword)
            {
                // 認証が失敗した場合、認証パスワードが使われたかオフィシャル暗号が使われたかを
                // 調べられないので、認証情報と暗号情報を再作成して暗号を中心にもう一度やり直してみる
                dev.SecurityInfo.AuthChallengeCode = null;

                // The cleared challenge makes CreateConetAuthenticationInfo request a new one
                // during the resend, while the cached password is kept for this attempt.
                Tuple<ComProcResult, ConetCommandBase> retryRet = sendCommandRetryFunction();
                if (retryRet.Item1 != ComProcResult.Success)
                {
                    return retryRet.Item1;
                }

                ConetCommandBase retryRetCmd = retryRet.Item2;
                if (retryRetCmd.SecurityArea.RecvParameters.SecurityResult == ConetEnums.SecurityResults.Success)
                {
                    this.ProcWhenSecuritySuccess(dev, retryRetCmd);
                    // The caller gets the resend's reply through the ref parameter and reads its
                    // payload from there.
                    response = retryRetCmd;
                    return ComProcResult.Success;
                }
                else if (retryRetCmd.SecurityArea.RecvParameters.SecurityResult == ConetEnums.SecurityResults.MismatchPassword)
                {
                    // 再度失敗
                    dev.SecurityInfo.AuthChallengeCode = null;
                    dev.SecurityInfo.TempStorageForPassword = null;
                    return ComProcResult.InvalidPassword;
                }

                // A resend that ends in neither success nor mismatch falls through to the lockout
                // and tamper checks with its own result.
                recentResult = retryRetCmd.SecurityArea.RecvParameters.SecurityResult;
            }

            // その他異常
            if (recentResult == ConetEnums.SecurityResults.RejectedByLockout)
            {
                // Lockout and tamper results leave the cached challenge and session key as they
                // are.
                return ComProcResult.DeviceLockout;
            }
            else if (recentResult == ConetEnums.SecurityResults.DetectedFalsification)
            {
                return ComProcResult.CommunicationError;
            }

            dev.SecurityInfo.AuthChallengeCode = null;
            dev.SecurityInfo.TempStorageForAesKey = null;
            return ComProcResult.OthersError;
        }

        /// <summary>
        /// The device returns a new challenge code with every authenticated reply. Storing it lets
        /// the next command's digest be computed without an extra request.
        /// </summary>
        private void ProcWhenSecuritySuccess(Device dev, ConetCommandBase resp)
        {
            // 次回以降の認証情報送信に備えて必要な情報を記憶
            if (resp.SecurityArea.RecvParameters.SecurityOption.HasFlag(ConetEnums.SecurityOptions.Authentication))
            {
                dev.SecurityInfo.AuthChallengeCode = resp.SecurityArea.RecvParameters.AuthChallengeCode;
            }

            // 返却コマンドに暗号化がかかっていた場合複合を行う
            // 読み取り命令のみ
            if (resp.SecurityArea.RecvParameters.SecurityOption.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
            {
                // A clone is used, so the shared ConetAesParameter never holds a device's IV or
                // key.
                var copyAesParam = this.ConetAesParameter.Clone();
                copyAesParam.IV = resp.SecurityArea.RecvParameters.InitialVector;
                copyAesParam.Key = dev.SecurityInfo.TempStorageForAesKey;
                // Decrypts inside resp itself, before the caller reads its RecvParameters.
                resp.DecryptDataBytes(copyAesParam);
            }
        }

        /// <summary>
        /// Computes the authentication digest for one command. Example: the password "abc" and a
        /// four-byte challenge give the seven bytes 0x61, 0x62, 0x63 followed by the challenge, and
        /// their SHA-256 hash is the 32-byte digest.
        /// </summary>
        private ComProcResult CreateConetAuthenticationInfo(Device dev, out byte[] digest)
        {
            digest = null;

            if (dev.SecurityInfo.AuthChallengeCode == null)
            {
                // With no challenge cached, a read of register None with the Null security option
                // is sent only to get a challenge code from the reply. It uses the default timing
                // of one 5-second wait.
                var sendParams = new ConetRegisterReadCommand.TSendParameters() { RegisterId = ConetEnums.RegisterId.None, };
                var securityParams = new ConetSecurityArea.TSendParameters() { SecurityOption = ConetEnums.SecurityOptions.Null };
                var firstCommand = new ConetRegisterReadCommand(dev.DeviceId, this.localMachine.DeviceId, sendParams, securityParams, null);
                var ret = this.SendConetCommandSync(firstCommand);
                if (ret.Item1 != ComProcResult.Success)
                {
                    return ret.Item1;
                }

                var retCmd = (ConetRegisterReadCommand)ret.Item2;
                dev.SecurityInfo.AuthChallengeCode = retCmd.SecurityArea.RecvParameters.AuthChallengeCode;
            }

            // SNTPサーバーなどに接続している場合は同期にPCよりも数分時間が掛かる可能性がるので
            // 前準備では行わず、ここで認証情報を取得する
            if (dev.SecurityInfo.TempStorageForPassword == null)
            {
                // The password is asked for only when needed. ConetPasswordInputFunction must be
                // set, and a null answer cancels the command.
                dev.SecurityInfo.TempStorageForPassword = this.ConetPasswordInputFunction(dev.DeviceId);
                if (dev.SecurityInfo.TempStorageForPassword == null)
                {
                    return ComProcResult.Cancel;
                }
            }

            // Encoding.ASCII turns any non-ASCII character into '?', so such passwords hash the
            // same as their '?' forms.
            var passwordBytes = Encoding.ASCII.GetBytes(ConvertHelper.ToString(dev.SecurityInfo.TempStorageForPassword));
            byte[] passAndChallengeCodeJoin = passwordBytes.Concat(dev.SecurityInfo.AuthChallengeCode).ToArray();
            digest = HashAlgorithmHelper.ComputeHashToBytes(passAndChallengeCodeJoin, HashAlgorithmHelper.HashAlgorithmTypes.SHA256);
            return ComProcResult.Success;
        }

        /// <summary>
        /// Each command gets its own clone of the common parameters with a new IV. The key is the
        /// device's cached session key.
        /// </summary>
        private ComProcResult CreateConetOfficialEncryptionInfo(Device dev, out AESParameters aesParam)
        {
            aesParam = this.ConetAesParameter.Clone();
            if (dev.SecurityInfo.TempStorageForAesKey == null)
            {
                // Fetching the key costs one unsecured register read, and the result is cached on
                // the device.
                ComProcResult ret = this.GetAesSessionKey(dev.DeviceId);
                if (ret != ComProcResult.Success)
                {
                    return ret;
                }
            }

            aesParam.IV = AesEncryptHelper.CreateIV(aesParam);
            aesParam.Key = dev.SecurityInfo.TempStorageForAesKey;
            return ComProcResult.Success;
        }

        /// <summary>
        /// Splits type into its single-bit members. Example: ConetSearch | ConetSimpleSearch gives
        /// two members, and a device whose DetectedType is ConetSearch gains 1. A device whose
        /// DetectedType contains several of the requested bits appears once per bit in temp and is
        /// raised that many times.
        /// </summary>
        private void IncrementNotFoundCount(UpdateTypes type)
        {
            List<UpdateTypes> list = Enum.GetValues(typeof(UpdateTypes)).Cast<UpdateTypes>().Where(x => x != UpdateTypes.None).Where(x => type.HasFlag(x)).ToList();
            var temp = new List<Device>();
            list.ForEach(x => temp.AddRange(this.detectedDevs.Values.Where(dev => (dev.DetectedType & x) == x)));

            foreach (var dev in temp)
            {
                // Stops at uint.MaxValue, the value simple search gives to devices it has never
                // fully seen, so those devices stay at the maximum.
                if (this.detectedDevs[dev.DeviceId.Key].NotFoundCnt < uint.MaxValue)
                {
                    this.detectedDevs[dev.DeviceId.Key].NotFoundCnt++;
                }
            }
        }

        /// <summary>
        /// The EZSocket search runs synchronously. Known devices are refreshed in place: the
        /// counter is reset, type and connection flags are ORed in, and name and serial options are
        /// overwritten, while DetectedType is kept. New devices are added with DetectedType
        /// EZSocketSearch, and with ProductInfo null every found device is accepted.
        /// </summary>
        private void ExecEZSocketSearch()
        {
            this.IncrementNotFoundCount(UpdateTypes.EZSocketSearch);
            var search = new Conet.Drivers.EZSocket.EZSocketSearch();
            foreach (Device dev in search.GetDevices())
            {
                if (this.ProductInfo == null || this.ProductInfo.ContainsKey(dev.DeviceId.ProductId))
                {
                    if (this.detectedDevs.ContainsKey(dev.DeviceId.Key))
                    {
                        Device wantDev = this.detectedDevs[dev.DeviceId.Key];
                        wantDev.NotFoundCnt = 0;
                        wantDev.DeviceId.Type |= dev.DeviceId.Type;
                        wantDev.Name = dev.Name;
                        wantDev.ConnectionInfo.Type |= dev.ConnectionInfo.Type;
                        wantDev.ConnectionInfo.SerialOptions = dev.ConnectionInfo.SerialOptions;
                    }
                    else
                    {
                        dev.DetectedType = UpdateTypes.EZSocketSearch;
                        dev.Status.SimpleSearchCounter.Reset();
                        this.detectedDevs.Add(dev.DeviceId.Key, dev);
                    }
                }
            }
        }

        /// <summary>
        /// 通信で得た情報で辞書を更新する関数.
        /// </summary>
        private void ReceiveConetSearch()
        {
            // Every adapter's search replies are drained first, dropping those the parser marked
            // abnormal, and merged only afterwards. A device that answers on two adapters is
            // merged twice, and the second reply wins.
            List<ConetSearchCommand> ress = new List<ConetSearchCommand>();

            // 受信処理
            foreach (ConetComm theConetComm in this.conetComms)
            {
                while (theConetComm.GetRecvQueueCount(ConetEnums.ConetCommandCode.DeviceSearch) > 0)
                {
                    var res = theConetComm.DequeueRecvQueue(ConetEnums.ConetCommandCode.DeviceSearch);

                    if (!((ConetCommandBase)res).IsAnalysisAbnormalTermination)
                    {
                        ress.Add((ConetSearchCommand)res);
                    }
                }
            }

            // 反映処理
            foreach (ConetSearchCommand theRes in ress)
            {
                // With a product table loaded, replies from unknown product ids are ignored. With
                // none loaded, every reply is accepted.
                if ((this.ProductInfo != null) && !this.ProductInfo.ContainsKey(theRes.Header.Source.ProductId))
                {
                    continue;
                }

                if (this.detectedDevs.ContainsKey(theRes.Header.Source.Key))
                {
                    var item = this.detectedDevs[theRes.Header.Source.Key];
                    // A full search reply makes ConetSearch the device's detection type and
                    // overwrites its name, counters, status and hardware info.
                    item.DetectedType = UpdateTypes.ConetSearch;
                    item.NotFoundCnt = 0;
                    item.DeviceId.Type |= ConetEnums.DeviceTypes.Conet;
                    item.Name = theRes.Name;
                    item.Status.ErrorCounter.SetValue(theRes.ErrorCounter);
                    item.Status.WarningCounter.SetValue(theRes.WarningCounter);
                    item.Status.PushCounter.SetValue(theRes.PushCounter);
                    item.Status.ErrorNum = theRes.ErrorNum;
                    item.Status.WarningNum = theRes.WarningNum;
                    item.Status.Operation = theRes.Operation;
                    item.Status.ToolControl = theRes.ToolControl;
                    if (this.isLinkModeChanging)
                    {
                        // 既に無理に値を戻してバグらないようにデバイスが再送する値と同じ値になるまで待つ
                        if (item.Status.LinkMode == theRes.LinkMode)
                        {
                            this.isLinkModeChanging = false;
                        }
                    }
                    else
                    {
                        // 通信中にリンクモードを変更したら処理が汚くなるので待つ
                        item.Status.LinkMode = theRes.LinkMode;
                    }

                    item.SecurityInfo.AuthStatus = theRes.AuthenticationStatus;

                    // Connection flags are ORed in, so a flag seen once stays set and keeps the
                    // matching copy below active on later replies.
                    item.ConnectionInfo.Type |= theRes.ConnectionInfo.Type;
                    if (item.ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.IPv4))
                    {
                        item.ConnectionInfo.IPv4[0].IpAddress = theRes.ConnectionInfo.IPv4[0].IpAddress;
                        item.ConnectionInfo.IPv4[0].Port1 = theRes.ConnectionInfo.IPv4[0].Port1;
                        item.ConnectionInfo.IPv4[0].Port2 = theRes.ConnectionInfo.IPv4[0].Port2;
                    }

                    if (item.ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.IPv6))
                    {
                        item.ConnectionInfo.IPv6[0].IpAddress = theRes.ConnectionInfo.IPv6[0].IpAddress;
                        item.ConnectionInfo.IPv6[0].Port1 = theRes.ConnectionInfo.IPv6[0].Port1;
                        item.ConnectionInfo.IPv6[0].Port2 = theRes.ConnectionInfo.IPv6[0].Port2;
                    }

                    // Cloud connection details are carried in the IPv4 entry, so they overwrite
                    // the same fields as the IPv4 branch.
                    if (item.ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.Cloud))
                    {
                        item.ConnectionInfo.IPv4[0].IpAddress = theRes.ConnectionInfo.IPv4[0].IpAddress;
                        item.ConnectionInfo.IPv4[0].Port1 = theRes.ConnectionInfo.IPv4[0].Port1;
                        item.ConnectionInfo.IPv4[0].Port2 = theRes.ConnectionInfo.IPv4[0].Port2;
                    }

                    if ((item.ConnectionInfo.Type & (ConetEnums.ConnectionTypes.Rs232c | ConetEnums.ConnectionTypes.Usb)) != 0)
                    {
                        item.ConnectionInfo.SerialOptions = theRes.ConnectionInfo.SerialOptions;
                    }

                    if (item.ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.Expantion))
                    {
                        item.ConnectionInfo.ExpantionDispPos = theRes.ConnectionInfo.ExpantionDispPos;
                    }

                    if (item.ConnectionInfo.Type.HasFlag(ConetEnums.ConnectionTypes.IoLink))
                    {
                        item.ConnectionInfo.IoLinkPortNumber = theRes.ConnectionInfo.IoLinkPortNumber;
                    }

                    item.HardwareInfo = theRes.HardwareInfo;
                    item.Status.SimpleSearchCounter.Reset();
                }
                else
                {
                    DeviceStatus status = new DeviceStatus();
                    status.ErrorNum = theRes.ErrorNum;
                    status.WarningNum = theRes.WarningNum;
                    status.ErrorCounter.SetValue(theRes.ErrorCounter);
                    status.WarningCounter.SetValue(theRes.WarningCounter);
                    status.PushCounter.SetValue(theRes.PushCounter);
                    status.Operation = theRes.Operation;
                    status.ToolControl = theRes.ToolControl;
                    status.LinkMode = theRes.LinkMode;

                    // The reply's source id is given exactly the Conet type before it becomes the
                    // new device's id.
                    theRes.Header.Source.Type = ConetEnums.DeviceTypes.Conet;
                    var dev = new Device(theRes.Header.Source, theRes.Name, theRes.ConnectionInfo, theRes.HardwareInfo, status);
                    dev.DetectedType = UpdateTypes.ConetSearch;
                    this.detectedDevs.Add(theRes.Header.Source.Key, dev);
                }
            }
        }

        private void SendConetSearch()
        {
            // Both Conet search kinds are counted, so a device last seen through either one counts
            // as missed until a reply arrives.
            this.IncrementNotFoundCount(UpdateTypes.ConetSearch | UpdateTypes.ConetSimpleSearch);

            foreach (ConetComm theConetComm in this.conetComms)
            {
                var theSecurityArea = new ConetSecurityArea.TSendParameters()
                {
                    SecurityOption = ConetEnums.SecurityOptions.NoSecurity,
                };
                theConetComm.EnqueueSendCommand(new ConetSearchCommand(this.localMachine.DeviceId, this.localMachine.ResponseFilter, theSecurityArea));
            }
        }

        private void ReceiveConetSimpleSearch()
        {
            // Simple replies carry counters, status, link mode and auth status but no name,
            // connection or hardware details. For known devices they update only those fields.
            List<ConetSimpleSearchCommand> ress = new List<ConetSimpleSearchCommand>();

            // 受信処理
            foreach (ConetComm theConetComm in this.conetComms)
            {
                while (theConetComm.GetRecvQueueCount(ConetEnums.ConetCommandCode.DeviceSimpleSearch) > 0)
                {
                    var res = theConetComm.DequeueRecvQueue(ConetEnums.ConetCommandCode.DeviceSimpleSearch);

                    if (!((ConetCommandBase)res).IsAnalysisAbnormalTermination)
                    {
                        ress.Add((ConetSimpleSearchCommand)res);
                    }
                }
            }

            // 反映処理
            foreach (ConetSimpleSearchCommand theRes in ress)
            {
                if ((this.ProductInfo != null) && !this.ProductInfo.ContainsKey(theRes.Header.Source.ProductId))
                {
                    continue;
                }

                if (this.detectedDevs.ContainsKey(theRes.Header.Source.Key))
                {
                    var item = this.detectedDevs[theRes.Header.Source.Key];
                    item.DetectedType = UpdateTypes.ConetSimpleSearch;
                    item.NotFoundCnt = 0;
                    item.DeviceId.Type |= ConetEnums.DeviceTypes.Conet;
                    item.Status.ErrorCounter.SetValue(theRes.ErrorCounter);
                    item.Status.WarningCounter.SetValue(theRes.WarningCounter);
                    item.Status.PushCounter.SetValue(theRes.PushCounter);
                    item.Status.ErrorNum = theRes.ErrorNum;
                    item.Status.WarningNum = theRes.WarningNum;
                    item.Status.Operation = theRes.Operation;
                    item.Status.ToolControl = theRes.ToolControl;
                    if (this.isLinkModeChanging)
                    {
                        // 既に無理に値を戻してバグらないようにデバイスが再送する値と同じ値になるまで待つ
                        if (item.Status.LinkMode == theRes.LinkMode)
                        {
                            this.isLinkModeChanging = false;
                        }
                    }
                    else
                    {
                        // 通信中にリンクモードを変更したら処理が汚くなるので待つ
                        item.Status.LinkMode = theRes.LinkMode;
                    }

                    item.SecurityInfo.AuthStatus = theRes.AuthenticationStatus;
                    // Unlike the full search, which resets the simple search counter, this copies
                    // it from the reply.
                    item.Status.SimpleSearchCounter.SetValue(theRes.SimpleSearchCounter);
                }
                else
                {
                    DeviceStatus status = new DeviceStatus();
                    status.ErrorNum = theRes.ErrorNum;
                    status.WarningNum = theRes.WarningNum;
                    status.ErrorCounter.SetValue(theRes.ErrorCounter);
                    status.WarningCounter.SetValue(theRes.WarningCounter);
                    status.PushCounter.SetValue(theRes.PushCounter);
                    status.Operation = theRes.Operation;
                    status.ToolControl = theRes.ToolControl;
                    status.LinkMode = theRes.LinkMode;

                    theRes.Header.Source.Type = ConetEnums.DeviceTypes.Conet;
                    // A new device starts with an empty name, connection info and hardware info.
                    Device dev = new Device(theRes.Header.Source, string.Empty, new ConnectionInfo(), new HardwareInfo(), status);
                    dev.DetectedType = UpdateTypes.ConetSimpleSearch;
                    dev.Status.SimpleSearchCounter.SetValue(theRes.SimpleSearchCounter);

                    // シンプルサーチでは情報が全て入るわけではないので、一度も通常のサーチに来たことがないデバイスは排除の対象にしておく（次回確定で探したときに排除）
                    dev.NotFoundCnt = uint.MaxValue;
                    // NotFoundCnt starts at uint.MaxValue, which IncrementNotFoundCount cannot
                    // raise further, so it stays there until a full search reply sets it to 0.
                    this.detectedDevs.Add(theRes.Header.Source.Key, dev);
                }
            }
        }

        private void SendConetSimpleSearch()
        {
            // Uses the same miss counting as SendConetSearch, so either kind of search marks
            // devices from both as missed.
            this.IncrementNotFoundCount(UpdateTypes.ConetSearch | UpdateTypes.ConetSimpleSearch);

            foreach (ConetComm theConetComm in this.conetComms)
            {
                var theSecurityArea = new ConetSecurityArea.TSendParameters()
                {
                    SecurityOption = ConetEnums.SecurityOptions.NoSecurity,
                };
                theConetComm.EnqueueSendCommand(new ConetSimpleSearchCommand(this.localMachine.DeviceId, this.localMachine.ResponseFilter, theSecurityArea));
            }
        }

        private void ReceiveWdSearch()
        {
            // ress is filled per adapter but never cleared, and the merge runs inside the adapter
            // loop, so replies from earlier adapters are merged again on each later pass. A reply
            // that added a device on the first pass updates that device on the second.
            List<WdSearchCommand> ress = new List<WdSearchCommand>();

            // 受信処理
            foreach (ConetComm theConetComm in this.conetComms)
            {
                while (theConetComm.GetRecvQueueCount(ConetEnums.WdCommandCode.DeviceSearchCode) > 0)
                {
                    var res = (WdSearchCommand)theConetComm.DequeueRecvQueue(ConetEnums.WdCommandCode.DeviceSearchCode);
                    ress.Add(res);
                }

                // 反映処理
                foreach (WdSearchCommand theRes in ress)
                {
                    if ((this.ProductInfo != null) && !this.ProductInfo.ContainsKey(theRes.DeviceId.ProductId))
                    {
                        continue;
                    }

                    if (this.detectedDevs.ContainsKey(theRes.DeviceId.Key))
                    {
                        // A device already known through Conet keeps its Conet data. WD replies
                        // refresh only devices without the Conet flag.
                        if (!this.detectedDevs[theRes.DeviceId.Key].DeviceId.Type.HasFlag(ConetEnums.DeviceTypes.Conet))
                        {
                            // CONET検出＞WD検出の順場はWD検出を無視して、デバイスのIP情報と検出電源をリフレッシュする
                            var item = this.detectedDevs[theRes.DeviceId.Key];
                            item.DetectedType = UpdateTypes.WdSearch;
                            item.NotFoundCnt = 0;
                            item.DeviceId.Type |= theRes.DeviceId.Type;
                            item.Name = theRes.UnitName;
                            item.Status.Operation = theRes.DeviceStatus.Operation;
                            item.ConnectionInfo.Type |= theRes.ConnectionInfo.Type;
                            // The reply's IPv4 entry object is stored directly, and its Port2
                            // protocol is then taken from the product table for this product id.
                            item.ConnectionInfo.IPv4[0] = theRes.ConnectionInfo.IPv4[0];
                            item.ConnectionInfo.IPv4[0].Port2.CommMethod = this.ProductInfo?[theRes.DeviceId.ProductId].Protocol ?? item.ConnectionInfo.IPv4[0].Port2.CommMethod;
                            item.HardwareInfo = theRes.HardwareInfo;
                        }
                    }
                    else
                    {
                        var dev = new Device(theRes.DeviceId, theRes.UnitName, theRes.ConnectionInfo, theRes.HardwareInfo, theRes.DeviceStatus);
                        dev.DetectedType = UpdateTypes.WdSearch;
                        this.detectedDevs.Add(theRes.DeviceId.Key, dev);
                    }
                }
            }
        }

        /// <summary>
        /// EtherNetIP検索の受信処理を実行する.
        /// </summary>
        private void ReceiveEthernetIPSearch()
        {
            // Reads the responses held by the EtherNet/IP search object on every UpdateDevices
            // call and builds one Device for each responding host. Known devices are refreshed in
            // place without changing DetectedType, and new ones get DetectedType EtherNetIPSearch.
            List<ListIdentityCommand> res = this.enipSearch.Responses;

            if (res.Count > 0)
            {
                foreach (ListIdentityCommand f in res)
                {
                    var si = f.RequestSpecificData();

                    if (si != null)
                    {
                        int dstCount = si.ItemCount;

                        if (dstCount > 0)
                        {
                            // 各応答ホスト分ループ
                            for (int i = 0; i < dstCount; i++)
                            {
                                // Product ID
                                ushort venderId = si.TargetItems[i].VenderId;
                                ushort productId = si.TargetItems[i].ProductCode;

                                // Device Type
                                ushort deviceType = si.TargetItems[i].DeviceType;

                                // ID
                                byte[] btId = new byte[12];
                                // The first three id bytes come from the product table Key when
                                // the product code matches a known product, and otherwise from a
                                // fixed byte followed by the two device-type bytes. Example: a Key
                                // of 0x123456 gives 0x12, 0x34 and 0x56.
                                Product solsaviaPro = this.SearchSOLSAVIAEtherNetIpDevice(productId);
                                if (solsaviaPro != null)
                                {
                                    btId[0] = (byte)((solsaviaPro.Key & 0x00FF0000) >> 16);
                                    btId[1] = (byte)((solsaviaPro.Key & 0x0000FF00) >> 8);
                                    btId[2] = (byte)(solsaviaPro.Key & 0x000000FF);
                                }
                                else
                                {
                                    btId[0] = 0xFD;
                                    btId[1] = (byte)((deviceType & 0xFF00) >> 8);
                                    btId[2] = (byte)(deviceType & 0xFF);
                                }

                                // Byte 3 stays 0, bytes 4 to 7 hold the vendor id and product
                                // code, and bytes 8 to 11 hold the serial, all high byte first.
                                // Example: vendor 0x1234 gives 0x12, 0x34, and serial 0x0A0B0C0D
                                // gives 0x0A, 0x0B, 0x0C, 0x0D.
                                btId[4] = (byte)((venderId & 0xFF00) >> 8);
                                btId[5] = (byte)(venderId & 0x00FF);
                                btId[6] = (byte)((productId & 0xFF00) >> 8);
                                btId[7] = (byte)(productId & 0x00FF);
                                uint serialNum = si.TargetItems[i].SerialNumber;
                                btId[8] = (byte)((serialNum & 0xFF000000) >> 24);
                                btId[9] = (byte)((serialNum & 0x00FF0000) >> 16);
                                btId[10] = (byte)((serialNum & 0x0000FF00) >> 8);
                                btId[11] = (byte)((serialNum & 0x000000FF));

                                // IP
                                ConnectionInfo co = new ConnectionInfo();
                                co.Type = ConetEnums.ConnectionTypes.EtherNetIp;
                                co.IPv4[0].IpAddress = si.TargetItems[i].SocketAddress.SinAddr;

                                // Status
                                DeviceStatus status = new DeviceStatus();
                                status.Pushes = null; // EtherNetIP検索では何も取得しない
                                status.Operation = ConetEnums.OperationTypes.Unsupported;
                                status.Errors = null; // EtherNetIP検索では何も取得しない

                                // Device
                                var dev = new Device(new DeviceId(btId), si.TargetItems[i].ProductName, co, new HardwareInfo(), status);

                                // The product filter runs after the id is built, because the
                                // product id is read from the DeviceId made from those bytes.
                                if (this.ProductInfo == null || this.ProductInfo.ContainsKey(dev.DeviceId.ProductId))
                                {
                                    if (this.detectedDevs.ContainsKey(dev.DeviceId.Key))
                                    {
                                        Device targetDev = this.detectedDevs[dev.DeviceId.Key];
                                        targetDev.NotFoundCnt = 0;
                                        targetDev.DeviceId.Type |= dev.DeviceId.Type;
                                        targetDev.Name = dev.Name;
                                        targetDev.Status.Operation = dev.Status.Operation;
                                        // This search returns no errors, so a known device's error
                                        // list is set to null here.
                                        targetDev.Status.Errors = dev.Status.Errors;
                                        targetDev.ConnectionInfo.Type |= dev.ConnectionInfo.Type;
                                    }
                                    else
                                    {
                                        dev.DetectedType = UpdateTypes.EtherNetIPSearch;
                                        dev.Status.SimpleSearchCounter.Reset();
                                        this.detectedDevs.Add(dev.DeviceId.Key, dev);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SendWdSearch()
        {
            // Sends a plain WD search on each adapter after counting a miss for every device last
            // found by WD search.
            this.IncrementNotFoundCount(UpdateTypes.WdSearch);

            foreach (var theConetComm in this.conetComms)
            {
                theConetComm.EnqueueSendCommand(new WdSearchCommand());
            }
        }

        private void SendSimpleLink()
        {
            // Only devices last found by simple search count a miss here. The link list holds
            // every registered device whose LinkMode is SelectedLink, and LinkTimeoutTime is sent
            // with it.
            this.IncrementNotFoundCount(UpdateTypes.ConetSimpleSearch);

            List<DeviceId> devList = new List<DeviceId>();
            foreach (Device d in this.detectedDevs.Values)
            {
                if (d.Status.LinkMode == ConetEnums.LinkModes.SelectedLink)
                {
                    devList.Add(d.DeviceId);
                }
            }

            foreach (ConetComm theConetComm in this.conetComms)
            {
                var theSecurityArea = new ConetSecurityArea.TSendParameters()
                {
                    SecurityOption = ConetEnums.SecurityOptions.NoSecurity,
                };
                theConetComm.EnqueueSendCommand(new ConetSimpleLinkCommand(this.localMachine.DeviceId, this.localMachine.ResponseFilter, this.LinkTimeoutTime, devList, theSecurityArea));
            }
        }

        private void SendLink()
        {
            // Builds the same SelectedLink list as SendSimpleLink but counts no misses.
            List<DeviceId> devList = new List<DeviceId>();
            foreach (Device d in this.detectedDevs.Values)
            {
                if (d.Status.LinkMode == ConetEnums.LinkModes.SelectedLink)
                {
                    devList.Add(d.DeviceId);
                }
            }

            foreach (ConetComm theConetComm in this.conetComms)
            {
                var theSecurityArea = new ConetSecurityArea.TSendParameters()
                {
                    SecurityOption = ConetEnums.SecurityOptions.NoSecurity,
                };
                theConetComm.EnqueueSendCommand(new ConetLinkCommand(this.localMachine.DeviceId, this.localMachine.ResponseFilter, this.LinkTimeoutTime, devList, theSecurityArea));
            }
        }

        /// <summary>
        /// SUNXのEtherNetIPデバイスか検索を行う関数.
        /// 一回リストに保持して比較を行う.
        /// </summary>
        /// <param name="productCode">ProductCode</param>
        /// <returns>製品オブジェクト/失敗時はnull</returns>
        private Product SearchSOLSAVIAEtherNetIpDevice(ushort productCode)
        {
            // Matching products are collected once from ProductInfo and cached. While the cache
            // holds entries, later changes to ProductInfo are not seen, and when nothing matches,
            // the scan repeats on every call.
            if (this.solsaviaEipProducts.Count == 0)
            {
                if (this.ProductInfo == null)
                {
                    return null;
                }

                string solsaviaEipVenderId = "216";
                foreach (int key in this.ProductInfo.Keys)
                {
                    var product = this.ProductInfo[key];
                    // A product qualifies when bits 16 to 23 of its Key and its vendor id string
                    // both match fixed values.
                    if (((product.Key & 0xFF0000) == 0xFC0000) && (product.VenderId == solsaviaEipVenderId))
                    {
                        this.solsaviaEipProducts.Add(product);
                    }
                }
            }

            foreach (var pro in this.solsaviaEipProducts)
            {
                // The product's DeviceId string is compared with the decimal form of the code.
                // Example: product code 0x0102 matches "258".
                if (pro.DeviceId == productCode.ToString())
                {
                    return pro;
                }
            }

            return null;
        }

        /// <summary>
        /// EtherNetIP検索を行う.
        /// </summary>
        private void SendEtherNetIPSearch()
        {
            // Sends a ListIdentity request from every local IPv4 address. ReceiveEthernetIPSearch
            // picks up the answers on a later UpdateDevices call.
            this.IncrementNotFoundCount(UpdateTypes.EtherNetIPSearch);
            List<string> strEips = new List<string>();
            foreach (EthernetOptions ip in this.localMachine.ConnectionInfo.IPv4)
            {
                strEips.Add(ip.IpAddress);
            }

            this.enipSearch.SendListIdentity(strEips);
        }

        private void ExecUsbSearch()
        {
            // Found devices are gathered first and then merged like the EZSocket search: known
            // ones are refreshed in place, and new ones are added with DetectedType UsbSearch.
            var list = new List<Device>();
            this.IncrementNotFoundCount(UpdateTypes.UsbSearch);
            var search = new Conet.Drivers.DeviceManagerSearch();
            foreach (Device found in search.GetDevices())
            {
                list.Add(found);
            }

            if (list.Count > 0)
            {
                foreach (Device dev in list)
                {
                    if ((this.ProductInfo == null) || this.ProductInfo.ContainsKey(dev.DeviceId.ProductId))
                    {
                        if (this.detectedDevs.ContainsKey(dev.DeviceId.Key))
                        {
                            Device item = this.detectedDevs[dev.DeviceId.Key];
                            item.NotFoundCnt = 0;
                            item.DeviceId.Type |= dev.DeviceId.Type;
                            item.Name = dev.Name;
                            item.ConnectionInfo.Type |= dev.ConnectionInfo.Type;
                            item.ConnectionInfo.SerialOptions = dev.ConnectionInfo.SerialOptions;
                        }
                        else
                        {
                            dev.DetectedType = UpdateTypes.UsbSearch;
                            dev.Status.SimpleSearchCounter.Reset();
                            this.detectedDevs.Add(dev.DeviceId.Key, dev);
                        }
                    }
                }
            }
            else
            {
                // When nothing is found only a console line is written, and the miss counts raised
                // above remain.
                Console.WriteLine("USB device Unfound");
            }
        }

        /// <summary>
        /// クラウド接続のデバイスを検索
        /// </summary>
        private void ExecCloudSearch0(ref List<Device> devs)
        {
            // Builds cloud devices from an inline list of comma-separated records instead of a
            // network query, then logs how many were added. Field 1 is the name, field 9 the WD
            // firmware version and field 10 the id as hex text.
            int befLen = devs.Count;

            // コマンドファイルから検索
            string[] cmdArgs = new string[]
{
    "00,Axeda Test,FP7,00,0000,00,0004,192.168.1.5,00,12.34.5678,00530000FFFF00C0A8601234",
};

            for (int i = 0; i < cmdArgs.Length; i++)
            {
                var fields = cmdArgs[i].Split(new[] { ',' });
                int btIdLen = fields[10].Length / 2;
                byte[] btId = new byte[btIdLen];
                int btStartIndex = 0;
                // Two hex digits make one id byte. Example: "A1B2" becomes 0xA1 and 0xB2.
                for (int i2 = 0; i2 < btIdLen; i2++)
                {
                    btId[i2] = Convert.ToByte(fields[10].Substring(btStartIndex, 2), 16);
                    btStartIndex += 2;
                }

                var di = new DeviceId(btId);
                di.Type = ConetEnums.DeviceTypes.Conet;
                var con = new ConnectionInfo();
                con.IPv4[0].Port1.Number = 0x8001;
                con.Type = ConetEnums.ConnectionTypes.Cloud;
                var hard = new HardwareInfo();
                hard.FirmwareVersionForWd = fields[9];
                var dev = new Device(di, fields[1], con, hard, new DeviceStatus());
                devs.Add(dev);
            }

            ConetLog.Print(LogLevels.Normal, LogTypes.Others, (devs.Count - befLen).ToString() + "個クラウド接続デバイスが見つかりました。");
        }

        private void ExecCloudSearch()
        {
            // No misses are counted here. A known device takes its NotFoundCnt, status, IPv4 list
            // and hardware info from the cloud result and becomes CloudSearch-detected.
            var search = new CloudSearch();
            foreach (var dev in search.GetDevices())
            {
                if (this.ProductInfo == null || this.ProductInfo.ContainsKey(dev.DeviceId.ProductId))
                {
                    if (this.detectedDevs.ContainsKey(dev.DeviceId.Key))
                    {
                        Device item = this.detectedDevs[dev.DeviceId.Key];
                        item.DetectedType = UpdateTypes.CloudSearch;
                        item.Name = dev.Name;
                        item.Status.Operation = dev.Status.Operation;
                        item.Status.Errors = dev.Status.Errors;
                        item.Status.Pushes = dev.Status.Pushes;
                        item.Status.ToolControl = dev.Status.ToolControl;
                        item.ConnectionInfo.Type |= dev.ConnectionInfo.Type;
                        // The list object itself is assigned, so the registry entry and the search
                        // result share the same IPv4 list.
                        item.ConnectionInfo.IPv4 = dev.ConnectionInfo.IPv4;
                        item.HardwareInfo = dev.HardwareInfo;
                        item.NotFoundCnt = dev.NotFoundCnt;
                    }
                    else
                    {
                        dev.DetectedType = UpdateTypes.CloudSearch;
                        this.detectedDevs.Add(dev.DeviceId.Key, dev);
                    }
                }
            }
        }

        private void ExecMockSearch(bool isLink)
        {
            // Mock files are reloaded from MockPath on every call, so changes saved by the setters
            // above appear on the next search.
            this.IncrementNotFoundCount(UpdateTypes.MockSearch);
            DeviceMockManager.LoadMocks(this.MockPath);
            foreach (var dev in DeviceMockManager.GetMockDevices())
            {
                if (this.ProductInfo == null || this.ProductInfo.ContainsKey(dev.DeviceId.ProductId))
                {
                    dev.DetectedType = UpdateTypes.MockSearch;
                    if (this.detectedDevs.ContainsKey(dev.DeviceId.Key))
                    {
                        // The status is rebuilt through DeviceMockManager for this product id and
                        // then assigned to the registered device, replacing its status object.
                        dev.Status = DeviceMockManager.UpdateMockDeviceStatus(dev.DeviceId.ProductId);
                        Device targetDev = this.detectedDevs[dev.DeviceId.Key];
                        targetDev.NotFoundCnt = 0;
                        targetDev.Name = dev.Name;
                        targetDev.Status = dev.Status;
                        targetDev.ConnectionInfo.Type = dev.ConnectionInfo.Type;
                        targetDev.ConnectionInfo.IPv4 = dev.ConnectionInfo.IPv4;
                        targetDev.ConnectionInfo.IPv6 = dev.ConnectionInfo.IPv6;
                        targetDev.ConnectionInfo.SerialOptions = dev.ConnectionInfo.SerialOptions;
                        targetDev.HardwareInfo = dev.HardwareInfo;
                        // Only one mock product id can take part in links, and all others are
                        // marked UnSupported. That id gets Non when no link flag was given,
                        // SelectedLink when it is listed in linkSelectedDevices, and NormalLink
                        // otherwise.
                        if (dev.DeviceId.ProductId != 0x31000)
                        {
                            // モックのモデル番号が定義されたモック以外はリンクに参加できない
                            targetDev.Status.LinkMode = ConetEnums.LinkModes.UnSupported;
                        }
                        else if (!isLink)
                        {
                            targetDev.Status.LinkMode = ConetEnums.LinkModes.Non;
                        }
                        else if (this.linkSelectedDevices.Where(linkDev => linkDev == dev.DeviceId).Count() > 0)
                        {
                            targetDev.Status.LinkMode = ConetEnums.LinkModes.SelectedLink;
                        }
                        else
                        {
                            targetDev.Status.LinkMode = ConetEnums.LinkModes.NormalLink;
                        }
                    }
                    else
                    {
                        // A newly loaded mock is added as loaded, with whatever link mode
                        // DeviceMockManager gave it.
                        this.detectedDevs.Add(dev.DeviceId.Key, dev);
                    }
                }
            }
        }

        /// <summary>
        /// ローカルマシンの情報を取得する.
        /// </summary>
        /// <returns>ローカルマシンのデバイス情報</returns>
        private Device GetLocalMachineInfo()
        {
            // Describes this PC from its active adapters. Each IPv4 address on an adapter that is
            // up, IPv4-capable and not loopback, tunnel or PPP becomes one IPv4 entry with the
            // adapter's MAC and first gateway. The MAC of the first entry becomes the tail of the
            // local device id.
            var nics = NetworkInterface.GetAllNetworkInterfaces();

            var co = new ConnectionInfo();
            co.Type = ConetEnums.ConnectionTypes.IPv4;
            int ip4Count = 0;
            foreach (var adapter in nics)
            {
                if ((adapter.OperationalStatus == OperationalStatus.Up) && (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback) &&
                    (adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel) && (adapter.NetworkInterfaceType != NetworkInterfaceType.Ppp) && adapter.Supports(NetworkInterfaceComponent.IPv4))
                {
                    string mac = adapter.GetPhysicalAddress().ToString();
                    var ipProperties = adapter.GetIPProperties();
                    if (ipProperties != null)
                    {
                        var gateWayIp = string.Empty;
                        var gateWayAddress = ipProperties.GatewayAddresses.FirstOrDefault();
                        if (gateWayAddress != null)
                        {
                            gateWayIp = gateWayAddress.Address.ToString();
                        }

                        foreach (UnicastIPAddressInformation ip in
                                ipProperties.UnicastAddresses)
                        {
                            if (ip.IPv4Mask.ToString() != "0.0.0.0")
                            {
                                string address = ip.Address.ToString();
                                string subNet = ip.IPv4Mask.ToString();
                                // ConnectionInfo already holds one entry, so the first address
                                // fills it and each later address adds a new entry.
                                if (ip4Count >= 1)
                                {
                                    co.IPv4.Add(new EthernetOptions());
                                }

                                co.IPv4[ip4Count].IpAddress = address;
                                co.IPv4[ip4Count].MacAddress = mac;
                                co.IPv4[ip4Count].Subnet = subNet;
                                co.IPv4[ip4Count].Gateway = gateWayIp;
                                // Every local entry advertises the Conet port as Port1.
                                co.IPv4[ip4Count].Port1.Number = ConetComm.ConetPort;
                                ip4Count++;
                            }
                        }
                    }
                }
            }

            // MACアドレスが見つからないものはGUIDで代用する
            byte[] btMac = new byte[6];
            // With no usable adapter, the id tail is six random GUID bytes, so the local id
            // differs each time it is rebuilt.
            if (string.IsNullOrWhiteSpace(co.IPv4[0].MacAddress))
            {
                btMac = ByteHelper.GetSubArray(Guid.NewGuid().ToByteArray(), 0, 6);
            }
            else
            {
                // PhysicalAddress.ToString gives twelve hex digits with no separators. Example:
                // "001122AABBCC" becomes 0x00, 0x11, 0x22, 0xAA, 0xBB and 0xCC.
                for (int i = 0; i < btMac.Length; i++)
                {
                    string hex = co.IPv4[0].MacAddress.Substring(i * 2, 2);
                    btMac[i] = (byte)Convert.ToInt32(hex, 16);
                }
            }

            // A fixed four-byte prefix, two zero bytes and the six MAC bytes make the 12-byte
            // local id.
            byte[] btId = new byte[]
            {
                0xFF, 0x02, 0x00, 0x00,
                0x00, 0x00, btMac[0], btMac[1], btMac[2], btMac[3], btMac[4], btMac[5]
            };

            return new Device(new DeviceId(btId), Environment.MachineName, co, new HardwareInfo(), new DeviceStatus());
        }

        private ComProcResult ReadCloudDeviceInfo(DeviceId target, ConetEnums.RegisterId regId)
        {
            // Only IPv4_Main has a cloud read. The other listed registers return OthersError
            // silently, and unlisted ones also log a warning.
            var ret = ComProcResult.OthersError;
            lock (this.devReadWritelockObj)
            {
                switch (regId)
                {
                    case ConetEnums.RegisterId.Name:
                    case ConetEnums.RegisterId.HardwareInfo:
                    case ConetEnums.RegisterId.ResponceFilter:
                        break;
                    case ConetEnums.RegisterId.IPv4_Main:
                        ret = this.ReadCloudDeviceIpv4Main(target, regId);
                        break;
                    case ConetEnums.RegisterId.IPv6_Main:
                    case ConetEnums.RegisterId.Serial:
                    case ConetEnums.RegisterId.Specific0000:
                        break;
                    default:
                        ConetLog.Print(LogLevels.Warning, LogTypes.Others, "定義されていない値、または処理が作成されていません。regId[" + regId + "]");
                        break;
                }
            }

            return ret;
        }

        private ComProcResult ReadCloudDeviceIpv4Main(DeviceId target, ConetEnums.RegisterId regId)
        {
            // Reads a cloud device's IPv4 settings by file exchange. A request file is written to
            // the temp folder and uploaded, and the command id that comes back names the response
            // resource. That resource is polled every 500 ms until a response file downloads or
            // CloudIpsettingReadTimeout seconds pass. Only a result code of 0 in the response
            // fills the registered device and gives Success.
            var ret = false;
            string proxy = null;
            string id = "xxxx";
            string pwd = "xxxx";
            string uri = "https://cloud-api.example/command/request/" + target.DeviceCodeString;
            string apiKey = "YOUR_API_KEY";

            var cTime = DateTime.Now;
            // Requests made at the same DateTime.Now value raise countCloudUpload. Any other time
            // stores the new stamp and resets the count to 0.
            if ((this.lastCloudUpload != null) && (this.lastCloudUpload == cTime))
            {
                this.countCloudUpload++;
            }
            else
            {
                this.lastCloudUpload = cTime;
                this.countCloudUpload = 0;
            }

            string fileSend = "3006_" + target.DeviceCodeString;
            string tempPath = Path.GetTempPath();
            var fileSendList = new List<string>();
            // The request holds a timestamp line, the request code with the local id, a
            // description, the target id with the register id in hex, and a closing "FF" line.
            fileSendList.Add(cTime.ToString("yyyy") + "-" + cTime.ToString("MM") + "-" + cTime.ToString("dd") + "T" + cTime.ToString("HH:mm:ss"));
            fileSendList.Add("3006," + this.localMachine.DeviceId.DeviceCodeString);
            fileSendList.Add("Read IP Setting");
            fileSendList.Add(target.DeviceCodeString + "," + regId.ToString("X"));
            fileSendList.Add("FF");
            File.WriteAllLines(tempPath + fileSend, fileSendList, Encoding.UTF8);
            var api = new WebAPIAccsess(uri, proxy, id, pwd, apiKey);
            var commandId = api.CloudFileUpload(tempPath + fileSend);

            // The request file is removed right after the upload, whether it succeeded or not.
            // File.Delete does not throw for a file that is already gone, so the second delete
            // further down does nothing.
            File.Delete(tempPath + fileSend);

            if (commandId == null)
            {
                return ComProcResult.UnknownError;
            }

            var swbUpload = new Stopwatch();
            swbUpload.Start();
            string fileRecv = "3007_" + target.DeviceCodeString;

            uri = "https://cloud-api.example/command/response/" + commandId.command_id + "/" + target.DeviceCodeString;
            api = new WebAPIAccsess(uri, proxy, id, pwd, apiKey);

            do
            {
                if (api.CloudFileDownload(tempPath, fileRecv))
                {
                    var readlines = FileHelper.ReadSeparatedFile(tempPath + fileRecv, ',');
                    // Row 3 of the response, its fourth line, holds the result in column 2 and the
                    // settings in columns 3 to 18, in the order the write request sends them.
                    // DHCP, DNS and port enums arrive as hex and port numbers as decimal.
                    if (Convert.ToUInt16(readlines[3][2]) == 0)
                    {
                        var wantDev = this.GetDevice(target);
                        wantDev.ConnectionInfo.IPv4[0].Dhcp = (ConetEnums.DhcpMode)Convert.ToByte(readlines[3][3], 16);
                        wantDev.ConnectionInfo.IPv4[0].IpAddress = readlines[3][4];
                        wantDev.ConnectionInfo.IPv4[0].Subnet = readlines[3][5];
                        wantDev.ConnectionInfo.IPv4[0].Gateway = readlines[3][6];
                        wantDev.ConnectionInfo.IPv4[0].Dns = (ConetEnums.DnsMode)Convert.ToByte(readlines[3][7], 16);
                        wantDev.ConnectionInfo.IPv4[0].PreferredDns = readlines[3][8];
                        wantDev.ConnectionInfo.IPv4[0].AlternateDns = readlines[3][9];
                        wantDev.ConnectionInfo.IPv4[0].MacAddress = readlines[3][10];
                        wantDev.ConnectionInfo.IPv4[0].Port1.Number = Convert.ToUInt16(readlines[3][11]);
                        wantDev.ConnectionInfo.IPv4[0].Port1.CommMethod = (ConetEnums.CommunicationProtocols)Convert.ToByte(readlines[3][12], 16);
                        wantDev.ConnectionInfo.IPv4[0].Port1.OpenMethod = (ConetEnums.OpenMethodTypes)Convert.ToByte(readlines[3][13], 16);
                        wantDev.ConnectionInfo.IPv4[0].Port1.ProtocolType = (ConetEnums.ProtocolTypes)Convert.ToByte(readlines[3][14], 16);
                        wantDev.ConnectionInfo.IPv4[0].Port2.Number = Convert.ToUInt16(readlines[3][15]);
                        wantDev.ConnectionInfo.IPv4[0].Port2.CommMethod = (ConetEnums.CommunicationProtocols)Convert.ToByte(readlines[3][16], 16);
                        wantDev.ConnectionInfo.IPv4[0].Port2.OpenMethod = (ConetEnums.OpenMethodTypes)Convert.ToByte(readlines[3][17], 16);
                        wantDev.ConnectionInfo.IPv4[0].Port2.ProtocolType = (ConetEnums.ProtocolTypes)Convert.ToByte(readlines[3][18], 16);
                        // Stores the same object back under the target's key.
                        this.detectedDevs[target.Key] = wantDev;
                        ret = true;
                    }

                    File.Delete(tempPath + fileRecv);
                    break;
                }

                Thread.Sleep(500);

                // A timeout only logs and leaves ret false, which gives UnknownError.
                if (swbUpload.Elapsed.Seconds >= CloudIpsettingReadTimeout)
                {
                    ConetLog.Print(LogLevels.Error, LogTypes.Others, "WeibAPI-ファイルダウンロードに失敗(タイムアウト) File[" + fileSend + "]\n");
                    break;
                }
            }
            while (true);

            File.Delete(tempPath + fileSend);

            if (!ret)
            {
                return ComProcResult.UnknownError;
            }

            return ComProcResult.Success;
        }

        private ComProcResult WriteCloudDeviceInfo(DeviceId target, object obj, ConetEnums.RegisterId regId)
        {
            // Mirrors ReadCloudDeviceInfo for writes, but registers without a cloud write give
            // UnknownError instead of OthersError.
            var ret = ComProcResult.UnknownError;
            lock (this.devReadWritelockObj)
            {
                switch (regId)
                {
                    case ConetEnums.RegisterId.Name:
                    case ConetEnums.RegisterId.HardwareInfo:
                    case ConetEnums.RegisterId.ResponceFilter:
                        break;

                    case ConetEnums.RegisterId.IPv4_Main:
                        ret = this.WriteCloudDeviceIpv4Main(target, obj, regId);
                        break;

                    case ConetEnums.RegisterId.IPv6_Main:
                    case ConetEnums.RegisterId.Serial:
                    case ConetEnums.RegisterId.Specific0000:
                        break;

                    default:
                        ConetLog.Print(LogLevels.Warning, LogTypes.Others, "定義されていない値、または処理が作成されていません。regId[" + regId + "]");
                        break;
                }
            }

            return ret;
        }

        private ComProcResult WriteCloudDeviceIpv4Main(DeviceId target, object obj, ConetEnums.RegisterId regId)
        {
            // Sends the new IPv4 settings through the same request and response file exchange as
            // the read, with its own request code and CloudIpsettingWriteTimeout. The registered
            // device is not updated here, so GetMainIpv4 is needed to see the applied values.
            bool ret = false;
            var eo = (EthernetOptions)obj;

            string proxy = null;
            string id = "xxxx";
            string pwd = "xxxx";
            string uri = "https://cloud-api.example/command/request/" + target.DeviceCodeString;
            string apiKey = "YOUR_API_KEY";

            var cTime = DateTime.Now;
            if ((this.lastCloudUpload != null) && (this.lastCloudUpload == cTime))
            {
                this.countCloudUpload++;
            }
            else
            {
                this.lastCloudUpload = cTime;
                this.countCloudUpload = 0;
            }

            string fileSend = "3008_" + target.DeviceCodeString;
            string tempPath = Path.GetTempPath();
            var fileSendList = new List<string>();
            fileSendList.Add(cTime.ToString("yyyy") + "-" + cTime.ToString("MM") + "-" + cTime.ToString("dd") + "T" + cTime.ToString("HH:mm:ss"));
            fileSendList.Add("3008," + this.localMachine.DeviceId.DeviceCodeString);
            fileSendList.Add("Write IP Setting");
            // After the target id and the hex register id comes a 00 field, then the settings.
            // Enums use the "X" format, which pads to two hex digits per byte of the enum's
            // underlying type, and the reader parses them back in base 16.
            string wrStr = target.DeviceCodeString + "," + regId.ToString("X") + ",00";
            wrStr += "," + eo.Dhcp.ToString("X");
            wrStr += "," + eo.IpAddress;
            wrStr += "," + eo.Subnet;
            wrStr += "," + eo.Gateway;
            wrStr += "," + eo.Dns.ToString("X");
            wrStr += "," + eo.PreferredDns;
            wrStr += "," + eo.AlternateDns;
            // A fixed run of zeros fills the MAC column, so no MAC from eo is sent.
            wrStr += "," + "000000000000";
            wrStr += "," + eo.Port1.Number.ToString();
            wrStr += "," + eo.Port1.CommMethod.ToString("X");
            wrStr += "," + eo.Port1.OpenMethod.ToString("X");
            wrStr += "," + eo.Port1.ProtocolType.ToString("X");
            wrStr += "," + eo.Port2.Number.ToString();
            wrStr += "," + eo.Port2.CommMethod.ToString("X");
            wrStr += "," + eo.Port2.OpenMethod.ToString("X");
            wrStr += "," + eo.Port2.ProtocolType.ToString("X");
            fileSendList.Add(wrStr);
            fileSendList.Add("FF");
            File.WriteAllLines(tempPath + fileSend, fileSendList, Encoding.UTF8);

            var api = new WebAPIAccsess(uri, proxy, id, pwd, apiKey);
            var cmdInfo = api.CloudFileUpload(tempPath + fileSend);
            File.Delete(tempPath + fileSend);

            if (cmdInfo == null)
            {
                return ComProcResult.UnknownError;
            }

            var swbUpload = new Stopwatch();
            swbUpload.Start();
            string fileRecv = "3009_" + target.DeviceCodeString;

            uri = "https://cloud-api.example/command/response/" + cmdInfo.command_id + "/" + target.DeviceCodeString;
            api = new WebAPIAccsess(uri, proxy, id, pwd, apiKey);
            do
            {
                if (api.CloudFileDownload(tempPath, fileRecv))
                {
                    var readlines = FileHelper.ReadSeparatedFile(tempPath + fileRecv, ',');
                    // Only the result code in column 2 of the fourth line is checked. The settings
                    // the device reports back are ignored.
                    if (Convert.ToUInt16(readlines[3][2]) == 0)
                    {
                        ret = true;
                    }

                    File.Delete(tempPath + fileRecv);
                    break;
                }

                Thread.Sleep(500);

                if (swbUpload.Elapsed.Seconds >= CloudIpsettingWriteTimeout)
                {
                    ConetLog.Print(LogLevels.Error, LogTypes.Others, "WeibAPI-ファイルダウンロードに失敗(タイムアウト) File[" + fileSend + "]\n");
                    break;
                }
            }
            while (true);

            File.Delete(tempPath + fileSend);

            if (!ret)
            {
                return ComProcResult.UnknownError;
            }

            return ComProcResult.Success;
        }

        private bool AxedaConnect()
        {
            // Starts a Java bridge process and waits for it to report start-up. Any non-empty
            // standard output line marks the session as started, and a standard error line
            // containing "ERROR" marks it as failed. The loop polls every 500 ms until one of
            // these happens or RemoteSessionConnectTimeout seconds pass, and disconnects on
            // timeout or error. Exceptions are logged, the session is disconnected and false is
            // returned.
            bool ret = false;
            int listen = 19001;
            string device = "DemoModel1:DemoDevice1", identity = "pi@raspberry", application = "FP7", tool = ":\"tool\"";
            string property = "appbridge_app.properties";
            // Checks the fixed arguments: every value must be present, and the identity must
            // contain '@'.
            if ((device == null) || (identity == null) || !identity.Contains("@")
                 || (application == null) || (tool == null) || (property == null))
            {
                // RemoteManger argunents error
                ConetLog.Print(LogLevels.Error, LogTypes.Others, "Axeda arguments Error\n");
                return ret;
            }

            try
            {
                string strInterface = "-interface APPLICATION:" + application + tool;
                string strDevice = "-device " + device;
                string strProperty = "-p " + property;
                string strListen = "-listen " + listen;
                // The jar is given the listen port, interface, device and properties file. Its
                // relative path and java.exe are resolved by the usual process start rules from
                // the inherited working directory.
                string javaArg = " -jar appbridge-app-1.0.0.jar " + strListen + " " + strInterface + " " + strDevice + " " + strProperty + " -start";
                ConetLog.Print(LogLevels.Normal, LogTypes.Others, javaArg);
                this.connectingRemoteSession = new RemoteSession();
                this.connectingRemoteSession.Id = "dummy";
                this.connectingRemoteSession.Name = "dummy";
                this.connectingRemoteSession.Status = RemoteSession.SessionStatus.Connecting;

                var javaProcess = new Process();
                this.connectingRemoteSession.Process = javaProcess;
                javaProcess.StartInfo.CreateNoWindow = true;
                javaProcess.StartInfo.UseShellExecute = false;
                javaProcess.StartInfo.RedirectStandardOutput = true;
                javaProcess.StartInfo.RedirectStandardError = true;
                javaProcess.StartInfo.FileName = "java.exe";
                javaProcess.StartInfo.Arguments = javaArg;
                javaProcess.Start();
                // Both handlers write connectingRemoteSession.Status from the process's reader
                // threads, and the loop below reads it on this thread.
                javaProcess.OutputDataReceived += this.OutputDataReceived;
                javaProcess.ErrorDataReceived += this.ErrorDataReceived;

                // Reading starts only once both handlers are attached, so no early line is lost.
                javaProcess.BeginOutputReadLine();
                javaProcess.EnableRaisingEvents = true;
                javaProcess.BeginErrorReadLine();

                var swbConnect = new Stopwatch();
                swbConnect.Start();

                do
                {
                    if (this.connectingRemoteSession.Status == RemoteSession.SessionStatus.Start)
                    {
                        ret = true;
                        break;
                    }

                    Thread.Sleep(500);
                    if (swbConnect.Elapsed.TotalSeconds >= RemoteSessionConnectTimeout)
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.Others, "リモートセッション開始に失敗(タイムアウト)\n");
                        this.connectingRemoteSession.Disconnect();
                        break;
                    }
                }
                while (this.connectingRemoteSession.Status != RemoteSession.SessionStatus.Error);
                // An Error status ends the do-while by itself; it is then logged here and the
                // session is disconnected.
                if (this.connectingRemoteSession.Status == RemoteSession.SessionStatus.Error)
                {
                    ConetLog.Print(LogLevels.Error, LogTypes.Others, "リモートセッション開始に失敗(ERROR)\n");
                    this.connectingRemoteSession.Disconnect();
                }
            }
            catch (Exception e)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Others, e.GetBaseException());
                this.connectingRemoteSession.Disconnect();
                return false;
            }

            return ret;
        }

        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Every standard error line is logged, including the null that marks the end of the
            // stream. Only a line containing "ERROR" changes the status.
            ConetLog.Print(LogLevels.Normal, LogTypes.Others, e.Data);
            if ((e.Data != null) && !e.Data.Equals(string.Empty)
                              && e.Data.Contains("ERROR"))
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Others, "Error occoured while starting the telnet client");
                this.connectingRemoteSession.Status = RemoteSession.SessionStatus.Error;
            }
        }

        private void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Any non-empty standard output line counts as a successful start, whatever it says.
            if ((e.Data != null) && !e.Data.Equals(string.Empty))
            {
                ConetLog.Print(LogLevels.Normal, LogTypes.Others, "STD" + e.Data);
                this.connectingRemoteSession.Status = RemoteSession.SessionStatus.Start;
            }
        }
    }
}
