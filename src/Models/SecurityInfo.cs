namespace Conet.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;
    using Conet.Types;

    /// <summary>
    /// Security definitions and cached credentials of a device. Every cache starts null, which
    /// means not fetched yet.
    /// </summary>
    public class SecurityInfo
    {
        /// <summary>
        /// Authentication is off on the device.
        /// </summary>
        public const byte AuthenticationStatusInvalid = 0;

        /// <summary>
        /// Authentication is on.
        /// </summary>
        public const byte AuthenticationStatusNormal = 1;

        /// <summary>
        /// Authentication status the device reports.
        /// </summary>
        public byte AuthStatus { get; set; }

        /// <summary>
        /// True unless the device reports authentication off.
        /// </summary>
        public bool IsAuthRequired => this.AuthStatus != AuthenticationStatusInvalid;

        /// <summary>
        /// Options per register and command.
        /// </summary>
        public Dictionary<ConetEnums.RegisterId, Dictionary<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions>> RegisterSecurityDefinitions { get; set; }

        /// <summary>
        /// Options per path and file command; a null option means no permission.
        /// </summary>
        public Dictionary<string, Dictionary<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>> FileSecurityDefinitions { get; set; }

        public byte[] AuthChallengeCode { get; set; }

        public SecureString TempStorageForPassword { get; set; }

        public byte[] TempStorageForAesKey { get; set; }

        /// <summary>
        /// Options for a register and command; an unlisted one asks for no security.
        /// </summary>
        public ConetEnums.SecurityOptions GetRegisterSecurityOption(ConetEnums.RegisterId regId, ConetEnums.ConetCommandCode code)
        {
            if ((this.RegisterSecurityDefinitions != null)
                && this.RegisterSecurityDefinitions.TryGetValue(regId, out var codes)
                && codes.TryGetValue(code, out var options))
            {
                return options;
            }

            return ConetEnums.SecurityOptions.NoSecurity;
        }

        /// <summary>
        /// Options for a path and file command, from the longest listed path that is the path
        /// itself or a folder above it; null when none lists the command.
        /// </summary>
        public ConetEnums.SecurityOptions? GetFileSecurityOption(string path, ConetEnums.ConetCommandCode code)
        {
            if (this.FileSecurityDefinitions == null)
            {
                return null;
            }

            var match = this.FileSecurityDefinitions.Keys
                .Where(x => (path == x) || path.StartsWith(x.TrimEnd('/') + "/"))
                .OrderByDescending(x => x.Length)
                .FirstOrDefault();
            if ((match != null) && this.FileSecurityDefinitions[match].TryGetValue(code, out var options))
            {
                return options;
            }

            return null;
        }
    }
}
